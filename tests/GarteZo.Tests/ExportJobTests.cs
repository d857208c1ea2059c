using System.Collections.Concurrent;
using System.Diagnostics;
using DevExpress.Xpo;
using GarteZo.Helpers;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.XPO;

namespace GarteZo.Tests;

/// <summary>
/// The background export of sales, money operations, day closes and work times.
/// </summary>
[Collection("App")]
public sealed class ExportJobTests(AppFixture app)
{
    static Task ExportAll() => Task.WhenAll(ExportHelper.ExportSaleOperation(), ExportHelper.ExportMoney(),
        ExportHelper.ExportDayClose(), ExportHelper.ExportWorkTime());

    static int LocalCount() => SalePage.Local(uow =>
        uow.Query<BaseOperation>().Count() + uow.Query<WorkTime>().Count() + uow.Query<DayCloseOperation>().Count());

    [Fact]
    public async Task RecordsStoredWhileTheServerIsDownAreSentOnceItIsUp()
    {
        await app.PrepareAsync(1);
        // Every POST the server answered, with its status (the periodic worker's too).
        var posts = new ConcurrentBag<string>();
        using var listener = new ActivityListener
        {
            ShouldListenTo = s => s.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
            ActivityStopped = a =>
            {
                if ((string?)a.GetTagItem("http.request.method") == "POST" && a.GetTagItem("http.response.status_code") != null)
                    posts.Add($"{new Uri((string)a.GetTagItem("url.full")!).AbsolutePath} {a.GetTagItem("http.response.status_code")}");
            }
        };
        ActivitySource.AddActivityListener(listener);

        await app.StopCoreAsync();
        Guid saleGuid, moneyGuid;
        try
        {
            // The four records as the sale page, the money popup, the staff registration and the
            // close-shift popup store them.
            using (var uow = ConnectionHelper.GetLocalUnitOfWork())
            {
                var bar = uow.GetCurrentBarName();
                var sale = new BaseOperation(uow) { BarName = bar, Date = DateTime.Now, Sum = 70, TypeOperation = EnTypeOperation.GoodsSale };
                _ = new GoodsSaleSpecification(uow) { Goods = uow.GetObjectByKey<Goods>(3), Price = 70, BaseOperation = sale };
                var money = new BaseOperation(uow) { BarName = bar, Date = DateTime.Now, TypeOperation = EnTypeOperation.MoneyInput, Staff = uow.GetObjectByKey<Staff>(1), Sum = 150, Note = "export" };
                _ = new WorkTime(uow) { BarName = bar, Date = DateTime.Today, Staff = uow.GetObjectByKey<Staff>(2), WorkHours = EnWorkHours.A13, LocalGuid = Guid.NewGuid() };
                _ = new DayCloseOperation(uow) { Date = DateTime.Today, BarName = bar, SumCash = 1200, SumCard = 800, CoffeCountA = 345, CoffeCountADispose = 2 };
                uow.CommitChanges();
                (saleGuid, moneyGuid) = (sale.LocalGuid, money.LocalGuid);
            }

            // Unreachable server: nothing is sent and every record stays for the next run.
            await ExportAll();
            Assert.Equal(4, LocalCount());
            Assert.Empty(posts);
        }
        finally
        {
            await app.StartCoreAsync();
        }

        // A server that refuses every record (another tenant's id): each stays for the next run.
        var userId = CommonAppHelper.UserId;
        CommonAppHelper.UserId = "another-tenant";
        try
        {
            for (var until = DateTime.Now.AddSeconds(20); posts.Where(p => p.EndsWith(" 403")).Distinct().Count() < 4 && DateTime.Now < until; await Task.Delay(50))
                await ExportAll();
            Assert.Equal(4, LocalCount());
        }
        finally
        {
            CommonAppHelper.UserId = userId;
        }
        posts.Clear();

        // Two runs at once; the periodic worker may hold a kind, so run until everything is gone.
        await Task.WhenAll(ExportAll(), ExportAll());
        for (var until = DateTime.Now.AddSeconds(20); LocalCount() > 0 && DateTime.Now < until; await Task.Delay(50))
            await ExportAll();
        Assert.Equal(0, LocalCount());

        Assert.Equal(["/api/dayclose/add 200", "/api/money/add 200", "/api/sale/add 200", "/api/worktime/add 200"], posts.Order());
        Assert.Equal(3, Assert.Single(SalePage.ServerSales(app), x => x.LocalGuid == saleGuid).ListGoodsSaleSpecificationDTO!.Single().GoodsOid);
        Assert.Contains(app.CoreData.TodayMoney(1), x => x.LocalGuid == moneyGuid && x.Sum == 150);
        Assert.Contains(app.CoreData.Locked(() => app.CoreData.DayCloses.ToList()), x => x.BarNameOid == 1 && x.SumCash == 1200 && x.CoffeCountADispose == 2);
        Assert.Contains(app.CoreData.TodayWorkTimes(1), x => x.StaffOid == 2 && x.WorkHours == EnWorkHours.A13);
    }
}
