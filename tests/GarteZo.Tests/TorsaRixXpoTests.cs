using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.XPO;

namespace GarteZo.Tests;

/// <summary>TorsaRix's persistent classes on a fresh temporary database per test, as the app uses them.</summary>
[Collection("App")]
public sealed class TorsaRixXpoTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so every test gets its own database file.
    /// </summary>
    readonly string path = Path.Combine(Path.GetTempPath(), $"torsarix-{Guid.NewGuid():N}.db");
    static readonly DateTime Noon = DateTime.Today.AddHours(12);

    /// <summary>
    /// This sets a process-wide data layer. The "App" collection keeps these tests from running in
    /// parallel with others that use it.
    /// </summary>
    public TorsaRixXpoTests() => ConnectionHelper.SetSQLiteDataLayer(path);

    public void Dispose()
    {
        // Pooled connections keep the file open, and deleting it would fail while they do. The WAL
        // and shared-memory side files are removed too. File.Delete does not throw when a file is
        // missing.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        foreach (var file in new[] { path, path + "-wal", path + "-shm" }) File.Delete(file);
    }

    static UnitOfWork Local() => ConnectionHelper.GetLocalUnitOfWork();

    static (int Oid, Guid LocalGuid) SaveSale()
    {
        using var uow = Local();
        var goods = new Goods(uow) { Name = "Latte", GoodsGroup = new GoodsGroup(uow) { Name = "01. Coffee" } };
        // The sum of 7.5 equals the two line prices, 3.5 + 4.
        var sale = new BaseOperation(uow) { Date = Noon, TypeOperation = EnTypeOperation.GoodsSale, BarName = new BarName(uow) { Name = "Bar" }, Sum = 7.5m };
        new GoodsSaleSpecification(uow) { BaseOperation = sale, Goods = goods, Price = 3.5m };
        new GoodsSaleSpecification(uow) { BaseOperation = sale, Goods = goods, Price = 4m };
        // The key is -1 until commit. A positive key after commit shows the database assigned it.
        Assert.Equal(-1, sale.Oid);
        uow.CommitChanges();
        return (sale.Oid, sale.LocalGuid);
    }

    [Fact]
    public void SaleWithLinesIsReadBackInNewUnitOfWork()
    {
        var (oid, guid) = SaveSale();
        Assert.True(oid > 0);
        Assert.NotEqual(Guid.Empty, guid);
        using var uow = Local();
        var sale = uow.GetObjectByKey<BaseOperation>(oid);
        Assert.Equal(guid, sale.LocalGuid);
        Assert.Equal("Продажа", sale.TypeOperationString);
        // With no staff or client set, Contractor reads as "".
        Assert.Equal("", sale.Contractor);
        Assert.Equal([3.5m, 4m], sale.XPCGoodsSpecification.Select(x => x.Price).OrderBy(x => x));
        // ClearGroupName drops the numbering prefix, so "01. Coffee" becomes "Coffee".
        Assert.Equal("Coffee", sale.XPCGoodsSpecification.First().Goods!.GoodsGroup.ClearGroupName);
    }

    [Fact]
    public void DeletingSaleTakesItsAggregatedLines()
    {
        var (oid, guid) = SaveSale();
        using (var uow = Local())
        {
            uow.FindObject<BaseOperation>(CriteriaOperator.Parse(nameof(BaseOperation.LocalGuid) + " == ?", guid)).Delete();
            uow.CommitChanges();
        }
        using var check = Local();
        Assert.Null(check.GetObjectByKey<BaseOperation>(oid));
        // Raw SQL checks the table itself, so no line survives the deletion of its sale.
        Assert.Equal(0, Convert.ToInt32(check.ExecuteScalar("SELECT COUNT(*) FROM GoodsSaleSpecification")));
    }

    [Fact]
    public void MoneyOperationDtoListsTodaysMoneyOfOneBar()
    {
        int barOid;
        using (var uow = Local())
        {
            var bar = new BarName(uow) { Name = "Bar" };
            var other = new BarName(uow) { Name = "Other" };
            var staff = new Staff(uow) { Name = "Anna", Phone = "1" };
            void Add(BarName b, EnTypeOperation type, DateTime date) => new BaseOperation(uow) { BarName = b, TypeOperation = type, Date = date, Staff = staff, Sum = 10 };
            Add(bar, EnTypeOperation.Salary, Noon);
            Add(bar, EnTypeOperation.MoneyInput, Noon);
            Add(bar, EnTypeOperation.SalaryPenalty, Noon);
            Add(bar, EnTypeOperation.MoneyInputMorning, Noon);
            Add(bar, EnTypeOperation.GoodsSale, Noon);
            // The same staff and type on the previous day must be excluded.
            Add(bar, EnTypeOperation.Salary, Noon.AddDays(-1));
            Add(other, EnTypeOperation.Salary, Noon);
            uow.CommitChanges();
            barOid = bar.Oid;
        }
        using var read = Local();
        var list = BaseOperationDTO.CreateMoneyOperationDTO(read, barOid);
        // Of the five operation types on today's date for this bar, only Salary and MoneyInput are
        // listed. Yesterday's entry and the other bar's entry are excluded.
        Assert.Equal(["Ввод денег", "Зарплата"], list.Select(x => x.TypeOperationString).OrderBy(x => x));
        Assert.All(list, x => Assert.Equal("Anna", x.Contractor));
    }

    [Fact]
    public void WorkTimeDtoListsTodaysShiftsOfOneBar()
    {
        int barOid, staffOid;
        var guid = Guid.NewGuid();
        using (var uow = Local())
        {
            var bar = new BarName(uow) { Name = "Bar" };
            var staff = new Staff(uow) { Name = "Anna", Phone = "1" };
            new WorkTime(uow) { Date = Noon, BarName = bar, Staff = staff, WorkHours = EnWorkHours.A13, LocalGuid = guid };
            new WorkTime(uow) { Date = Noon.AddDays(-1), BarName = bar, Staff = staff, WorkHours = EnWorkHours.A6 };
            new WorkTime(uow) { Date = Noon, BarName = new BarName(uow) { Name = "Other" }, Staff = staff, WorkHours = EnWorkHours.A6 };
            uow.CommitChanges();
            (barOid, staffOid) = (bar.Oid, staff.Oid);
        }
        using var read = Local();
        // Only one of the three shifts is for today at this bar.
        var shift = Assert.Single(WorkTimeDTO.CreateWorkTimeDTO(read, barOid));
        Assert.Equal(("Bar", "Anna", EnWorkHours.A13, guid, Noon), (shift.BarName, shift.Staff, shift.WorkHours, shift.LocalGuid, shift.Date));
        Assert.Equal((barOid, staffOid), (shift.BarNameOid, shift.StaffOid));
    }

    [Fact]
    public void DeactivatingGoodsGroupDeactivatesItsGoods()
    {
        int groupOid;
        using (var uow = Local())
        {
            var group = new GoodsGroup(uow) { Name = "Tea" };
            new Goods(uow) { Name = "Green", GoodsGroup = group };
            new Goods(uow) { Name = "Black", GoodsGroup = group };
            uow.CommitChanges();
            groupOid = group.Oid;
        }
        using (var uow = Local())
        {
            uow.GetObjectByKey<GoodsGroup>(groupOid).IsActive = false;
            uow.CommitChanges();
        }
        using var read = Local();
        Assert.Equal([false, false], read.Query<Goods>().Select(x => x.IsActive));
    }

    [Fact]
    public void ClientsOnSavingStripsPhoneSpacesAndStampsCreationDay()
    {
        using (var uow = Local())
        {
            new Clients(uow) { Name = "Guest", Phone = "+380 67 123 45 67" };
            uow.CommitChanges();
        }
        using var read = Local();
        // "+380 67 123 45 67" is stored as "+380671234567", and DateCreate is set to today's date.
        Assert.Equal(DateTime.Today, read.FindObject<Clients>(CriteriaOperator.Parse("Phone == ?", "+380671234567")).DateCreate);
        new Clients(read) { Name = "No phone" };
        Assert.Throws<NullReferenceException>(read.CommitChanges);
    }
}
