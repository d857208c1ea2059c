/*
 * A Blazor component for recording a bar's staff work hours for the day and removing those
 * entries. On start it opens a local unit of work, loads the hour options, the current bar and the
 * active staff sorted by name, then fetches the entry list from the core service, falling back to
 * local data on any error. Registering saves and commits locally, queues an export and adds a row
 * to the list. Deleting asks the service to remove the entry, then deletes the local copy.
 * Disposing commits pending changes, queues another export and releases the unit of work.
 */
using GarteZo.Helpers;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.Models;
using TorsaRix.XPO;
using DevExpress.Blazor;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Microsoft.AspNetCore.Components;
using System.ComponentModel;
using System.Net.Http.Json;

namespace GarteZo.Components.Pages.Bar
{
    public partial class UCWorkTimeBar : ComponentBase, IAsyncDisposable
    {

        /// <summary>
        /// Shared local unit of work, created in OnInitializedAsync before GetCollection runs.
        /// RegisterStaff and the fallback in GetCollection use it, and DisposeAsync commits and
        /// disposes it. OnDataItemDeleting opens its own.
        /// </summary>
        private UnitOfWork uow;
        /// <summary>
        /// Rows that RegisterStaff checks for duplicates and appends to, and that
        /// OnDataItemDeleting removes from.
        /// </summary>
        private BindingList<WorkTimeDTO> lstWorkTime;
        private XPCollection<Staff> xpcStaff;
        private IGrid grid { get; set; }
        private List<EnWrapper> listHours;

        private BarName selectedBarName;
        private Staff selectedStaff;
        /// <summary>
        /// Holds the chosen hours as an object. RegisterStaff converts it with Convert.ToInt32 and
        /// casts the result to EnWorkHours. Null means nothing is chosen.
        /// </summary>
        private object selectedHours;
        private bool isLoadingCheck;

        public ValueTask DisposeAsync()
        {
            try
            {
                // A failed commit is swallowed so the export is still queued and the unit of work
                // is still disposed.
                uow?.CommitChanges();
            }
            catch { }

            NetworkOutboxHelper.TryEnqueueExport(
                () => ExportHelper.ExportWorkTime(),
                "ExportWorkTimeOnDispose");

            uow?.Dispose();
            return ValueTask.CompletedTask;
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // The flag is set and a render is requested before the slow work, so the loading state
            // shows while data loads.
            isLoadingCheck = true;
            await InvokeAsync(StateHasChanged);

            this.uow = ConnectionHelper.GetLocalUnitOfWork();
            this.listHours = EnumHelper.GetListFromEnum(typeof(EnWorkHours));
            // If no unit of work is returned, this stays null and RegisterStaff never saves
            // anything.
            this.selectedBarName = this.uow?.GetCurrentBarName();
            this.xpcStaff = new XPCollection<Staff>(this.uow, CriteriaOperator.Parse("IsActive = 1"));
            this.xpcStaff.Sorting = new SortingCollection(
                new SortProperty
                {
                    PropertyName = "Name",
                    Direction = SortingDirection.Ascending
                });

            lstWorkTime = await GetCollection();

            isLoadingCheck = false;
            await InvokeAsync(StateHasChanged);
        }

