using System.Diagnostics;
using Bunit;
using DevExpress.Blazor;
using DevExpress.Xpo;
using GarteZo.Components.Layout;
using GarteZo.Helpers;
using Microsoft.AspNetCore.Components;
using TorsaRix.Enums;
using TorsaRix.XPO;

namespace GarteZo.Tests;

/// <summary>
/// The cash jobs opened as popups from the layout's menu 'Главная': money operation, money journal,
/// goods receipt, open shift, staff registration and close shift, against the core-service stand-in.
/// </summary>
[Collection("App")]
public sealed class CashJobsTests(AppFixture app)
{
    /// <summary>
    /// Each wait below gives up after ten seconds.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task MoneyOperationRefusesZeroSumThenSendsExpense()
    {
        using var ctx = await FreshAsync();
        var cut = Layout(ctx, "Денежная операция");
        // A supplier picked, the type changed to a staff one and a name typed without a pick.
        Pick(cut, 1, "Оплата поставщику");
        Pick(cut, 2, "Молочная ферма");
        Pick(cut, 1, "Зарплата");
        // Types a name into the first combo box without choosing an item from its list.
        await cut.InvokeAsync(() => cut.FindComponents<DxComboBox<BaseCatalog, BaseCatalog>>()[0].Instance.TextChanged.InvokeAsync("Петров Олег"));
        cut.Find(".dxs-popup input[type=number]").Change("150");
        Save(cut);
        // The popup still being open means the save was refused.
        Assert.Single(cut.FindAll(".dxs-popup"));

        Pick(cut, 1, "Затраты");
        Pick(cut, 2, "Вода");
        cut.Find(".dxs-popup input[type=text]:not([disabled])").Change("бутыли");
        // A zero sum must be refused as well, with everything else valid.
        cut.Find(".dxs-popup input[type=number]").Change("0");
        Save(cut);
        Assert.Single(cut.FindAll(".dxs-popup"));

        cut.Find(".dxs-popup input[type=number]").Change("150");
        Save(cut);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxs-popup")), Wait);
        await SalePage.EventuallyAsync(() => Assert.Single(app.CoreData.TodayMoney(1)));
        var op = app.CoreData.TodayMoney(1)[0];
        Assert.Equal(EnTypeOperation.MoneyExpenses, op.TypeOperation);
        Assert.Equal(("Вода", 150m, "бутыли"), (op.Contractor, op.Sum, op.Note));
        // Sent rows leave the local outbox.
        await SalePage.EventuallyAsync(() => Assert.Equal(0, LocalCount<BaseOperation>()));
    }

    [Fact]
    public async Task MoneyJournalFallsBackToLocalRowsAndDeletesOnServer()
    {
        using var ctx = await FreshAsync();
        var cut = Layout(ctx);
        // With the server down, the operations stay in the local outbox and the journal falls back
        // to those rows.
        await app.StopCoreAsync();
        try
        {
            Record(cut, "Ввод денег", "Петров Олег", "1000");
            Record(cut, "Зарплата", "Иванова Анна", "300");
            Menu(cut, "Журнал операций");
            // 1000 + 300 from the two operations just recorded.
            cut.WaitForAssertion(() => Assert.Contains("Σ 1300", cut.Find(".dxs-popup tfoot").TextContent), Wait);
            DeleteFirstRow(cut, 1);
            Assert.Contains("Иванова Анна", cut.Find(".dxs-popup tbody").TextContent);
            // The deleted row also left the local outbox, so one row remains there.
            Assert.Equal(1, LocalCount<BaseOperation>());
            cut.Find(".dxs-popup-close").Click();
        }
        finally
        {
            // Restarted in finally, so a failed assertion does not leave the server down for the
            // next tests.
            await app.StartCoreAsync();
        }

        // Retried every 20 ms until the outbox is empty, giving up after Wait; the assertion below
        // then fails.
        for (var until = DateTime.Now + Wait; LocalCount<BaseOperation>() > 0 && DateTime.Now < until; await Task.Delay(20))
            await ExportHelper.ExportMoney();
        Assert.Equal(0, LocalCount<BaseOperation>());
        Menu(cut, "Журнал операций");
        // Only the row left after the delete reached the server, hence Σ 300.
        cut.WaitForAssertion(() => Assert.Contains("Σ 300", cut.Find(".dxs-popup tfoot").TextContent), Wait);
        // The delete is first refused under another tenant's id, before the real delete.
        DeleteRefused(cut);
        DeleteFirstRow(cut, 0);
        Assert.Empty(app.CoreData.TodayMoney(1));
    }

