using System.Text;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using CoreService;
using DevExpress.Blazor;
using DevExpress.Xpo;
using GarteZo.Components.Pages.Bar;
using GarteZo.Helpers;
using GarteZo.Models;
using GarteZo.Services;
using Microsoft.Extensions.DependencyInjection;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.Models;
using TorsaRix.XPO;

namespace GarteZo.Tests;

/// <summary>
/// The sale page rendered with the app's services, a dialog provider beside it, and what it leaves
/// in the database, on the core-service stand-in and in the printer files.
/// </summary>
internal sealed class SalePage : IDisposable
{
    /// <summary>
    /// Shared by the page helpers and EventuallyAsync.
    /// </summary>
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    public readonly BunitContext Ctx;
    public readonly IRenderedComponent<DxDialogProvider> Dialogs;
    public readonly IRenderedComponent<PGoodsSale> Cut;

    public SalePage(AppFixture app)
    {
        Ctx = app.NewContext();
        Dialogs = Ctx.Render<DxDialogProvider>();
        Cut = Ctx.Render<PGoodsSale>();
    }

    public void Dispose() => Ctx.Dispose();

    public IReadOnlyList<string> Cards => Cut.FindAll(".goods-card-name").Select(x => x.TextContent).ToList();
    public IReadOnlyList<string> Cart => Cut.FindAll(".cart-card-name").Select(x => x.TextContent).ToList();
    public IReadOnlyList<string> CartPrices => Cut.FindAll(".cart-card-price").Select(x => x.TextContent).ToList();
    /// <summary>
    /// The first read-only amount field is the total and the second is the change.
    /// </summary>
    public string Total => Cut.FindAll(".amount-input-readonly")[0].TextContent;
    public string Change => Cut.FindAll(".amount-input-readonly")[1].TextContent;
    public IElement Checkout => Cut.Find(".btn-sale-primary-big");

    /// <summary>Lets the handler that is still running finish its renders before the next event.</summary>
    public void Settle() => Cut.InvokeAsync(() => { }).GetAwaiter().GetResult();

    public void Add(string name)
    {
        // Settling first keeps the cart count from being read before an earlier handler's render.
        Settle();
        var count = Cart.Count;
        Cut.FindAll(".goods-card").First(c => c.QuerySelector(".goods-card-name")!.TextContent == name).Click();
        Cut.WaitForAssertion(() => Assert.Equal(count + 1, Cart.Count), Wait);
    }

    public IElement Button(string text) => Cut.FindAll("button").First(b => b.TextContent.Trim() == text);

    /// <summary>Waits for the message box with this text and answers it with the given button.</summary>
    public void Answer(string text, string button)
    {
        Dialogs.WaitForAssertion(() => Assert.Contains(text, Dialogs.Markup), Wait);
        Dialogs.FindAll("button").First(b => b.TextContent == button).Click();
    }

    /// <summary>Retries the assertion until it passes, for results that arrive without a render.</summary>
    public static async Task EventuallyAsync(Action assertion)
    {
        var until = DateTime.UtcNow + Wait;
        while (true)
        {
            try { assertion(); return; }
            catch (Exception) when (DateTime.UtcNow < until) { await Task.Delay(50); }
        }
    }

    /// <summary>
    /// The copy is taken under the data lock, so the list is not read while the server writes to
    /// it.
    /// </summary>
    public static List<BaseOperationDTO> ServerSales(AppFixture app) => app.CoreData.Locked(() => app.CoreData.Sales.ToList());

    /// <summary>Replaces the server's price of a goods item for a work point.</summary>
    public static void SetServerPrice(AppFixture app, int bar, int goods, decimal price, string dateUpdate)
    {
        var list = app.CoreData.Seed.GoodsPrice;
        // The bar and goods pair must exist in the seed. Otherwise FindIndex gives -1 and the
        // indexer throws.
        var i = list.FindIndex(p => p.BarName == bar && p.Goods == goods);
        app.CoreData.Locked(() => list[i] = new() { Oid = list[i].Oid, BarName = bar, Goods = goods, Price = price, DateUpdate = dateUpdate });
    }

    public static T Local<T>(Func<UnitOfWork, T> read)
    {
        using var uow = ConnectionHelper.GetLocalUnitOfWork();
        return read(uow);
    }

    /// <summary>Stores local settings as the settings page does and reloads the statics.</summary>
    public static async Task SetAsync(params (EnSettingName Name, object Value)[] values)
    {
        var settings = new SettingsService();
        foreach (var (name, value) in values)
            settings.SetSettingValue(name, value);
        // Without this reload the app statics keep the old values.
        await CommonAppHelper.GetAllSettings();
    }
}

