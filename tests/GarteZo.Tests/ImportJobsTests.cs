using System.Reflection;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using DevExpress.Xpo;
using GarteZo.Components.Layout;
using GarteZo.Components.Pages.Bar;
using GarteZo.Helpers;
using GarteZo.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.XPO;

namespace GarteZo.Tests;

/// <summary>
/// Pairing, the work point and first import, the full reload, the reset, and the
/// incremental import rule they rest on.
/// </summary>
[Collection("App")]
public sealed class ImportJobsTests(AppFixture app)
{
    /// <summary>
    /// Import and pairing go through the network and the local database, so thirty seconds is the
    /// limit on each wait. The sale tests use twenty.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Resolves a resource key through the context's localizer, so button lookups follow whatever
    /// culture the app renders in.
    /// </summary>
    static string T(BunitContext ctx, string key) => ctx.Services.GetRequiredService<IStringLocalizer<Strings>>()[key].Value;

    /// <summary>
    /// A button matches on its own trimmed text or on one child's text, as in icon-plus-label
    /// buttons. Single throws on zero or several matches, so a label must be unique on the page.
    /// </summary>
    static IElement Button(IRenderedComponent<IComponent> cut, string text) =>
        cut.FindAll("button").Single(b => b.TextContent.Trim() == text || b.Children.Any(c => c.TextContent.Trim() == text));

    static IElement Select(IRenderedComponent<IComponent> cut, string optionText) =>
        cut.FindAll("select").Single(s => s.QuerySelectorAll("option").Any(o => o.TextContent == optionText));

    /// <summary>
    /// The select changes to the option's value attribute, not its visible text. The element is
    /// found twice because the first lookup is only used to reach the option.
    /// </summary>
    static void Pick(IRenderedComponent<IComponent> cut, string optionText) =>
        Select(cut, optionText).Change(Select(cut, optionText).QuerySelectorAll("option").Single(o => o.TextContent == optionText).GetAttribute("value"));

    /// <summary>
    /// ToList runs the query first, so the tuple projection happens in memory. Rows come ordered by
    /// goods oid, so prices[0] is goods 1.
    /// </summary>
    static List<(int Goods, int Bar, decimal Price)> Prices() => SalePage.Local(uow =>
        uow.Query<GoodsPrice>().ToList().Select(p => (p.Goods!.Oid, p.BarName!.Oid, p.Price)).OrderBy(p => p.Item1).ToList());

    /// <summary>
    /// Convert accepts whatever integer type the provider returns for COUNT(*). An empty table
    /// gives 0.
    /// </summary>
    static int Count(string table) => SalePage.Local(uow => Convert.ToInt32(uow.ExecuteScalar($"SELECT COUNT(*) FROM {table}")));