    [Fact]
    public async Task GoodsReceiptTintsGroupsAndPostsNonZeroLines()
    {
        using var ctx = await FreshAsync();
        var cut = Layout(ctx, "Приход товара");
        // All six rows must be loaded before amounts are typed.
        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll(".dxs-popup tbody tr").Count), Wait);
        Assert.Equal("row-green-item", Row(cut, "Кофе в зёрнах").ClassName);
        Assert.Equal("row-pink-item", Row(cut, "Молоко 3,2 %").ClassName);
        Assert.True(string.IsNullOrEmpty(Row(cut, "Стаканы 250 мл").ClassName));
        // The second cell opens the amount editor, and the blur commits the typed value. The cups
        // line gets 0.
        foreach (var (name, amount) in new[] { ("Кофе в зёрнах", "5"), ("Молоко 3,2 %", "12"), ("Стаканы 250 мл", "0") })
        {
            Row(cut, name).Children[1].Click();
            cut.Find(".dxs-popup tbody input").Input(amount);
            cut.Find(".dxs-popup tbody input").Blur();
        }
        // Saved while the server is down: the error is shown and the page stays open with the amounts.
        await app.StopCoreAsync();
        try
        {
            Save(cut);
            cut.WaitForAssertion(() => Assert.Contains("Connection refused", cut.Find("[role=dialog]").TextContent), Wait);
            // Closes the error dialog so that the second save can be clicked.
            cut.Find("[role=dialog] button").Click();
        }
        finally
        {
            await app.StartCoreAsync();
        }
        Save(cut);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxs-popup")), Wait);
        var receipt = Assert.Single(app.CoreData.Locked(() => app.CoreData.ComponentInvoices.ToList()));
        Assert.Equal(1, receipt.BarNameOid);
        // Only non-zero lines are posted, 5 and 12; the cups line with 0 is left out.
        Assert.Equal([(3, (int?)5), (1, 12)], receipt.ListComponentDTO!.Select(l => (l.Oid, l.Amount)));
    }

    [Fact]
    public async Task OpenShiftRecordsMorningSumAndShiftOnceADay()
    {
        using var ctx = await FreshAsync();
        // The once-a-day mark lives in preferences, which outlive the fresh database, so an
        // earlier run would block this opening.
        Microsoft.Maui.Storage.Preferences.Default.Remove("galsaren_open_day_1");
        var cut = Layout(ctx, "Открыть смену");
        cut.Find(".dxs-popup input[type=number]").Change("2000");
        Pick(cut, 0, "Петров Олег");
        Pick(cut, 1, "Полсмены");
        Save(cut);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxs-popup")), Wait);
        await SalePage.EventuallyAsync(() => Assert.Equal((1, 1), (MorningOps().Count, app.CoreData.TodayWorkTimes(1).Count)));
        Assert.Equal((1, (int?)2, 2000m), (MorningOps()[0].BarNameOid, MorningOps()[0].StaffOid, MorningOps()[0].Sum));
        var shift = app.CoreData.TodayWorkTimes(1)[0];
        // The half shift picked above is stored as A6.
        Assert.Equal((2, EnWorkHours.A6), (shift.StaffOid, shift.WorkHours));
        await SalePage.EventuallyAsync(() => Assert.Equal(0, LocalCount<BaseOperation>() + LocalCount<WorkTime>()));

        // A second opening the same day, after the first was sent and left the local outbox.
        Menu(cut, "Открыть смену");
        cut.Find(".dxs-popup input[type=number]").Change("999");
        Pick(cut, 0, "Иванова Анна");
        Save(cut);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxs-popup")), Wait);
        // Nothing is queued for the second opening, and the exports below show that nothing else
        // reaches the server.
        Assert.Equal(0, LocalCount<BaseOperation>() + LocalCount<WorkTime>());
        await ExportHelper.ExportMoney();
        await ExportHelper.ExportWorkTime();
        Assert.Single(MorningOps());
        Assert.Single(app.CoreData.TodayWorkTimes(1));
    }

    [Fact]
    public async Task StaffRegistrationAddsOneShiftPerPersonAndDeletesIt()
    {
        using var ctx = await FreshAsync();
        var cut = Layout(ctx, "Регистрация сотрудников");
        cut.WaitForAssertion(() => Assert.DoesNotContain("Загрузка данных", cut.Find(".dxs-popup").TextContent), Wait);
        Pick(cut, 0, "Сидоренко Мария");
        Pick(cut, 1, "Полная смена");
        Save(cut);
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".dxs-popup tbody tr")), Wait);
        await SalePage.EventuallyAsync(() => Assert.Equal((1, 0), (app.CoreData.TodayWorkTimes(1).Count, LocalCount<WorkTime>())));

        // Once a day per person, also after the first shift was sent.
        Pick(cut, 0, "Сидоренко Мария");
        Pick(cut, 1, "Полсмены");
        Save(cut);
        Assert.Single(cut.FindAll(".dxs-popup tbody tr"));
        Assert.Equal(0, LocalCount<WorkTime>());
        var shift = Assert.Single(app.CoreData.TodayWorkTimes(1));
        // The first shift stays as it was: the full shift, A13, not the half one picked second.
        Assert.Equal((3, EnWorkHours.A13), (shift.StaffOid, shift.WorkHours));

        DeleteRefused(cut);
        DeleteFirstRow(cut, 0);
        Assert.Empty(app.CoreData.TodayWorkTimes(1));
    }

    [Fact]
    public async Task CloseShiftSendsCountersWhenThePopupCloses()
    {
        using var ctx = await FreshAsync();
        var cut = Layout(ctx, "Закрыть смену");
        Assert.Contains("Кофейня на Садовой", cut.FindAll(".dxs-popup input").Select(i => i.GetAttribute("value")));
        var values = new[] { "5000", "3000", "120", "2" };
        for (var i = 0; i < values.Length; i++)
            cut.FindAll(".dxs-popup input[type=number]")[i].Change(values[i]);
        // The footer button closes the popup, and the counters are sent on that close.
        cut.Find(".dxs-popup-footer button").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxs-popup")), Wait);
        await SalePage.EventuallyAsync(() => Assert.Single(app.CoreData.Locked(() => app.CoreData.DayCloses.ToList())));
        var close = app.CoreData.Locked(() => app.CoreData.DayCloses[0]);
        // The number inputs are, in order, cash, card and then the two coffee counters.
        Assert.Equal((1, 5000m, 3000m, 120, 2, DateTime.Today),
            (close.BarNameOid, close.SumCash, close.SumCard, close.CoffeCountA, close.CoffeCountADispose, close.Date));
        await SalePage.EventuallyAsync(() => Assert.Equal(0, LocalCount<DayCloseOperation>()));
    }

    /// <summary>A core service back at its seed, a fresh paired database for work point 1, and a bunit context.</summary>
    private async Task<BunitContext> FreshAsync()
    {
        // Reset first, so the work point is prepared from the server's seed and not from an
        // earlier test's rows.
        await app.RestartCoreAsync();
        await app.PrepareAsync(1);
        return app.NewContext();
    }

    private static IRenderedComponent<MainLayout> Layout(BunitContext ctx, string? item = null)
    {
        // An empty body, so that only the layout, its menu and its popups render.
        var cut = ctx.Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(_ => { })));
        if (item != null)
            Menu(cut, item);
        return cut;
    }

    private static void Menu(IRenderedComponent<MainLayout> cut, string item)
    {
        cut.FindAll("nav button").First(b => b.TextContent.Contains("Главная")).Click();
        // The item sits in the submenu opened by the 'Главная' button.
        cut.FindAll("li li button").First(b => b.TextContent.Contains(item)).Click();
    }

    /// <summary>Picks an option by its text in the popup's n-th combo box.</summary>
    private static void Pick(IRenderedComponent<MainLayout> cut, int combo, string text) =>
        cut.FindAll(".dxs-popup select")[combo].Change(cut.FindAll(".dxs-popup select")[combo]
            .QuerySelectorAll("option").First(o => o.TextContent == text).GetAttribute("value"));

    private static void Save(IRenderedComponent<MainLayout> cut) =>
        cut.FindAll(".dxs-popup button").First(b => b.TextContent.Contains("Сохранить")).Click();

    /// <summary>A money operation entered in its popup.</summary>
    private static void Record(IRenderedComponent<MainLayout> cut, string type, string contractor, string sum)
    {
        Menu(cut, "Денежная операция");
        Pick(cut, 1, type);
        Pick(cut, 2, contractor);
        cut.Find(".dxs-popup input[type=number]").Change(sum);
        Save(cut);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".dxs-popup")), Wait);
    }

    /// <summary>The first row's trash button, then Yes in the confirmation, until that many rows are left.</summary>
    private static void DeleteFirstRow(IRenderedComponent<MainLayout> cut, int left)
    {
        cut.Find(".dxs-popup .grid-row-btn").Click();
        cut.WaitForElement(".dxs-messagebox .dxs-btn-primary", Wait).Click();
        cut.WaitForAssertion(() => Assert.Equal(left, cut.FindAll(".dxs-popup tbody tr").Count), Wait);
    }

    /// <summary>The first row's delete while the server refuses it (another tenant's id): the sent row stays listed.</summary>
    private static void DeleteRefused(IRenderedComponent<MainLayout> cut)
    {
        // The delete's answer, after which the list only waits for the handler to finish.
        var answered = new TaskCompletionSource();
        // Listens to HttpClient activities to learn when the DELETE's response has arrived.
        using var listener = new ActivityListener
        {
            ShouldListenTo = s => s.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
            ActivityStopped = a => { if ((string?)a.GetTagItem("http.request.method") == "DELETE") answered.TrySetResult(); }
        };
        ActivitySource.AddActivityListener(listener);
        var userId = CommonAppHelper.UserId;
        // The server refuses the delete for this user id. It is restored in finally so that later
        // calls use the real id.
        CommonAppHelper.UserId = "another-tenant";
        try
        {
            var rows = cut.FindAll(".dxs-popup tbody tr").Count;
            cut.Find(".dxs-popup .grid-row-btn").Click();
            cut.WaitForElement(".dxs-messagebox .dxs-btn-primary", Wait).Click();
            // Blocks for up to Wait until the DELETE has finished, before the list is checked.
            Assert.True(answered.Task.Wait(Wait));
            cut.WaitForAssertion(() => Assert.DoesNotContain("Загрузка данных", cut.Find(".dxs-popup").TextContent), Wait);
            // The same number of rows means the refused row is still listed.
            Assert.Equal(rows, cut.FindAll(".dxs-popup tbody tr").Count);
        }
        finally
        {
            CommonAppHelper.UserId = userId;
        }
    }

    private static AngleSharp.Dom.IElement Row(IRenderedComponent<MainLayout> cut, string name) =>
        cut.FindAll(".dxs-popup tbody tr").First(r => r.Children[0].TextContent == name);

    /// <summary>
    /// Rows still in the local database, which holds the unsent rows.
    /// </summary>
    private static int LocalCount<T>() => SalePage.Local(uow => uow.Query<T>().Count());

    /// <summary>Morning sums arrive at the server but stay out of its journal, so they are read off its data.</summary>
    private List<BaseOperationDTO> MorningOps() =>
        app.CoreData.Locked(() => app.CoreData.Money.Where(x => x.TypeOperation == EnTypeOperation.MoneyInputMorning).ToList());
}