/// <summary>
/// The catalogue, the cart, checkout with its receipt, export and catalogue refresh, the
/// goods help and the audio audit, through PGoodsSale with the app's services.
/// </summary>
[Collection("App")]
public sealed class SaleJobsTests(AppFixture app)
{
    /// <summary>
    /// GetEncoding(1251) throws on .NET unless the code-pages provider is registered first.
    /// </summary>
    static SaleJobsTests() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>
    /// Code page 1251 is one byte per character, so the string length equals the file's byte count
    /// and can be sliced by an earlier length. A missing file reads as an empty string.
    /// </summary>
    string Ble() => Encoding.GetEncoding(1251).GetString(File.Exists(BlePath) ? File.ReadAllBytes(BlePath) : []);
    string BlePath => Path.Combine(app.DeviceDir, "ble-MPT-II.bin");

    [Fact]
    public async Task CatalogueFiltersByGroupAndByName()
    {
        await app.PrepareAsync(1);
        using var page = new SalePage(app);
        var groups = page.Cut.Find(".goods-group-combobox-wrap select");
        Assert.Equal(["Все группы", "Десерты", "Кофе", "Напитки", "Чай"], groups.QuerySelectorAll("option").Select(o => o.TextContent));
        Assert.Equal("Круасан", page.Cards[0]);

        groups.Change("3");
        Assert.Equal(["Чай зелений", "Чай чорний"], page.Cards);
        // The search ignores case: "ЛАТ" finds "Лате". Clearing it brings all 10 cards back.
        page.Cut.Find(".goods-name-search input").Input("ЛАТ");
        Assert.Equal(["Лате"], page.Cards);
        page.Cut.Find(".goods-name-search input").Input("");
        Assert.Equal(10, page.Cards.Count);
    }

    [Fact]
    public async Task CheckoutCommitsTheSaleAndPrintsTheReceiptWithSugarAndSyrup()
    {
        await app.PrepareAsync(1);
        await SalePage.SetAsync((EnSettingName.Printer, "MPT-II"), (EnSettingName.IsSugarRequired, true), (EnSettingName.IsSyropRequired, true));
        var printed = Ble().Length;
        // With the server stopped, the sale has to stay in the local database, which the Single
        // query below relies on.
        await app.StopCoreAsync();
        try
        {
            using var page = new SalePage(app);
            page.Add("Капучино");
            page.Add("Лате");
            page.Cut.FindAll(".cart-card-sugar select")[0].Change("2");
            page.Cut.FindAll(".cart-card-syrop select")[1].Change("1");
            page.Cut.Find(".sale-bottom-row input").Input("200");
            page.Cut.Find(".sale-bottom-row input").KeyUp();
            // 70 + 75 = 145 total; 200 paid − 145 = 55 change.
            Assert.Equal(("145", "55"), (page.Total, page.Change));

            page.Checkout.Click();
            // Only the text printed after the count taken earlier is checked, so earlier receipts
            // in the file do not match.
            await SalePage.EventuallyAsync(() => Assert.Contains("руб.", Ble()[printed..]));
            Assert.Empty(page.Cart);
            var receipt = Ble()[printed..];
            Assert.Contains("Оплата: наличные\r\n", receipt);
            Assert.Contains("1.Капучино \r\n   1 шт. x 70.00 =70.00 руб.\r\n   Сахар:  2 \r\n2.Лате \r\n   1 шт. x 75.00 =75.00 руб.\r\n   Сироп:  Карамельный \r\n", receipt);
            Assert.Contains("ВСЕГО:               145.00 руб.", receipt);
            var (sum, type, lines) = SalePage.Local(uow =>
            {
                var sale = uow.Query<BaseOperation>().Single();
                return (sale.Sum, sale.TypeOperation, sale.XPCGoodsSpecification.Select(x => (x.Goods!.Name, x.Price)).OrderBy(x => x.Price).ToList());
            });
            Assert.Equal((145m, EnTypeOperation.GoodsSale), (sum, type));
            Assert.Equal([("Капучино", 70m), ("Лате", 75m)], lines);

            // A printer whose writes keep failing: one retry after a rescan, then the job ends.
            var deviceOut = Environment.GetEnvironmentVariable("GARTEZO_DEVICE_OUT");
            Environment.SetEnvironmentVariable("GARTEZO_DEVICE_OUT", BlePath);
            try
            {
                await PrinterHelperBT.PrintRecieptOnBT("MPT-II", new RecieptModel { Oid = 7, Total = 70, ListGoods = [] }).WaitAsync(SalePage.Wait);
            }
            finally
            {
                // The previous value is restored so other tests write to their usual device
                // output.
                Environment.SetEnvironmentVariable("GARTEZO_DEVICE_OUT", deviceOut);
            }
        }
        finally
        {
            // Starts the server again even on failure, for the next tests in the collection.
            await app.StartCoreAsync();
        }
    }

