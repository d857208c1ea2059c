/*
 * Gates first start of the app and then hands the user to the sale page. Without a persisted
 * device pairing it shows a pairing popup, whose code may be prefilled from an Android preference.
 * The code is claimed through CoreServiceApi, the result is saved, and DevicePairingCoordinator is
 * signalled and awaited before setup continues. Setup sends the user straight to sale when the
 * local GoodsImage table has rows; otherwise it loads active bar names and asks for a work point.
 * Saving that choice writes default settings, imports base tables and then navigates. The fields
 * shared with BuildRenderTree decide which popup or loading panel shows, and each async step
 * requests a render after changing them.
 */
using GarteZo.Helpers;
using DevExpress.Blazor;
using DevExpress.Xpo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

using TorsaRix;
using TorsaRix.Enums;
using TorsaRix.Helpers;
using TorsaRix.XPO;


namespace GarteZo.Components.Pages
{
    /// <summary>
    /// The page has no markup file content of its own; everything visible comes from the
    /// hand-written BuildRenderTree below.
    /// </summary>
    [Route("/")]
    public class Index : ComponentBase, IDisposable
    {
        [Inject] IDialogService dialogService { get; set; } = default!;
        [Inject] IStringLocalizer<GarteZo.Localization.Strings> L { get; set; } = default!;
        [Inject] NavigationManager NavigationManager { get; set; } = default!;
        /// <summary>
        /// Used only when saving the chosen work point, to store it together with a set of default
        /// device settings.
        /// </summary>
        [Inject] ISettings settings { get; set; } = default!;

        /// <summary>
        /// Created with the component and kept for its whole life because xpqBarName is bound to it
        /// and re-read by the combo box on each render; Dispose releases it.
        /// </summary>
        UnitOfWork uowL = ConnectionHelper.GetLocalUnitOfWork();

        /// <summary>
        /// Two-way bound to the pairing text box, and may be prefilled on Android before the first
        /// render.
        /// </summary>
        string? pairCode = "";
        /// <summary>
        /// An empty or null value means no alert; RenderPairingBody only draws the danger box when
        /// this has text.
        /// </summary>
        string? pairError = "";
        bool showPairingModal;

        string? progressText = "";

        bool showBarModal = false;

        /// <summary>
        /// True while a claim is in flight; it disables the pair button and switches its caption,
        /// which blocks a second click during the request.
        /// </summary>
        bool pairBusy;
        /// <summary>
        /// A deferred XPO query: Count() and the combo box each execute it against uowL rather than
        /// holding a fixed list.
        /// </summary>
        IOrderedQueryable<BarName> xpqBarName = default!;
        /// <summary>
        /// Stays null until the user picks an item, and the save button stays disabled while it is
        /// null.
        /// </summary>
        BarName barName = default!;
        /// <summary>
        /// Drives the loading panel and also disables the save button in the work-point popup.
        /// </summary>
        bool isProgressVisible = false;

        public void Dispose() => uowL?.Dispose();

        protected override async Task OnInitializedAsync()
        {
            // Without a stored pairing the method stops after showing the popup; the rest of setup
            // resumes from ConnectPairingAsync once the user pairs.
            if (!await DevicePairingStorage.HasPersistedPairingAsync())
            {
                TryLoadPendingPairCodeFromPreferences();
                showPairingModal = true;
                await InvokeAsync(StateHasChanged);
                return;
            }

            // An already paired device still waits for the coordinator's startup before reading or
            // importing any server data.
            await DevicePairingCoordinator.WaitForStartupCompleteAsync();
            await ContinueAfterServerReadyAsync();

            await base.OnInitializedAsync();
        }

