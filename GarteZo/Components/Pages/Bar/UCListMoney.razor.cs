/*
 * A Blazor component that lists the current bar's money operations and deletes them. On init it
 * opens a local unit of work and loads the list from the server API, falling back to local XPO
 * data if the request or parsing throws. Deleting a grid row sends a server delete by LocalGuid,
 * then deletes the matching local record and updates the bound list. The loading flag is raised
 * around both paths, and each redraw goes through InvokeAsync.
 */
using GarteZo.Helpers;
using GarteZo.Localization;
using TorsaRix.Enums;
using TorsaRix.XPO;
using DevExpress.Blazor;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace GarteZo.Components.Pages.Bar
{
    public partial class UCListMoney : ComponentBase
    {
        [Inject] private IStringLocalizer<Strings> L { get; set; } = default!;

        /// <summary>
        /// Lives for the component's lifetime and is read only by the local fallback in
        /// GetCollection; the delete path opens its own short-lived unit of work under the same
        /// name.
        /// </summary>
        private UnitOfWork uow;
        /// <summary>
        /// The grid's data: replaced as a whole on each load and pruned one item at a time on
        /// delete.
        /// </summary>
        private BindingList<BaseOperationDTO> lstBaseOperationDTO;

        private DateTime dateStart = DateTime.Today;
        private DateTime dateEnd = DateTime.Today;
        /// <summary>
        /// True while a load or delete is running, so the markup can show a busy state.
        /// </summary>
        private bool isLoadingCheck = false;
        private IGrid grid { get; set; } = default!;
        private UCMoneyOperation ucMoneyOperation { get; set; } = default!;

        protected override async Task OnInitializedAsync()
        {
            // Must be assigned before the load, because the local fallback reads it.
            uow = ConnectionHelper.GetLocalUnitOfWork();
            await GetListOperation();
            await base.OnInitializedAsync();
        }

        private async Task GetListOperation()
        {
            // Adding a day and taking Date gives an exclusive end: an end of the 5th at 14:00
            // becomes the 6th at 00:00.
            lstBaseOperationDTO = await GetCollection(dateStart.Date, dateEnd.AddDays(1).Date);
        }

        public async Task OnDataItemDeleting(GridDataItemDeletingEventArgs e)
        {
            // Items that are not BaseOperationDTO are ignored, and the loading flag is not raised
            // for them.
            if (e.DataItem is BaseOperationDTO baseOperationDTO)
            {
                isLoadingCheck = true;
                // Redraws before the network await so the busy state shows during the call.
                await InvokeAsync(StateHasChanged);

                // Stays false on any exception or non-success status; only a 2xx response sets it.
                var isRemoved = false;
                try
                {
                    try
                    {
                        var queryParams = new Dictionary<string, string?>
                        {
                            ["userId"] = CommonAppHelper.UserId,
                        };

                        string url = $"/api/money/remove/{baseOperationDTO.LocalGuid}";
                        // AddQueryString escapes the user id and yields
                        // "/api/money/remove/{guid}?userId=…".
                        url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(url, queryParams);

                        // Удаляем на сервере (HTTP)
                        using var resp = await TorsaRix.Helpers.CoreServiceApi.Http.SendAsync(
                            TorsaRix.Helpers.CoreServiceApi.CreateRequest(HttpMethod.Delete, url)
                        );
                        // A non-success status does not throw here; it only leaves the flag false.
                        isRemoved = resp.IsSuccessStatusCode;
                    }
                    catch
                    {
                        // Если оффлайн/ошибка — всё равно удаляем локально
                    }
                }
                finally
                {
                    // The local delete runs in finally, so it happens whether the server call
                    // succeeded, failed or returned an error status. A missing local row is
                    // skipped by the null-conditional and the commit still runs.
                    using (var uow = ConnectionHelper.GetLocalUnitOfWork())
                    {
                        // LocalGuid is the key shared by the DTO and the local entity.
                        var local = uow.FindObject<BaseOperation>(
                            CriteriaOperator.Parse(
                                nameof(BaseOperation.LocalGuid) + " == ?",
                                baseOperationDTO.LocalGuid));
                        local?.Delete();

                        uow.CommitChanges();

                        // The row is removed from the bound list only after the local commit, so
                        // the grid keeps showing it if the commit throws, and only if the server
                        // deleted it or it was still local (not yet exported): a failed delete of
                        // a sent row stays visible.
                        if (isRemoved || local != null)
                            lstBaseOperationDTO.Remove(baseOperationDTO);
                    }
                    isLoadingCheck = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
        }



        private async Task<BindingList<BaseOperationDTO>> GetCollection(DateTime dateStart, DateTime dateEnd)
        {
            isLoadingCheck = true;
            await InvokeAsync(StateHasChanged);

            // The inner catch turns any failure in the request, read or deserialisation into the
            // local result; the outer finally clears the busy flag on either return.
            try
            {
                try
                {
                    var queryParams = new Dictionary<string, string?>
                    {
                        ["barNameOid"] = CommonAppHelper.BarNameOid.ToString(),
                        ["userId"] = CommonAppHelper.UserId,
                    };

                    string url = "/api/money/list";
                    url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(url, queryParams);

                    // Пытаемся с сервера
                    using var req = TorsaRix.Helpers.CoreServiceApi.CreateRequest(HttpMethod.Get, url);
                    // With ConfigureAwait(false) the code may resume off the renderer's context,
                    // so the finally redraws through InvokeAsync.
                    using var resp = await TorsaRix.Helpers.CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false);

                    // If the body deserialises to null, the BindingList constructor throws, and
                    // that also leads to the local fallback.
                    var list = await resp.Content.ReadFromJsonAsync<List<BaseOperationDTO>>().ConfigureAwait(false);
                    return new BindingList<BaseOperationDTO>(list);
                }
                catch
                {
                    // Локальный fallback
                    return new BindingList<BaseOperationDTO>(
                        BaseOperationDTO.CreateMoneyOperationDTO(uow, CommonAppHelper.BarNameOid));
                }
            }
            finally
            {
                // Runs after either return value has been produced, so the flag is always cleared
                // before the caller gets the list.
                isLoadingCheck = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }
}