    [Fact]
    public async Task CheckoutSendsTheSaleAtOnceAndListsNewerCatalogueRows()
    {
        // Assert.Single on the server's sales below needs a server holding no sales from earlier
        // tests.
        await app.RestartCoreAsync();
        await app.PrepareAsync(1);
        await SalePage.SetAsync((EnSettingName.Printer, "USB-POS-80"), (EnSettingName.IsUSBPrinter, true));
        var printed = app.DeviceFile("usb-USB-POS-80.txt").Length;
        // The current time is newer than the local rows, so the import that follows checkout picks
        // up the new Лате price of 80.
        SalePage.SetServerPrice(app, 1, 4, 80, DateTime.Now.ToString(CoreServiceData.DateUpdateFormat));
        try
        {
            using var page = new SalePage(app);
            page.Add("Лате");
            page.Add("Еспресо");
            // Card payment: the server sale has IsCard set and the receipt says "карта".
            page.Cut.Find(".payment-checkbox input").Change(true);
            page.Checkout.Click();

            page.Cut.WaitForAssertion(() => Assert.Contains("Обновлены товары и цены", page.Cut.Markup), SalePage.Wait);
            Assert.Contains("Лате", page.Cut.Find(".dxs-toast").TextContent);
            Assert.Contains("80", page.Cut.FindAll(".goods-card").First(c => c.TextContent.Contains("Лате")).TextContent);
            await SalePage.EventuallyAsync(() =>
            {
                var sale = Assert.Single(SalePage.ServerSales(app));
                Assert.Equal((120m, true, 2), (sale.Sum, sale.IsCard, sale.ListGoodsSaleSpecificationDTO.Count));
            });
            // Once the sale is sent, no local operation is left.
            await SalePage.EventuallyAsync(() => Assert.Equal(0, SalePage.Local(uow => uow.Query<BaseOperation>().Count())));
            Assert.Contains("Оплата: карта", app.DeviceFile("usb-USB-POS-80.txt")[printed..]);
        }
        finally
        {
            await app.RestartCoreAsync();
        }
    }

    [Fact]
    public async Task HappyHoursPriceOnlyOnThePromotionsDayAndHour()
    {
        await app.PrepareAsync(1);
        var now = DateTime.Now;
        // Maps DayOfWeek to Monday = 1 … Sunday = 7. Sunday: (0 + 6) % 7 + 1 = 7. Monday: (1 + 6)
        // % 7 + 1 = 1.
        var today = ((int)now.DayOfWeek + 6) % 7 + 1;
        void Promotion(int day, int from, int to) => SalePage.Local(uow =>
            uow.ExecuteNonQuery("UPDATE ActionHappyHours SET DayOfWeek = @p0, \"From\" = @p1, \"To\" = @p2", new object[] { day, from, to }));
        string PriceOf(string goods)
        {
            // A fresh page each call starts with an empty cart, so the cart holds exactly one
            // price.
            using var page = new SalePage(app);
            page.Add(goods);
            return page.CartPrices.Single();
        }

        Promotion(today, 0, 24);
        Assert.Equal(("56", "55"), (PriceOf("Капучино"), PriceOf("Круасан")));
        // The next day, with 7 wrapping to 1. The promotion no longer applies, so Капучино is back
        // to 70.
        Promotion(today % 7 + 1, 0, 24);
        Assert.Equal("70", PriceOf("Капучино"));
        // A window of zero length, twelve hours from now. At hour 9 it is 21 to 21, which does not
        // cover the current hour.
        Promotion(today, (now.Hour + 12) % 24, (now.Hour + 12) % 24);
        Assert.Equal("70", PriceOf("Капучино"));
    }

    [Fact]
    public async Task RemovingALineAsksFirstAndClearingEmptiesTheCart()
    {
        await app.PrepareAsync(1);
        using var page = new SalePage(app);
        page.Add("Капучино");
        page.Add("Лате");
        page.Cut.FindAll(".cart-card-icon-wrap")[0].Click();
        page.Answer("Удалить позицию из чека?", "Нет");
        Assert.Equal(2, page.Cart.Count);
        page.Cut.FindAll(".cart-card-icon-wrap")[0].Click();
        page.Answer("Удалить позицию из чека?", "Да");
        page.Cut.WaitForAssertion(() => Assert.Equal(["Лате"], page.Cart));
        // The first line, Капучино, is gone, leaving only Лате at 75.
        Assert.Equal("75", page.Total);

        page.Add("Чай чорний");
        page.Cut.Find(".btn-clear-primary-big").Click();
        page.Cut.WaitForAssertion(() => Assert.Empty(page.Cart));
        Assert.Equal("0", page.Total);
    }

