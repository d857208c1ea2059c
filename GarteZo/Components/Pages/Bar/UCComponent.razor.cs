/*
 * Loads the current user's components from the core service API into a bindable list shown in a
 * grid, lets the user edit amounts in place, and posts every row with a nonzero amount as one
 * operation for the current bar. isLoading is set for the duration of the load. OnSaved is raised
 * only after the server accepts the save. Errors from either call are shown in a message box
 * instead of being thrown.
 */
using GarteZo.Helpers;
using GarteZo.Models;
using TorsaRix.Helpers;
using TorsaRix.XPO;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using System.ComponentModel;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace GarteZo.Components.Pages.Bar;

public partial class UCComponent
{
    private IGrid grid;

    private BindingList<ComponentDTO> lstComponentDTO = new();
    private bool isLoading = true;

    [Parameter] public EventCallback OnSaved { get; set; }
    [Inject] private IDialogService dialogService { get; set; }
    protected override async Task OnInitializedAsync()
    {
        // Отрисовка до загрузки данных
        lstComponentDTO = await LoadComponentsAsync();
    }

    private async Task<BindingList<ComponentDTO>> LoadComponentsAsync()
    {
        isLoading = true;
        try
        {
            // Builds "/api/components/get?userId=..." with the user id URL-encoded.
            var url = QueryHelpers.AddQueryString("/api/components/get", new Dictionary<string, string>
            {
                ["userId"] = CommonAppHelper.UserId,
            });
            using (var req = CoreServiceApi.CreateRequest(HttpMethod.Get, url))
            using (var resp = await CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false))
            {
                var list = await resp.Content.ReadFromJsonAsync<List<ComponentDTO>>().ConfigureAwait(false);

                return new BindingList<ComponentDTO>(list);
            }

        }
        catch (Exception ex)
        {
            // After ConfigureAwait(false) this code may no longer run on the renderer's context,
            // so the dialog is shown through InvokeAsync.
            await InvokeAsync(() => CommonAppHelper.MessageBoxInfo(dialogService, ex.Message));
            // On failure the list becomes null. SaveAsync tolerates this through its
            // null-conditional and returns without posting.
            return null;
        }
        finally
        {
            isLoading = false;
        }
    }
    private async Task SaveAsync()
    {
        // Rows whose amount converts to zero are left out, so only quantities the user entered are
        // sent.
        var selected = lstComponentDTO?
                .Where(x => Convert.ToDecimal(x.Amount) != 0)
                .ToList();

        if (selected == null || selected.Count() == 0) return; ;
        try
        {
            // Пишем данные 
            using (var req = CoreServiceApi.CreateRequest(HttpMethod.Post, "/api/components/save"))
            {
                req.Content = JsonContent.Create(new ComponentInvoiceOperationDTO()
                {
                    UserId = CommonAppHelper.UserId,
                    Date = DateTime.Now,
                    BarNameOid = CommonAppHelper.BarNameOid,
                    ListComponentDTO = selected
                });
                using var resp = await CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false);
                resp.EnsureSuccessStatusCode();
            }
            // Only a stored receipt closes the page; after a failure it stays open with the
            // entered quantities, so the user can save again.
            await InvokeAsync(() => { OnSaved.InvokeAsync(); }); // закрываем страницу
        }
        catch (Exception ex)
        {
            await InvokeAsync(() => CommonAppHelper.MessageBoxInfo(dialogService, ex.Message));
        }
    }
    void OnCustomizeEditModel(GridCustomizeEditModelEventArgs e)
    {
        // Existing rows are edited on the list item itself, so grid edits land directly in
        // lstComponentDTO. New rows keep the model the grid created.
        if (!e.IsNew)
            e.EditModel = e.DataItem;
    }
    private void OnCustomizeElement(GridCustomizeElementEventArgs e)
    {
        if (e.ElementType != GridElementType.DataRow) return;

        // Colours rows by component group id: 2 gets the pink class, 11 the green one, and any
        // other id gets no class.
        e.CssClass = (int)e.Grid.GetRowValue(e.VisibleIndex, nameof(ComponentDTO.ComponentGroupOid)) switch
        {
            2 => "row-pink-item",
            11 => "row-green-item",
            _ => string.Empty
        };
    }

}