        // Quét QR trong WebView đôi khi không kịp gán biến trước lần render đầu — đọc thêm Preferences (Android).
        private void TryLoadPendingPairCodeFromPreferences()
        {
            // Only Android reads the pending code; other platforms keep whatever pairCode already
            // holds.
            if (DeviceInfo.Platform != DevicePlatform.Android)
                return;
            try
            {
                var raw = Preferences.Default.Get("galsaren_pending_pair_code", string.Empty);
                if (string.IsNullOrEmpty(raw))
                    return;
                pairCode = raw;
                // Removing the key after copying it means a stored code is applied at most once.
                Preferences.Default.Remove("galsaren_pending_pair_code");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Windows is named from the machine name. Elsewhere it uses manufacturer and model, and
        /// falls back to "Galsaren" when both are empty.
        /// </summary>
        private static string GetDeviceNameForPairing()
        {
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
                return "Windows " + System.Environment.MachineName;
            // For example "Samsung" and "SM-T500" give "Samsung SM-T500"; two empty values give "
            // ", which trims to "" and falls back to "Galsaren".
            var deviceName = $"{DeviceInfo.Manufacturer} {DeviceInfo.Model}".Trim();
            return string.IsNullOrEmpty(deviceName) ? "Galsaren" : deviceName;
        }

        private async Task ConnectPairingAsync()
        {
            pairError = "";
            // Any input that normalizes to empty or whitespace is rejected before the service is
            // touched.
            var normalized = DevicePairHelper.NormalizeDevicePairCode(pairCode);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                pairError = L["Index_ErrEnterCodeOrQr"].Value;
                return;
            }
            if (!CoreServiceApi.IsConfigured)
            {
                pairError = L["Index_ErrAppSettingsMissing"].Value;
                return;
            }
            // The busy state is rendered before the network call so the button already shows its
            // connecting caption while the claim runs.
            pairBusy = true;
            await InvokeAsync(StateHasChanged);
            try
            {
                var device = GetDeviceNameForPairing();
                var result = await CoreServiceApi.ClaimDevicePairAsync(normalized, device);
                if (!result.Success)
                {
                    // A failed claim with no error text falls back to the localized message; the
                    // finally block still clears pairBusy.
                    pairError = result.Error ?? L["Index_ErrConnectFailed"].Value;
                    return;
                }
                // Order matters: the pairing is persisted first, then the coordinator is told the
                // first pair finished, and startup completion is awaited before any data is
                // loaded.
                await DevicePairingStorage.SaveAsync(result);

                DevicePairingCoordinator.SignalFirstPairCompleted();
                await DevicePairingCoordinator.WaitForStartupCompleteAsync();

                // The popup is hidden before continuing, because the next step may navigate away
                // or open the work-point popup instead.
                showPairingModal = false;
                await InvokeAsync(StateHasChanged);
                await ContinueAfterServerReadyAsync();
            }
            catch (Exception ex)
            {
                // Exceptions from claiming, saving or the follow-up flow all surface as text in
                // the pairing popup, shown again if the follow-up flow had hidden it.
                pairError = ex.Message;
                showPairingModal = true;
            }
            finally
            {
                // Reset on every exit, including the early returns; the Click EventCallback
                // re-renders the component after this handler finishes.
                pairBusy = false;
            }
        }

        private async Task ContinueAfterServerReadyAsync()
        {
            var goodsImageCount = 0;
            // A short-lived unit of work, separate from uowL, used only for this count and
            // disposed right after.
            using (var unitOfWork = ConnectionHelper.GetLocalUnitOfWork())
            {
                goodsImageCount = Convert.ToInt32(unitOfWork.ExecuteScalar("SELECT COUNT(*) FROM GoodsImage"));
            }

            // Any row in GoodsImage skips work-point selection and goes straight to sale; only an
            // empty table leads on to bar setup.
            if (goodsImageCount != 0)
            {
                GoToSale();
                return;
            }

            // Awaited before the query is built, so the query below runs after this call has
            // finished.
            await ImportHelper.GetBarNameFromSQLServer();

            xpqBarName = DevExpress.Xpo.XPQueryExtensions.Query<BarName>(uowL)
                .Where(x => x.IsActive)
                .OrderBy(x => x.Name);

            // Count() executes the query; with zero active bars the user gets an info message and
            // lands on the sale page with no default work point saved.
            if (xpqBarName.Count() == 0)
            {
                await CommonAppHelper.MessageBoxInfo(dialogService, L["Index_ErrBarPointsLoad"].Value);
                GoToSale();
                return;
            }

            // Clears any earlier choice so the save button starts disabled.
            barName = null;

            showBarModal = true;
            await InvokeAsync(StateHasChanged);
        }

        void GoToSale()
        {
            // forceLoad is false, so this is in-app navigation to a path relative to the base URI.
            NavigationManager.NavigateTo("bar/pgoodssale", false);
        }

        async Task SaveDefaultBarNameAsync()
        {
            // The save button is disabled while nothing is chosen, but this guard also covers a
            // direct call with no selection.
            if (barName is null)
                return;

            // The choice is written both to settings and to the static CommonAppHelper.BarNameOid,
            // so readers of either see the same work point.
            settings.SetSettingValue(EnSettingName.BarNameOid, barName.Oid);
            CommonAppHelper.BarNameOid = barName.Oid;
            settings.SetSettingValue(EnSettingName.bPrintServingMode, true);
            settings.SetSettingValue(EnSettingName.bUsbCashdrawer, true);
            settings.SetSettingValue(EnSettingName.iPrintKitchenPageNum, 3);
            settings.SetSettingValue(EnSettingName.CashdrawerListenPort, "MPT-II");

            // The work-point popup closes before the loading panel appears, so the two are not
            // shown together.
            showBarModal = false;

            isProgressVisible = true;
            progressText = L["Index_LoadingPullFromServer"].Value;
            await InvokeAsync(StateHasChanged);

            // A brief yield lets the loading panel render before the long import starts.
            await Task.Delay(50);

            // Started on the thread pool and not awaited, so it runs alongside the import and its
            // exceptions are not observed here.
            _ = Task.Run(async () => await CommonAppHelper.GetAllSettings());

            // The import returns an error flag plus a list of messages; only the first message is
            // shown later.
            var (error, errorMessage) = await ImportHelper.GetAllBaseTableFromSQLServer();

            // Builds the BLE printer list on the main thread without awaiting it, and swallows its
            // exceptions so a printer failure cannot stop setup.
            _ = MainThread.InvokeOnMainThreadAsync(async () =>
             {
                 try
                 {
                     await PrinterHelperBT.CreateBLEDeviceListAsync();
                 }
                 catch (Exception) { }
             });

            // The panel is hidden whether or not the import reported an error.
            isProgressVisible = false;
            await InvokeAsync(StateHasChanged);

            if (error)
            {
                // An error with an empty message list falls back to the generic localized text.
                await CommonAppHelper.MessageBoxInfo(dialogService, errorMessage.FirstOrDefault() ?? L["Index_ErrImportGeneric"].Value);
            }

            // Navigation to sale happens even after an import error, once the message box has been
            // awaited.
            GoToSale();
        }

        /// <summary>
        /// Both popups are always in the tree; only the Visible flags decide which one shows, and
        /// sequence numbers stay fixed per call site as the render tree diff needs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "first-start-root");

            builder.OpenComponent<DxLoadingPanel>(2);
            builder.AddComponentParameter(3, "IsContentBlocked", true);
            builder.AddComponentParameter(4, "CloseOnClick", false);
            builder.AddComponentParameter(5, "Text", progressText);
            builder.AddComponentParameter(6, "ApplyBackgroundShading", true);
            builder.AddComponentParameter(7, "Visible", isProgressVisible);
            // Writes the panel's own visibility changes back into the shared flag.
            builder.AddComponentParameter(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => isProgressVisible = value));
            builder.CloseComponent();

