/*
 * Keeps one local unit of work for the component's lifetime and uses it to find or create today's
 * day-close record for the current bar. On disposal it commits that unit of work, queues the
 * day-close export and then releases the unit of work.
 */
using GarteZo.Helpers;
using GarteZo.Localization;
using TorsaRix.XPO;
using DevExpress.Blazor;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace GarteZo.Components.Pages.Bar;

public partial class UCDayCloseBar : ComponentBase, IAsyncDisposable
{
    private DayCloseOperation dayCloseOperation;
    UnitOfWork uow = ConnectionHelper.GetLocalUnitOfWork();

    [Inject] private IStringLocalizer<Strings> L { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Commit errors are swallowed so that the export and the disposal below still run.
            uow?.CommitChanges();
        }
        catch (Exception) { }

        NetworkOutboxHelper.TryEnqueueExport(() => ExportHelper.ExportDayClose(), "ExportDayCloseOnDispose");

        uow?.Dispose();
    }
    protected override void OnInitialized()
    {
        base.OnInitialized();

        // GetDate drops the time part, so a record dated at any time today for this bar matches.
        dayCloseOperation = uow.FindObject<DayCloseOperation>(
            CriteriaOperator.Parse("GetDate(Date) == ? AND BarName == ?", DateTime.Today, CommonAppHelper.BarNameOid));
        if (dayCloseOperation == null)
        {
            // Created inside the unit of work, so it is stored only when DisposeAsync commits.
            dayCloseOperation = new DayCloseOperation(uow)
            {
                Date = DateTime.Today,
                BarName = CommonAppHelper.GetCurrentBarName(uow)
            };
        }
    }
}