        private async Task RegisterStaff()
        {
            // All three selections are required. If any is missing, the method returns without
            // feedback.
            if (selectedBarName != null && selectedStaff != null && selectedHours != null)
            {
                // Only one entry is allowed per staff member per day. If one exists (locally, or in
                // today's list, which keeps the ones already exported and deleted locally), nothing
                // is saved and the selections stay as they are.
                WorkTime wt = uow.FindObject<WorkTime>(CriteriaOperator.Parse(
                    "GetDate(Date) == ? AND Staff == ?", DateTime.Today.Date, selectedStaff));

                // The list check compares by staff name, so two staff members with the same name
                // block each other.
                if (wt == null && lstWorkTime.All(x => x.Staff != selectedStaff.Name))
                {
                    wt = new WorkTime(uow)
                    {
                        BarName = selectedBarName,
                        Date = DateTime.Today.Date,
                        Staff = selectedStaff,
                        WorkHours = (EnWorkHours)Convert.ToInt32(selectedHours),
                        LocalGuid = Guid.NewGuid()
                    };

                    // The commit comes before the export is queued.
                    uow.CommitChanges();

                    NetworkOutboxHelper.TryEnqueueExport(
                        () => ExportHelper.ExportWorkTime(),
                        "ExportWorkTimeAfterRegister");

                    lstWorkTime.Add(new WorkTimeDTO()
                    {
                        Date = wt.Date,
                        BarName = wt.BarName.Name,
                        Staff = wt.Staff.Name,
                        WorkHours = wt.WorkHours,
                        LocalGuid = wt.LocalGuid
                    });

                    // The staff and hours selections are cleared only after a successful save. The
                    // bar selection is kept.
                    selectedStaff = null;
                    selectedHours = null;
                }
            }
        }

        public async Task OnDataItemDeleting(GridDataItemDeletingEventArgs e)
        {
            if (e.DataItem is WorkTimeDTO wt)
            {
                isLoadingCheck = true;
                await InvokeAsync(StateHasChanged);

                // The remote delete's outcome, whether success, error status or exception, never
                // stops the local delete in the finally block. The row leaves the list only if the
                // server deleted it or it was still local (not yet exported), so a failed delete of
                // a sent row stays visible. The loading panel is always cleared.
                var isRemoved = false;
                try
                {
                    try
                    {
                        var parameters = new Dictionary<string, string>
                        {
                            ["userId"] = CommonAppHelper.UserId,
                        };
                        var url = Microsoft.AspNetCore.WebUtilities.QueryHelpers
                                 .AddQueryString($"/api/worktime/remove/{wt.LocalGuid}", parameters);

                        using var resp = await CoreServiceApi.Http
                                        .SendAsync(CoreServiceApi.CreateRequest(HttpMethod.Delete, url));
                        // An error status does not throw. It only leaves isRemoved false.
                        isRemoved = resp.IsSuccessStatusCode;
                    }
                    catch { }
                }
                finally
                {
                    using (var uow = ConnectionHelper.GetLocalUnitOfWork())
                    {
                        // Looked up by LocalGuid in a fresh unit of work. If the entry was already
                        // exported and deleted locally, this is null.
                        WorkTime workTime = uow.FindObject<WorkTime>(CriteriaOperator.Parse("LocalGuid == ?", wt.LocalGuid));
                        workTime?.Delete();
                        uow.CommitChanges();

                        // For example, an exported entry with a failed remote call has isRemoved
                        // false and workTime null, so the row stays. A local-only entry is removed
                        // whatever the remote result.
                        if (isRemoved || workTime != null)
                            lstWorkTime.Remove(wt);
                    }
                    isLoadingCheck = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }

        private async Task<BindingList<WorkTimeDTO>> GetCollection()
        {
            try
            {
                var parameters = new Dictionary<string, string>
                {
                    ["barNameOid"] = CommonAppHelper.BarNameOid.ToString(),
                    ["userId"] = CommonAppHelper.UserId,
                };
                var url = Microsoft.AspNetCore.WebUtilities.QueryHelpers
                         .AddQueryString("/api/worktime/list", parameters);

                using var req = CoreServiceApi.CreateRequest(HttpMethod.Get, url);
                using var resp = await CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false);
                var list = await resp.Content
                                     .ReadFromJsonAsync<List<WorkTimeDTO>>()
                                     .ConfigureAwait(false);
                // If the body deserializes to null, the BindingList constructor throws
                // ArgumentNullException. The catch below then handles it.
                return new BindingList<WorkTimeDTO>(list);
            }
            catch
            {
                // This falls back to local data through the shared unit of work, so it relies on
                // OnInitializedAsync having set uow before the call.
                return new BindingList<WorkTimeDTO>(
                    WorkTimeDTO.CreateWorkTimeDTO(uow, CommonAppHelper.BarNameOid)
                );
            }
        }
    }
}