            builder.OpenComponent<DxPopup>(9);
            builder.AddComponentParameter(10, "HeaderText", L["Index_HeaderConnectGalsaren"].Value);
            builder.AddComponentParameter(11, "SizeMode", SizeMode.Large);
            builder.AddComponentParameter(12, "AllowDrag", true);
            builder.AddComponentParameter(13, "Visible", showPairingModal);
            // With outside click and the close button both off, a popup only closes when code
            // clears its flag.
            builder.AddComponentParameter(14, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(15, "ShowCloseButton", false);
            builder.AddComponentParameter(16, "Width", "min(26rem, 94vw)");
            builder.AddComponentParameter(17, "ShowFooter", false);
            builder.AddComponentParameter(18, "CssClass", "first-start-popup");
            // The popup context is ignored; the body is the method group, so each render reads the
            // current pairCode, pairError and pairBusy.
            builder.AddComponentParameter(19, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(pairCtx => RenderPairingBody));
            builder.CloseComponent();

            builder.OpenComponent<DxPopup>(20);
            builder.AddComponentParameter(21, "HeaderText", L["Index_HeaderWorkPoint"].Value);
            builder.AddComponentParameter(22, "SizeMode", SizeMode.Large);
            builder.AddComponentParameter(23, "AllowDrag", true);
            builder.AddComponentParameter(24, "Visible", showBarModal);
            builder.AddComponentParameter(25, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(26, "ShowCloseButton", false);
            builder.AddComponentParameter(27, "Width", "min(26rem, 94vw)");
            builder.AddComponentParameter(28, "ShowFooter", false);
            builder.AddComponentParameter(29, "CssClass", "first-start-popup");
            builder.AddComponentParameter(30, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(barCtx => RenderBarBody));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderPairingBody(RenderTreeBuilder body)
        {
            body.OpenElement(0, "div");
            body.AddAttribute(1, "class", "first-start-body");

            body.OpenElement(2, "p");
            body.AddAttribute(3, "class", "first-start-lead");
            body.AddContent(4, L["Index_LeadPairCode"].Value);
            body.CloseElement();

            // The alert appears only after a failed attempt has set pairError.
            if (!string.IsNullOrEmpty(pairError))
            {
                body.OpenElement(5, "div");
                body.AddAttribute(6, "class", "first-start-alert first-start-alert-danger");
                body.AddAttribute(7, "role", "alert");
                body.AddContent(8, pairError);
                body.CloseElement();
            }

            body.OpenComponent<DxFormLayout>(9);
            body.AddComponentParameter(10, "SizeMode", SizeMode.Large);
            body.AddComponentParameter(11, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<DxFormLayoutItem>(0);
                layout.AddComponentParameter(1, "ColSpanMd", 12);
                layout.AddComponentParameter(2, "Caption", L["Index_CaptionPairCode"].Value);
                layout.AddComponentParameter(3, "CaptionCssClass", "first-start-caption");
                layout.AddComponentParameter(4, "ChildContent", (RenderFragment<object>)(context => item =>
                {
                    item.OpenComponent<DxTextBox>(0);
                    // OnInput updates pairCode on every keystroke, so ConnectPairingAsync reads
                    // the text as typed even without leaving the box.
                    item.AddComponentParameter(1, "BindValueMode", BindValueMode.OnInput);
                    item.AddComponentParameter(2, "CssClass", "settings-form-input first-start-input");
                    item.AddComponentParameter(3, "NullText", L["Index_PlaceholderPairExample"].Value);
                    item.AddComponentParameter(4, "Text", pairCode);
                    item.AddComponentParameter(5, "TextChanged", EventCallback.Factory.Create<string>(this, value => pairCode = value));
                    item.AddComponentParameter(6, "TextExpression", (System.Linq.Expressions.Expression<Func<string?>>)(() => pairCode));
                    item.CloseComponent();
                }));
                layout.CloseComponent();

                // Sequence numbers continue from 5 inside the same layout fragment so they do not
                // collide with the first item's 0 to 4.
                layout.OpenComponent<DxFormLayoutItem>(5);
                layout.AddComponentParameter(6, "ColSpanMd", 12);
                layout.AddComponentParameter(7, "ChildContent", (RenderFragment<object>)(context => item =>
                {
                    item.OpenComponent<DxButton>(0);
                    item.AddComponentParameter(1, "Text", pairBusy ? L["Index_BtnConnecting"].Value : L["Index_BtnPairAndContinue"].Value);
                    item.AddComponentParameter(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ConnectPairingAsync));
                    // Disabled while a claim is running.
                    item.AddComponentParameter(3, "Enabled", !pairBusy);
                    item.AddComponentParameter(4, "CssClass", "btn-sale-secondary btn-main-height");
                    item.CloseComponent();
                }));
                layout.CloseComponent();
            }));
            body.CloseComponent();

