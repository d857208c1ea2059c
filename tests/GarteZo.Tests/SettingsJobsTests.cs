using IElement = AngleSharp.Dom.IElement;
using Bunit;
using GarteZo.Components.Layout;
using GarteZo.Components.Pages.Bar;
using GarteZo.Helpers;
using GarteZo.Host;
using GarteZo.Localization;
using GarteZo.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using TorsaRix.Enums;

namespace GarteZo.Tests;

/// <summary>
/// Settings page, language, test print and the service menu, through PSettings and
/// MainLayout with the app's services.
/// </summary>
[Collection("App")]
public sealed class SettingsJobsTests(AppFixture app)
{
    private const string ApkUrl = "https://updates.example/files/app-release.apk";

    /// <summary>
    /// Matches the exact button caption after removing the "▾" dropdown marker and trimming. First
    /// throws if no button matches, so a renamed caption fails here.
    /// </summary>
    private static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Replace("▾", "").Trim() == text);

    [Fact]
    public async Task SettingsAreStoredAndAppliedAtOnce()
    {
        await app.PrepareAsync(1);
        using var ctx = app.NewContext();
        var cut = ctx.Render<PSettings>();
        var boxes = cut.FindAll("input[type=checkbox]");
        Assert.True(boxes.All(b => b.GetAttribute("disabled") == null));
        // Each Change re-renders the page, so the checkboxes are queried again rather than reusing
        // the first list.
        boxes[0].Change(true);
        cut.FindAll("input[type=checkbox]")[1].Change(true);
        cut.FindAll("input[type=checkbox]")[2].Change(true);
        cut.FindAll("select")[1].Change("1");
        cut.Find("input[type=number]").Change("3");

        // A fresh SettingsService reads from storage, so these asserts prove the values were
        // persisted and not only held by the page.
        var settings = new SettingsService();
        Assert.True(settings.GetSettingValue<bool>(EnSettingName.IsSugarRequired));
        Assert.True(settings.GetSettingValue<bool>(EnSettingName.IsSyropRequired));
        Assert.True(settings.GetSettingValue<bool>(EnSettingName.IsUSBPrinter));
        Assert.Equal("MPT-II", settings.GetSettingValue<string>(EnSettingName.Printer));
        Assert.Equal(3, settings.GetSettingValue<int>(EnSettingName.PrintSpaceCount));
        // The static CommonAppHelper values must already reflect the change, without a restart.
        Assert.True(CommonAppHelper.IsSugarRequired && CommonAppHelper.IsSyropRequired && CommonAppHelper.IsUSBPrinter);
        Assert.Equal(("MPT-II", 3), (CommonAppHelper.Printer, CommonAppHelper.PrintSpaceCount));
    }

    [Fact]
    public async Task TestPrintSendsTheSampleReceiptToTheChosenPrinterOnly()
    {
        await app.PrepareAsync(1);
        using var ctx = app.NewContext();
        var cut = ctx.Render<PSettings>();
        // With the USB printer still off, a test print must not grow the device file.
        var before = app.DeviceFile("usb-USB-POS-80.txt").Length;
        Button(cut, "Тестовая печать").Click();
        Assert.Equal(before, app.DeviceFile("usb-USB-POS-80.txt").Length);

        cut.FindAll("input[type=checkbox]")[2].Change(true);
        // Printer option "0" is the one whose output lands in usb-USB-POS-80.txt.
        cut.FindAll("select")[1].Change("0");
        cut.Find("input[type=number]").Change("2");
        Button(cut, "Тестовая печать").Click();
        // Printing completes after the click returns, so the check retries.
        cut.WaitForAssertion(() =>
        {
            var printed = app.DeviceFile("usb-USB-POS-80.txt")[before..];
            Assert.Contains("Название блюда", printed);
            // With a space count of 2, the receipt ends after "руб." with two " \r\n" lines and
            // then a final "\n".
            Assert.EndsWith("руб.\r\n \r\n \r\n \n", printed);
        });
    }

    [Fact]
    public async Task ChoosingUkrainianStoresItAndRebuildsTheUi()
    {
        await app.PrepareAsync(1);
        using var ctx = app.NewContext();
        var window = Microsoft.Maui.Controls.Application.Current!.Windows[0];
        // Subscribe before changing the language so the page swap cannot be missed. TrySetResult
        // tolerates a second notification.
        var pageReplaced = new TaskCompletionSource();
        window.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(window.Page)) pageReplaced.TrySetResult(); };
        try
        {
            var cut = ctx.Render<PSettings>();
            cut.FindAll("select")[0].Change("1");
            await pageReplaced.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("uk", await LanguageStorage.GetLanguageAsync());
            Assert.Equal("Вихід", ctx.Services.GetRequiredService<IStringLocalizer<Strings>>()["Layout_MenuExit"]);
            Assert.Contains("Налаштування", ctx.Render<MainLayout>().Markup);
        }
        finally
        {
            // Restore Russian even on failure, because other tests in the collection match Russian
            // captions.
            await LanguageStorage.SaveLanguageAsync("ru");
            AppCulture.Apply("ru");
        }
    }

    [Fact]
    public async Task ApkQrPopupShowsThePngOfTheApkAddressAndTheLink()
    {
        await app.PrepareAsync(1);
        using var ctx = app.NewContext();
        var cut = ctx.Render<MainLayout>();
        Button(cut, "Сервис").Click();
        Button(cut, "QR-код приложения").Click();

        var src = cut.Find("img[alt=QR]").GetAttribute("src")!;
        // The expected image is built with the same ECC level Q and 8 pixels per module. Changing
        // either on one side breaks the equality.
        using var gen = new QRCoder.QRCodeGenerator();
        using var data = gen.CreateQrCode(ApkUrl, QRCoder.QRCodeGenerator.ECCLevel.Q);
        Assert.Equal("data:image/png;base64," + Convert.ToBase64String(new QRCoder.PngByteQRCode(data).GetGraphic(8)), src);
        Assert.Equal(ApkUrl, cut.Find("a[href]").GetAttribute("href"));
    }

    [Fact]
    public async Task ExitQuitsOnYesOnly()
    {
        await app.PrepareAsync(1);
        var quits = 0;
        // Keep the real Quit and substitute a counter, so the test host is not closed. The finally
        // block puts the real one back.
        var quit = HostRoot.Quit;
        HostRoot.Quit = () => quits++;
        try
        {
            using var ctx = app.NewContext();
            var cut = ctx.Render<MainLayout>();
            Button(cut, "Выход").Click();
            Button(cut, "Нет").Click();
            Assert.Equal(0, quits);
            Button(cut, "Выход").Click();
            Button(cut, "Да").Click();
            // Quitting runs after the confirmation handler, so the check retries.
            cut.WaitForAssertion(() => Assert.Equal(1, quits));
        }
        finally
        {
            HostRoot.Quit = quit;
        }
    }

    [Fact]
    public async Task MissingSettingsReadAsEmptyAndStoredValuesConvertBack()
    {
        // The following reads depend on Printer and PrintSpaceCount being absent at this point.
        await app.PrepareAsync(null);
        var settings = new SettingsService();
        Assert.Equal("", settings.GetSettingValue<string>(EnSettingName.Printer));
        Assert.Equal(0, settings.GetSettingValue<int>(EnSettingName.PrintSpaceCount));

        settings.SetSettingValue(EnSettingName.PrintSpaceCount, 7);
        // A stored null string reads back as "", the same as a missing setting.
        settings.SetSettingValue(EnSettingName.Printer, null!);
        Assert.Equal(7, settings.GetSettingValue<int>(EnSettingName.PrintSpaceCount));
        Assert.Equal("", settings.GetSettingValue<string>(EnSettingName.Printer));

        Assert.Equal(0, (int)settings.GetSettingValue<EnSalaryScheme>(EnSettingName.SalaryScheme));
        // A combined flags value must round-trip intact, not only single members.
        settings.SetSettingValue(EnSettingName.SalaryScheme, EnSalaryScheme.DayRate | EnSalaryScheme.PercentBonus);
        Assert.Equal(EnSalaryScheme.DayRate | EnSalaryScheme.PercentBonus, settings.GetSettingValue<EnSalaryScheme>(EnSettingName.SalaryScheme));
    }
}