    [Fact]
    public async Task HelpIconOpensTheGoodsDocument()
    {
        await app.PrepareAsync(1);
        using var page = new SalePage(app);
        page.Cut.FindAll(".goods-card").First(c => c.TextContent.Contains("Лате")).QuerySelector(".goods-card-icon-wrap")!.Click();
        // Лате has no document, so nothing opens. The help icon never adds the goods to the cart.
        Assert.Empty(page.Cut.FindAll(".dxs-document"));
        page.Cut.FindAll(".goods-card").First(c => c.TextContent.Contains("Капучино")).QuerySelector(".goods-card-icon-wrap")!.Click();
        page.Cut.WaitForAssertion(() => Assert.Contains("Молоко взбить до 60–65 °C, пена 1 см.", page.Cut.Find(".dxs-document").TextContent));
        Assert.Empty(page.Cart);
    }

    [Fact]
    public async Task SaleWithAudioAuditSendsTheRecording()
    {
        await app.RestartCoreAsync();
        await app.PrepareAsync(1);
        // Permission has to be granted before the page renders, or no recording starts.
        Assert.True(await RecordingPermissionHelper.RequestMicrophoneAsync(userInitiated: true));
        using var page = new SalePage(app);
        var recorder = page.Ctx.Services.GetRequiredService<ISaleAudioRecorder>();
        page.Add("Капучино");
        // Recording starts with the first item in the cart and stops when the cart is cleared or
        // the sale is checked out.
        Assert.True(recorder.IsRecording);
        page.Cut.Find(".btn-clear-primary-big").Click();
        page.Cut.WaitForAssertion(() => Assert.False(recorder.IsRecording));

        page.Add("Лате");
        Assert.True(recorder.IsRecording);
        page.Checkout.Click();
        await SalePage.EventuallyAsync(() => Assert.Single(SalePage.ServerSales(app)));
        var sale = SalePage.ServerSales(app)[0];
        Assert.False(recorder.IsRecording);
        Assert.StartsWith("52494646", sale.SaleAudio!.Hex);
        // Only Лате, goods 4, reaches the server. The cleared Капучино is not part of the sale.
        Assert.Equal([4], sale.ListGoodsSaleSpecificationDTO.Select(x => x.GoodsOid));
    }

    [Fact]
    public async Task ChangeIsNeverBelowZero()
    {
        await app.PrepareAsync(1);
        using var page = new SalePage(app);
        page.Add("Лате");
        page.Cut.Find(".sale-bottom-row input").Input("50");
        page.Cut.Find(".sale-bottom-row input").KeyUp();
        // 50 paid against 75 would be −25. Change is shown as 0 instead.
        Assert.Equal("0", page.Change);
    }

    [Fact]
    public async Task ReceiptTextNamesCardCashOrCashbackPayment()
    {
        await app.PrepareAsync(null);
        using var uow = ConnectionHelper.GetLocalUnitOfWork();
        // Clients needs a unit of work to be constructed.
        RecieptModel Receipt(decimal total, bool card, decimal price = 75) => new()
        {
            Oid = 5, Total = total, IsCard = card, Clients = new Clients(uow) { Phone = "380671234567" },
            ListGoods = [new RecieptModelGoods { Name = "Лате", Price = price }]
        };
        Assert.Contains("380671234567\r\nОплата: карта\r\n", PrinterHelperBT.CreateTextForPrinter(Receipt(75, true)));
        Assert.Contains("Оплата: наличные\r\n", PrinterHelperBT.CreateTextForPrinter(Receipt(75, false)));
        // A zero total paid by card prints as cashback. The line is printed at 0.00 even though
        // the goods price is 75.
        var cashback = PrinterHelperBT.CreateTextForPrinter(Receipt(0, true));
        Assert.Contains("Оплата: кэшбэк\r\n", cashback);
        Assert.Contains("1 шт. x 0.00 =0.00 руб.", cashback);
        Assert.Contains("ВСЕГО:               0.00 руб.", cashback);
        // Amounts always print with two decimals: 47.5 becomes 47.50.
        var fraction = PrinterHelperBT.CreateTextForPrinter(Receipt(47.5m, false, 47.50m));
        Assert.Contains("1 шт. x 47.50 =47.50 руб.", fraction);
        Assert.Contains("ВСЕГО:               47.50 руб.", fraction);
    }
}