    [Fact]
    public async Task PairingRefusesEmptyAndWrongCodesAndReleasesTheWaitingStart()
    {
        await app.PrepareAsync(null);
        DevicePairingStorage.Clear();
        // The start as MauiProgram runs it; it stops at the first pairing. It reads the embedded
        // address again, which the tests' server replaces.
        var start = (Task)typeof(MauiProgram).GetMethod("PlatformStartupAsync", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
        CommonHelper.CoreServiceBaseUrl = app.CoreUrl;
        using var ctx = app.NewContext();
        var cut = ctx.Render<GarteZo.Components.Pages.Index>();
        var pair = T(ctx, "Index_BtnPairAndContinue");

        Button(cut, pair).Click();
        // An empty code is refused before any server call.
        Assert.Equal(T(ctx, "Index_ErrEnterCodeOrQr"), cut.Find("[role=alert]").TextContent);

        cut.Find("input").Input("WRONG-1");
        Button(cut, pair).Click();
        cut.WaitForAssertion(() => Assert.Equal("Код подключения не найден.", cut.Find("[role=alert]").TextContent), Wait);
        // A wrong code leaves the form usable, stores nothing and keeps the start waiting.
        Assert.NotNull(Button(cut, pair));
        Assert.False(await DevicePairingStorage.HasPersistedPairingAsync());
        Assert.False(start.IsCompleted);

        cut.Find("input").Input("garte 2024");
        Button(cut, pair).Click();
        // Stored, the start released and finished, and on an empty database the work-point picker opens.
        cut.WaitForAssertion(() => Select(cut, "Кофейня у вокзала"), Wait);
        Assert.True(await DevicePairingStorage.HasPersistedPairingAsync());
        Assert.Equal("garte-demo", CommonAppHelper.UserId);
        await start.WaitAsync(Wait);
        Assert.Empty(cut.FindAll("[role=alert]"));
    }

    [Fact]
    public async Task ChosenWorkPointBringsItsPricesAndOpensSale()
    {
        await app.PrepareAsync(null);
        // Another test in the collection may already have stored a pairing. A code is claimed only
        // when none is persisted.
        if (!await DevicePairingStorage.HasPersistedPairingAsync())
            await DevicePairingStorage.SaveAsync(await CoreServiceApi.ClaimDevicePairAsync(AppFixture.PairCode, "tests"));
        DevicePairingCoordinator.SignalFirstPairCompleted();
        using var ctx = app.NewContext();
        var cut = ctx.Render<GarteZo.Components.Pages.Index>();
        cut.WaitForAssertion(() => Select(cut, "Кофейня у вокзала"), Wait);
        Pick(cut, "Кофейня у вокзала");
        Button(cut, T(ctx, "Index_BtnSaveAndLoad")).Click();

        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        cut.WaitForAssertion(() => Assert.EndsWith("bar/pgoodssale", nav.Uri), Wait);
        var prices = Prices();
        // All 11 rows belong to the chosen point, oid 2, which is also saved both as the static
        // and as a setting.
        Assert.Equal(11, prices.Count);
        Assert.All(prices, p => Assert.Equal(2, p.Bar));
        Assert.Equal(50m, prices[0].Price);
        Assert.Equal(2, CommonAppHelper.BarNameOid);
        using var scope = app.App.Services.CreateScope();
        Assert.Equal(2, scope.ServiceProvider.GetRequiredService<ISettings>().GetSettingValue<int>(EnSettingName.BarNameOid));
        Assert.True(Count("GoodsImage") > 0); // the next start goes straight to sale
    }

    [Fact]
    public async Task FullReloadReplacesChangedRowsAndKeepsThemWhenTheServerFails()
    {
        await app.PrepareAsync(1);
        using (var uow = ConnectionHelper.GetLocalUnitOfWork())
        {
            uow.Query<GoodsPrice>().Single(p => p.Goods!.Oid == 2).Price = 999m;
            _ = new Expenses(uow) { Name = "local only", IsActive = true };
            uow.CommitChanges();
        }
        // An older date than the local one: only a full reload fetches it.
        SalePage.SetServerPrice(app, 1, 1, 47m, "2024-01-01 00:00:00");
        try
        {
            using var ctx = app.NewContext();
            // MainLayout needs a Body, and an empty fragment is enough to get its menu.
            var cut = ctx.Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b => b.AddContent(0, ""))));
            var nav = ctx.Services.GetRequiredService<NavigationManager>();

            Button(cut, T(ctx, "Layout_MenuService")).Click();
            Button(cut, T(ctx, "Layout_MenuFetchData")).Click();
            cut.WaitForAssertion(() => Assert.EndsWith("bar/pgoodssale", nav.Uri), Wait);
            // Goods 1 takes the server's 47 despite the older date, and goods 2 loses the local
            // 999 and goes back to 50. The local-only expense disappears too, so the reload
            // replaces rows rather than merging them.
            Assert.Equal([47m, 50m], Prices().Take(2).Select(p => p.Price));
            using (var uow = ConnectionHelper.GetLocalUnitOfWork())
                Assert.DoesNotContain(uow.Query<Expenses>().ToList(), x => x.Name == "local only");
            // The staging table is left empty once the reload is applied.
            Assert.Equal(0, Count("GoodsPrice_staging"));