            body.CloseElement();
        }

        private void RenderBarBody(RenderTreeBuilder body)
        {
            body.OpenElement(0, "div");
            body.AddAttribute(1, "class", "first-start-body");

            body.OpenElement(2, "p");
            body.AddAttribute(3, "class", "first-start-lead");
            body.AddContent(4, L["Index_LeadSelectWorkPoint"].Value);
            body.CloseElement();

            body.OpenComponent<DxFormLayout>(5);
            body.AddComponentParameter(6, "SizeMode", SizeMode.Large);
            body.AddComponentParameter(7, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<DxFormLayoutItem>(0);
                layout.AddComponentParameter(1, "ColSpanMd", 12);
                layout.AddComponentParameter(2, "Caption", L["Index_CaptionWorkPointName"].Value);
                layout.AddComponentParameter(3, "CaptionCssClass", "first-start-caption");
                layout.AddComponentParameter(4, "ChildContent", (RenderFragment<object>)(context => item =>
                {
                    // Keyed by Oid and labelled by Name, with items disabled through the
                    // IsInActive field.
                    item.OpenComponent<DxComboBox<BarName, BarName>>(0);
                    item.AddComponentParameter(1, "Data", xpqBarName);
                    item.AddComponentParameter(2, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                    item.AddComponentParameter(3, "TextFieldName", "Name");
                    item.AddComponentParameter(4, "KeyFieldName", "Oid");
                    item.AddComponentParameter(5, "DisabledFieldName", "IsInActive");
                    item.AddComponentParameter(6, "style", "height:2.5rem;");
                    item.AddComponentParameter(7, "Value", barName);
                    item.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<BarName>(this, value => barName = value));
                    item.AddComponentParameter(9, "ValueExpression", (System.Linq.Expressions.Expression<Func<BarName>>)(() => barName));
                    item.CloseComponent();
                }));
                layout.CloseComponent();

                layout.OpenComponent<DxFormLayoutItem>(5);
                layout.AddComponentParameter(6, "ColSpanMd", 12);
                layout.AddComponentParameter(7, "ChildContent", (RenderFragment<object>)(context => item =>
                {
                    item.OpenComponent<DxButton>(0);
                    item.AddComponentParameter(1, "Text", isProgressVisible ? L["Index_BtnUploading"].Value : L["Index_BtnSaveAndLoad"].Value);
                    item.AddComponentParameter(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SaveDefaultBarNameAsync));
                    // Clickable only when no import is running and a work point has been chosen.
                    item.AddComponentParameter(3, "Enabled", !isProgressVisible && barName is not null);
                    item.AddComponentParameter(4, "RenderStyle", ButtonRenderStyle.Primary);
                    item.AddComponentParameter(5, "CssClass", "btn-sale-secondary btn-main-height");
                    item.CloseComponent();
                }));
                layout.CloseComponent();
            }));
            body.CloseComponent();

            body.CloseElement();
        }
    }
}
