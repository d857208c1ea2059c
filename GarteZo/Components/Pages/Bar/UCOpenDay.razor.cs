/*
 * Records the opening of a bar's day. The component keeps one local unit of work for its lifetime
 * and loads active staff sorted by name. On save it writes a morning money-input operation and, if
 * that staff member has none today, a work-time entry. After committing, it stamps today's date in
 * preferences and queues the money and work-time exports. It then resets the form and raises
 * OnSaved, and Dispose releases the unit of work.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Blazor;
using GarteZo.Helpers;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.Models;
using TorsaRix.XPO;
using GarteZo.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace GarteZo.Components.Pages.Bar;

public partial class UCOpenDay : IDisposable
{
    [Inject]
    IStringLocalizer<Strings> L { get; set; }

    [Parameter]
    public EventCallback OnSaved { get; set; }

    UnitOfWork uow;
    XPCollection<Staff> xpcStaff;
    private const int MaxValue = 500000;

    /// <summary>
    /// Stored as object and turned back into EnWorkHours with Convert.ToInt32 on save, so any
    /// assigned value must convert to an integer.
    /// </summary>
    private object selectedHours = EnWorkHours.A13;
    private List<EnWrapper> listHours;

    private Staff staff;
    private decimal sum;

    public void Dispose()
    {
        uow?.Dispose();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        uow = ConnectionHelper.GetLocalUnitOfWork();

        listHours = EnumHelper.GetListFromEnum(typeof(EnWorkHours));

        xpcStaff = new XPCollection<Staff>(uow, CriteriaOperator.Parse("IsActive = 1"));
        xpcStaff.Sorting = new SortingCollection(new SortProperty("Name", DevExpress.Xpo.DB.SortingDirection.Ascending));

        // Defaults to the first active staff member by name, or null when no staff are active.
        staff = xpcStaff.FirstOrDefault();
    }

    void CreateOperation()
    {
        var barName = CommonAppHelper.GetCurrentBarName(uow);
        // The per-day guard matches an opening on the calendar date of Date and the current bar
        // (and, as the export deletes it locally, the day of the last opening kept in the
        // preferences), so a second save on the same day for this bar records nothing, yet the form
        // still resets and OnSaved still fires.
        var openedKey = $"galsaren_open_day_{barName?.Oid}";
        // GetDate drops the time part, so an opening saved at any hour today matches.
        var itemOpenOperation = uow.FindObject<BaseOperation>(CriteriaOperator.Parse("GetDate(Date) == ? AND BarName == ? AND TypeOperation == ?", DateTime.Today, barName, EnTypeOperation.MoneyInputMorning));
        if (itemOpenOperation == null && Preferences.Default.Get(openedKey, "") != DateTime.Today.ToString("yyyy-MM-dd"))
        {
            BaseOperation bo = new BaseOperation(uow);
            bo.BarName = barName;
            bo.Date = DateTime.Now;
            bo.TypeOperation = EnTypeOperation.MoneyInputMorning;
            bo.Staff = staff;
            bo.Sum = sum;

            // This lookup does not filter by bar, so each staff member gets at most one work-time
            // row per day across bars.
            var workTimeOpen = uow.FindObject<WorkTime>(CriteriaOperator.Parse("GetDate(Date) == ? AND Staff == ?", DateTime.Today.Date, staff));
            if (workTimeOpen == null)
            {
                WorkTime workTime = new WorkTime(uow);
                workTime.BarName = barName;
                workTime.Date = DateTime.Today.Date;
                workTime.Staff = staff;
                workTime.WorkHours = (EnWorkHours)Convert.ToInt32(selectedHours);
                workTime.LocalGuid = Guid.NewGuid();
            }

            uow.CommitChanges();
            // Set only after CommitChanges returns, so a failed commit leaves the day unmarked.
            Preferences.Default.Set(openedKey, DateTime.Today.ToString("yyyy-MM-dd"));

            NetworkOutboxHelper.TryEnqueueExport(() => ExportHelper.ExportMoney(), "ExportMoneyAfterOpenDay");
            NetworkOutboxHelper.TryEnqueueExport(() => ExportHelper.ExportWorkTime(), "ExportWorkTimeAfterOpenDay");
        }

        // Resets the selection to the first staff member and clears the sum, whether or not
        // anything was saved.
        staff = xpcStaff.FirstOrDefault();
        sum = 0;
        // Not awaited, so this method returns before the parent's handler completes.
        OnSaved.InvokeAsync();
    }
}