            // The server gone: the first error is shown, the old rows stay.
            nav.NavigateTo("/");
            await app.StopCoreAsync();
            Button(cut, T(ctx, "Layout_MenuService")).Click();
            Button(cut, T(ctx, "Layout_MenuFetchData")).Click();
            cut.WaitForAssertion(() => Assert.Contains("Connection refused", cut.Find("[role=dialog]").TextContent), Wait);
            // The loading text must be gone once the error dialog shows.
            Assert.DoesNotContain(T(ctx, "Common_LoadingData"), cut.Markup);
            cut.Find("[role=dialog] button").Click();
            // The rows from the previous reload survive the failed one: still 11, goods 1 still at
            // 47.
            Assert.Equal(11, Prices().Count);
            Assert.Equal(47m, Prices()[0].Price);
            Assert.DoesNotContain("pgoodssale", nav.Uri);
        }
        finally
        {
            // Runs even when an assertion fails, so later tests in the collection do not find the
            // server stopped.
            await app.RestartCoreAsync();
        }
    }

    [Fact]
    public async Task ResetEmptiesTablesKeepsSettingsAndImportsTheChosenPoint()
    {
        await app.PrepareAsync(1);
        var settingsRows = Count("Settings");
        using var ctx = app.NewContext();
        var dialogs = ctx.Render<DevExpress.Blazor.DxDialogProvider>();
        var cut = ctx.Render<PSettings>();
        Button(cut, T(ctx, "Settings_ResetApp")).Click();
        dialogs.WaitForAssertion(() => Assert.Contains(T(ctx, "Dialog_ResetConfirm"), dialogs.Markup));
        Button(dialogs, T(ctx, "Dialog_Yes")).Click();

        cut.WaitForAssertion(() => Select(cut, "Кофейня у вокзала"), Wait);
        Assert.False(await DevicePairingStorage.HasPersistedPairingAsync());
        // Reset leaves the number of settings rows unchanged while the catalogue tables are
        // emptied.
        Assert.Equal(settingsRows, Count("Settings"));
        foreach (var table in new[] { "Goods", "GoodsPrice", "GoodsImage", "GoodsGroup", "Clients", "Staff", "ActionHappyHours" })
            Assert.Equal(0, Count(table));
        // The three work points stay, so the picker can still list them after the reset.
        Assert.Equal(3, Count("BarName"));

        Pick(cut, "Кофейня у вокзала");
        Button(cut, T(ctx, "Settings_Save")).Click();
        cut.WaitForAssertion(() => Assert.Equal(11, Prices().Count), Wait);
        Assert.All(Prices(), p => Assert.Equal(2, p.Bar));
    }

    [Fact]
    public async Task IncrementalImportAsksForNewerRowsOnlyAndUpsertsThem()
    {
        await app.PrepareAsync(1);
        // Right after preparing, nothing on the server is newer than the local rows, so the list
        // of changed goods is empty.
        var (error, items) = await ImportHelper.GetAllBaseTableFromSQLServer();
        Assert.False(error);
        Assert.Empty(items);

        // A date later than any local row makes this single row count as newer. Only its goods
        // name comes back, and the local row is updated in place.
        SalePage.SetServerPrice(app, 1, 1, 49m, "2030-01-01 00:00:00");
        try
        {
            (error, items) = await ImportHelper.GetAllBaseTableFromSQLServer();
            Assert.False(error);
            Assert.Equal(["Еспресо"], items);
            var prices = Prices();
            Assert.Equal(11, prices.Count);
            Assert.Equal((1, 1, 49m), prices[0]);
        }
        finally
        {
            await app.RestartCoreAsync();
        }
    }
}
