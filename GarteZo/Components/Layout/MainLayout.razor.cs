/*
 * Builds the app's root layout in C#: a top menu, a set of popups, the routed page inside an error
 * boundary, and a version badge. Each popup's Visible parameter is bound to one private bool
 * field. Most flags are set true by a menu click and set false again by the popup's Closed
 * callback or by a child's OnSaved callback, and the re-render that follows each EventCallback
 * then shows or hides the popup. OnInitialized prepares the values the render reads (the
 * platform-specific update link, the version text and the QR image) before the first render.
 * GetFullDataFromServer shows the progress popup around a full data import and then reloads the
 * sales page with a forced navigation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GarteZo.Helpers;

namespace GarteZo.Components.Layout
{
    /// <summary>
    /// Root layout written directly against RenderTreeBuilder. It hosts every popup the top menu
    /// opens, so the menu can open them from any page, and it wraps the routed page in an error
    /// boundary.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        /// <summary>
        /// DialogService shows the exit confirmation and, through CommonAppHelper.MessageBoxInfo,
        /// the import error; its dialogs are displayed by the DxDialogProvider that BuildRenderTree
        /// places at the top of the layout.
        /// </summary>
        [Inject] private DevExpress.Blazor.IDialogService DialogService { get; set; } = default!;
        /// <summary>
        /// L supplies the localized texts. Its indexer returns a LocalizedString, which the code
        /// turns into a string either with a cast or with .Value. A missing key yields the key name
        /// itself rather than null.
        /// </summary>
        [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<GarteZo.Localization.Strings> L { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;

        /// <summary>
        /// The safe-area insets keep the version badge clear of notches and rounded corners.
        /// pointer-events none stops it from blocking taps on content beneath it.
        /// </summary>
        private const string VersionBadgeStyle =
            "<style>\r\n" +
            "    .app-version {\r\n" +
            "        position: fixed;\r\n" +
            "        bottom: calc(10px + env(safe-area-inset-bottom, 0px));\r\n" +
            "        right: calc(16px + env(safe-area-inset-right, 0px));\r\n" +
            "        font-size: 12px;\r\n" +
            "        color: #000;\r\n" +
            "        opacity: 0.9;\r\n" +
            "        font-family: system-ui, -apple-system, \"Segoe UI\", Roboto, Arial, sans-serif;\r\n" +
            "        letter-spacing: 0.3px;\r\n" +
            "        user-select: none;\r\n" +
            "        pointer-events: none;\r\n" +
            "        z-index: 5;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    /* Android WebView часто не передаёт safe-area — запас под navigation bar (landscape: справа/снизу) */\r\n" +
            "    @supports not (-webkit-touch-callout: none) {\r\n" +
            "        @media (hover: none) and (pointer: coarse) {\r\n" +
            "            .app-version {\r\n" +
            "                bottom: calc(1px + max(3px, env(safe-area-inset-bottom, 0px)));\r\n" +
            "                right: calc(1px + max(3px, env(safe-area-inset-right, 0px)));\r\n" +
            "            }\r\n" +
            "        }\r\n" +
            "    }\r\n" +
            "</style>\r\n";

        /// <summary>
        /// progressLabel starts empty. It is filled in OnInitialized and again at the start of each
        /// import, so once the layout has initialized the popup does not render with an empty
        /// label.
        /// </summary>
        private string progressLabel = "";
        /// <summary>
        /// Each of these flags drives the Visible parameter of exactly one popup below. Menu items
        /// set them to true. The popup's Closed callback and, where the child accepts OnSaved, that
        /// callback set them back to false.
        /// </summary>
        private bool isUCMoneyOperationShow = false;
        private bool isUCDayCloseBarShow = false;
        private bool isUCWorkTimeBarShow = false;
        private bool isUCListMoneyShow = false;
        private bool isUCcomponentShow = false;
        private bool isUCOpenDayShow = false;
        /// <summary>
        /// isApkQrPopupVisible follows the same pattern. isProgressVisible is set and cleared only
        /// by GetFullDataFromServer, because the progress popup has no Closed callback and ignores
        /// outside clicks.
        /// </summary>
        private bool isApkQrPopupVisible = false;
        private bool isProgressVisible = false;
        /// <summary>
        /// updateUrl starts as the Windows setup executable. OnInitialized replaces it with an APK
        /// link on any other platform, and the update menu item navigates to whatever it holds at
        /// render time.
        /// </summary>
        private string updateUrl = "https://updates.example/files/GalsarenSetup.exe";
        /// <summary>
        /// version holds the localized badge text and stays null until OnInitialized fills it.
        /// </summary>
        private string version;
        /// <summary>
        /// apkDownloadUrl is what the QR code encodes and what the QR popup shows as a link. It is
        /// a separate value from the APK address that updateUrl switches to, so changing one does
        /// not change the other.
        /// </summary>
        private string apkDownloadUrl = "https://updates.example/files/app-release.apk";
        /// <summary>
        /// apkQrDataUrl stays empty until OnInitialized fills it, and the QR popup body checks for
        /// empty before drawing the image.
        /// </summary>
        private string apkQrDataUrl = "";

        /// <summary>
        /// Runs once, synchronously, before the first render, so every value computed here is in
        /// place when BuildRenderTree first reads it.
        /// </summary>
        protected override void OnInitialized()
        {
            // Gives the progress label a value from the start; GetFullDataFromServer sets the same
            // key again before each import.
            progressLabel = L["Common_LoadingData"];

            // Every platform except WinUI gets the APK link, so the update menu item points to a
            // package the device can install. Windows keeps the setup executable.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.WinUI)
                updateUrl = "https://updates.example/files/com.galsaren.gartezo.apk";

            var ver = string.Join(".", Microsoft.Maui.ApplicationModel.AppInfo.VersionString.Split('.').Take(3));
            // string.Format inserts ver wherever the localized format has its {0} placeholder, so
            // the format string decides the surrounding badge text.
            version = string.Format(L["Layout_VersionFmt"], ver);
            // The QR image is built once at start, not on every render, because apkDownloadUrl
            // never changes here.
            apkQrDataUrl = BuildQrPngDataUrl(apkDownloadUrl);
            // ComponentBase's own OnInitialized does nothing, so calling it last changes no
            // behaviour.
            base.OnInitialized();
        }

        /// <summary>
        /// Returns the QR code as a PNG data URL, so the img tag needs no file or server endpoint.
        /// ECC level Q lets the code survive some damage or glare on a scanned screen. The 8 sets
        /// the pixels per module.
        /// </summary>
        private static string BuildQrPngDataUrl(string text)
        {
            // Each QRCoder object is disposed at the end of the method by its using declaration,
            // in reverse order of creation.
            using var gen = new QRCoder.QRCodeGenerator();
            using var qrData = gen.CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.Q);
            using var qrCode = new QRCoder.PngByteQRCode(qrData);
            // GetGraphic returns the bytes of a PNG file. With 8 pixels per module, a code 25
            // modules wide is 200 pixels across before any quiet-zone border the library adds.
            // Longer text needs more modules and gives a larger image.
            var bytes = qrCode.GetGraphic(8);
            // Base64 turns every 3 bytes into 4 characters, so a 3000-byte PNG becomes a
            // 4000-character string. That string is held in the field and written into the img tag
            // on render.
            return "data:image/png;base64," + Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// forceLoad true reloads the whole page rather than routing inside the app. That drops any
        /// in-memory state, which is also why the error boundary's button uses it.
        /// </summary>
        private void Refresh()
        {
            // The path has no leading slash, so NavigationManager resolves it against the app's
            // base URI. Both the error boundary's button and a successful import end here, on the
            // sales page.
            NavigationManager.NavigateTo("bar/pgoodssale", true);
        }

        /// <summary>
        /// Runs from the service menu's fetch item. It is invoked through an EventCallback created
        /// for this component, so Blazor also re-renders the layout when the method first yields
        /// and again when its Task finishes. Those renders come in addition to the explicit
        /// StateHasChanged calls.
        /// </summary>
        private async Task GetFullDataFromServer()
        {
            // The popup is shown and rendered before the import starts, and the 100 ms delay
            // yields so the browser can paint it first. Without the delay a long synchronous
            // import could finish before the popup ever appears.
            isProgressVisible = true;
            progressLabel = L["Common_LoadingData"];
            await Task.Delay(100);
            StateHasChanged();

            // The popup is hidden right after the import and before any message box, so it can
            // never sit over the error dialog.
            var (hasErrors, errors) = await GarteZo.Helpers.ImportHelper.ReloadAllBaseTablesFullAsync();
            isProgressVisible = false;
            StateHasChanged();
            if (hasErrors)
            {
                // Shows the first error only. If the list is empty, the generic localized message
                // is shown instead.
                await CommonAppHelper.MessageBoxInfo(DialogService, errors.FirstOrDefault() ?? L["Index_ErrImportGeneric"].Value);
                StateHasChanged();
                // Returns without Refresh, so the current page stays as it is after a failed
                // import.
                return;
            }
            StateHasChanged();
            // A forced reload of the sales page rebuilds every component so the new reference data
            // is read in again.
            Refresh();
        }

        /// <summary>
        /// Asks for confirmation before quitting, and runs from the Exit menu item. Quit is called
        /// on the current MAUI Application through a null-conditional call, so nothing happens when
        /// there is no current application.
        /// </summary>
        private async Task CloseApplication()
        {
            // The options hide the close button and label the two buttons Yes and No, leaving
            // those as the visible choices.
            var exitConfirmed = await DialogService.ConfirmAsync(
                new DevExpress.Blazor.MessageBoxOptions
                {
                    Text = L["Layout_ExitConfirmShort"].Value,
                    OkButtonText = L["Dialog_Yes"].Value,
                    CancelButtonText = L["Dialog_No"].Value,
                    ShowIcon = true,
                    ShowCloseButton = false,
                    ThemeMode = DevExpress.Blazor.MessageBoxThemeMode.Flat,
                    RenderStyle = DevExpress.Blazor.MessageBoxRenderStyle.Secondary,
                    CssClass = "my-messagebox"
                }
            );

            // ConfirmAsync returns a nullable bool, so only an explicit Yes closes the app. A
            // dismissed dialog counts as No.
            if (exitConfirmed == true)
                Microsoft.Maui.Controls.Application.Current?.Quit();
        }

        /// <summary>
        /// Runs from the money operation menu item. OpenMode is reached through the CommonAppHelper
        /// type, so it is static state shared with any other code that reads or sets it, not a
        /// parameter of this popup.
        /// </summary>
        private void OpenMoneyOperation()
        {
            // OpenMode must be set before the popup becomes visible, because UCMoneyOperation may
            // read the shared mode when it builds itself.
            CommonAppHelper.OpenMode = TorsaRix.Enums.EnOpenMode.Add; isUCMoneyOperationShow = true;
        }

        /// <summary>
        /// Builds the whole layout on every render. Every popup is emitted each time whether it is
        /// visible or not, and only its Visible parameter changes, so the same DxPopup frames are
        /// matched across renders. Sequence numbers may skip values, as they do here; only their
        /// uniqueness and fixed order matter.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the diff can match frames between renders.
            // Never compute them, and keep them unique within each builder, or frames get matched
            // wrongly.
            builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"_content/DevExpress.Blazor.Themes/bootstrap-external.bs5.min.css\">\r\n\r\n");
            // AddMarkupContent inserts VersionBadgeStyle as raw HTML without escaping, which is
            // what lets the style tag take effect; the text is a compile-time constant.
            builder.AddMarkupContent(1, VersionBadgeStyle);

            // Hosts the dialogs raised through DialogService. It sits before every popup, outside
            // the page div, and takes no parameters.
            builder.OpenComponent<DevExpress.Blazor.DxDialogProvider>(2);
            builder.CloseComponent();

            // Progress popup while data is loading
            builder.OpenComponent<DevExpress.Blazor.DxPopup>(4);
            builder.AddComponentParameter(5, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(6, "AllowDrag", true);
            builder.AddComponentParameter(7, "Visible", isProgressVisible);
            builder.AddComponentParameter(8, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(9, "Width", "380px");
            builder.AddComponentParameter(10, "ShowHeader", false);
            builder.AddComponentParameter(11, "ShowFooter", false);
            // The popup reads progressLabel when it renders, so changing the label only shows
            // after StateHasChanged.
            builder.AddAttribute(12, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => body =>
            {
                body.OpenComponent<DevExpress.Blazor.DxProgressBar>(13);
                body.AddComponentParameter(14, "Value", 1d);
                body.AddComponentParameter(15, "SizeMode", DevExpress.Blazor.SizeMode.Large);
                body.AddComponentParameter(16, "Type", DevExpress.Blazor.ProgressBarType.Horizontal);
                body.AddComponentParameter(17, "Size", "350px");
                body.AddComponentParameter(18, "ShowLabel", true);
                body.AddComponentParameter(19, "ShowIcon", true);
                body.AddComponentParameter(20, "Label", progressLabel);
                // Indeterminate mode ignores Value, so the bar animates without real progress
                // figures. The import gives no percentage to show.
                body.AddComponentParameter(21, "Indeterminate", true);
                body.CloseComponent();
            }));
            builder.CloseComponent();

            // Money operation
            builder.OpenComponent<DevExpress.Blazor.DxPopup>(23);
            // The cast turns the LocalizedString into a plain string. AddComponentParameter takes
            // an object, so without the cast the LocalizedString itself would be passed to a
            // string parameter.
            builder.AddComponentParameter(24, "HeaderText", (string)L["Layout_PopupMoneyOperation"]);
            builder.AddComponentParameter(25, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(26, "AllowDrag", true);
            builder.AddComponentParameter(27, "Width", "40rem");
            builder.AddComponentParameter(28, "Height", "26rem");
            builder.AddComponentParameter(29, "EnableAdaptivity", true);
            builder.AddComponentParameter(30, "Visible", isUCMoneyOperationShow);
            builder.AddComponentParameter(31, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(32, "ShowHeader", true);
            // Closed resets the flag when the popup's close button is used. Otherwise Visible
            // would stay true and the popup could not be opened again.
            builder.AddComponentParameter(33, "Closed", EventCallback.Factory.Create<DevExpress.Blazor.PopupClosedEventArgs>(this, () => isUCMoneyOperationShow = false));
            builder.AddComponentParameter(34, "ShowFooter", true);
            builder.AddAttribute(35, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => body =>
            {
                // No mode parameter is passed here; OpenMoneyOperation sets the shared
                // CommonAppHelper.OpenMode instead.
                body.OpenComponent<GarteZo.Components.Pages.Bar.UCMoneyOperation>(36);
                // OnSaved lets the child close its host popup after a save, using the same flag as
                // Closed.
                body.AddComponentParameter(37, "OnSaved", EventCallback.Factory.Create(this, () => isUCMoneyOperationShow = false));
                body.CloseComponent();
            }));
            builder.CloseComponent();

            // Open shift
            builder.OpenComponent<DevExpress.Blazor.DxPopup>(39);
            builder.AddComponentParameter(40, "HeaderText", (string)L["Layout_PopupOpenShift"]);
            builder.AddComponentParameter(41, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(42, "AllowDrag", true);
            builder.AddComponentParameter(43, "Width", "35rem");
            builder.AddComponentParameter(44, "Height", "20rem");
            builder.AddComponentParameter(45, "Visible", isUCOpenDayShow);
            builder.AddComponentParameter(46, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(47, "ShowHeader", true);
            builder.AddComponentParameter(48, "Closed", EventCallback.Factory.Create<DevExpress.Blazor.PopupClosedEventArgs>(this, () => isUCOpenDayShow = false));
            builder.AddComponentParameter(49, "ShowFooter", true);
            builder.AddAttribute(50, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => body =>
            {
                body.OpenComponent<GarteZo.Components.Pages.Bar.UCOpenDay>(51);
                body.AddComponentParameter(52, "OnSaved", EventCallback.Factory.Create(this, () => isUCOpenDayShow = false));
                body.CloseComponent();
            }));
            builder.CloseComponent();

            // Close shift
            builder.OpenComponent<DevExpress.Blazor.DxPopup>(54);
            builder.AddComponentParameter(55, "HeaderText", (string)L["Layout_PopupCloseShift"]);
            builder.AddComponentParameter(56, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(57, "AllowDrag", true);
            builder.AddComponentParameter(58, "Width", "40rem");
            builder.AddComponentParameter(59, "Height", "20rem");
            builder.AddComponentParameter(60, "EnableAdaptivity", true);
            builder.AddComponentParameter(61, "Visible", isUCDayCloseBarShow);
            builder.AddComponentParameter(62, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(63, "ShowHeader", true);
            builder.AddComponentParameter(64, "Closed", EventCallback.Factory.Create<DevExpress.Blazor.PopupClosedEventArgs>(this, () => isUCDayCloseBarShow = false));
            builder.AddComponentParameter(65, "ShowFooter", true);
            builder.AddAttribute(66, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => body =>
            {
                body.OpenComponent<GarteZo.Components.Pages.Bar.UCDayCloseBar>(67);
                body.CloseComponent();
            }));
            builder.AddAttribute(68, "FooterContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => footer =>
            {
                footer.OpenComponent<DevExpress.Blazor.DxButton>(69);
                footer.AddComponentParameter(70, "IconCssClass", "ph-duotone ph-floppy-disk help-icon-lg");
                // This footer button only hides the popup. Any saving has to be done inside
                // UCDayCloseBar itself.
                footer.AddComponentParameter(71, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => isUCDayCloseBarShow = false));
                footer.AddComponentParameter(72, "CssClass", "btn-sale-secondary btn-main-height");
                footer.AddComponentParameter(73, "Text", (string)L["Settings_Save"]);
                footer.CloseComponent();
            }));
            builder.CloseComponent();

            // Staff registration
            builder.OpenComponent<DevExpress.Blazor.DxPopup>(75);
            builder.AddComponentParameter(76, "HeaderText", (string)L["Layout_PopupStaffReg"]);
            builder.AddComponentParameter(77, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(78, "AllowDrag", true);
            builder.AddComponentParameter(79, "Width", "65rem");
            builder.AddComponentParameter(80, "Height", "30rem");
            builder.AddComponentParameter(81, "EnableAdaptivity", true);
            builder.AddComponentParameter(82, "Visible", isUCWorkTimeBarShow);
            builder.AddComponentParameter(83, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(84, "ShowHeader", true);
            builder.AddComponentParameter(85, "Closed", EventCallback.Factory.Create<DevExpress.Blazor.PopupClosedEventArgs>(this, () => isUCWorkTimeBarShow = false));
            builder.AddComponentParameter(86, "ShowFooter", false);
            builder.AddAttribute(87, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => body =>
            {
                body.OpenComponent<GarteZo.Components.Pages.Bar.UCWorkTimeBar>(88);
                body.CloseComponent();
            }));
            builder.CloseComponent();

            // Money journal
            builder.OpenComponent<DevExpress.Blazor.DxPopup>(90);
            builder.AddComponentParameter(91, "HeaderText", (string)L["Layout_PopupMoneyJournal"]);
            builder.AddComponentParameter(92, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(93, "AllowDrag", true);
            builder.AddComponentParameter(94, "Width", "90%");
            builder.AddComponentParameter(95, "Height", "60%");
            builder.AddComponentParameter(96, "EnableAdaptivity", true);
            builder.AddComponentParameter(97, "Visible", isUCListMoneyShow);
            builder.AddComponentParameter(98, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(99, "ShowHeader", true);
            builder.AddComponentParameter(100, "Closed", EventCallback.Factory.Create<DevExpress.Blazor.PopupClosedEventArgs>(this, () => isUCListMoneyShow = false));
            builder.AddComponentParameter(101, "ShowFooter", false);
            builder.AddAttribute(102, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => body =>
            {
                body.OpenComponent<GarteZo.Components.Pages.Bar.UCListMoney>(103);
                body.CloseComponent();
            }));
            builder.CloseComponent();

            // Goods receipt
            builder.OpenComponent<DevExpress.Blazor.DxPopup>(105);
            // This header text is a literal rather than a value from L, so it stays the same
            // whatever the language; the matching menu item uses the same literal.
            builder.AddComponentParameter(106, "HeaderText", "Приход товара");
            builder.AddComponentParameter(107, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(108, "AllowDrag", true);
            builder.AddComponentParameter(109, "Width", "60%");
            builder.AddComponentParameter(110, "Height", "70%");
            builder.AddComponentParameter(111, "EnableAdaptivity", true);
            builder.AddComponentParameter(112, "Visible", isUCcomponentShow);
            builder.AddComponentParameter(113, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(114, "ShowHeader", true);
            builder.AddComponentParameter(115, "Closed", EventCallback.Factory.Create<DevExpress.Blazor.PopupClosedEventArgs>(this, () => isUCcomponentShow = false));
            builder.AddComponentParameter(116, "ShowFooter", false);
            builder.AddAttribute(117, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => body =>
            {
                // UCComponent can close this popup through OnSaved, which clears the same flag as
                // Closed.
                body.OpenComponent<GarteZo.Components.Pages.Bar.UCComponent>(118);
                body.AddComponentParameter(119, "OnSaved", EventCallback.Factory.Create(this, () => isUCcomponentShow = false));
                body.CloseComponent();
            }));
            builder.CloseComponent();

            // QR code for the mobile installer
            builder.OpenComponent<DevExpress.Blazor.DxPopup>(121);
            builder.AddComponentParameter(122, "HeaderText", (string)L["Layout_MenuApkQr"]);
            builder.AddComponentParameter(123, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            builder.AddComponentParameter(124, "AllowDrag", true);
            // Auto width and height let the popup take the size of its content: the image plus the
            // link line.
            builder.AddComponentParameter(125, "Width", "auto");
            builder.AddComponentParameter(126, "Height", "auto");
            builder.AddComponentParameter(127, "EnableAdaptivity", true);
            builder.AddComponentParameter(128, "Visible", isApkQrPopupVisible);
            builder.AddComponentParameter(129, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(130, "ShowHeader", true);
            builder.AddComponentParameter(131, "Closed", EventCallback.Factory.Create<DevExpress.Blazor.PopupClosedEventArgs>(this, () => isApkQrPopupVisible = false));
            builder.AddComponentParameter(132, "ShowFooter", false);
            builder.AddAttribute(133, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(info => body =>
            {
                body.OpenElement(134, "div");
                body.AddAttribute(135, "class", "text-center px-3 pb-2");
                // Without an image the popup still renders, showing only an empty div.
                if (!string.IsNullOrEmpty(apkQrDataUrl))
                {
                    // The image source is the data URL itself, so no request is made to load it.
                    body.OpenElement(137, "img");
                    body.AddAttribute(138, "src", apkQrDataUrl);
                    body.AddAttribute(139, "alt", "QR");
                    body.AddAttribute(140, "class", "img-fluid border rounded shadow-sm");
                    // The inline max-width of 260 pixels overrides the 100% limit from img-fluid.
                    // A larger generated PNG is therefore scaled down to 260 pixels wide, while
                    // img-fluid's automatic height keeps it square.
                    body.AddAttribute(141, "style", "max-width: 260px;");
                    body.CloseElement();

                    // The link text repeats the address so it can be read or copied when scanning
                    // is not possible. text-break lets the long address wrap inside the popup.
                    body.OpenElement(144, "div");
                    body.AddAttribute(145, "class", "mt-3 font-monospace small text-break");
                    body.OpenElement(147, "a");
                    body.AddAttribute(148, "href", apkDownloadUrl);
                    // noopener and noreferrer keep the opened tab from reaching back to this
                    // window and hold back the referrer.
                    body.AddAttribute(149, "target", "_blank");
                    body.AddAttribute(150, "rel", "noopener noreferrer");
                    body.AddContent(152, apkDownloadUrl);
                    body.CloseElement();
                    body.CloseElement();
                }
                body.CloseElement();
            }));
            builder.CloseComponent();

            // The page div holds the menu, the routed content and the version badge.
            // VersionBadgeStyle gives the badge a fixed position, so its place at the end of this
            // div does not decide where it appears on screen.
            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "id", "page");

            // Top menu. On narrow widths it collapses items to icons one after another and then
            // into a hamburger button, as set by the two collapse parameters.
            builder.OpenComponent<DevExpress.Blazor.DxMenu>(157);
            builder.AddComponentParameter(158, "CssClass", "main-nav-menu");
            builder.AddComponentParameter(159, "ItemsPosition", DevExpress.Blazor.ItemPosition.Start);
            builder.AddComponentParameter(160, "CollapseItemsToHamburgerMenu", true);
            builder.AddComponentParameter(161, "CollapseItemToIconMode", DevExpress.Blazor.MenuCollapseItemToIconMode.Sequentially);
            builder.AddComponentParameter(162, "Orientation", DevExpress.Blazor.Orientation.Horizontal);
            builder.AddComponentParameter(163, "DisplayMode", DevExpress.Blazor.MenuDisplayMode.Desktop);
            builder.AddComponentParameter(164, "SizeMode", DevExpress.Blazor.SizeMode.Large);
            // Items is a RenderFragment, so the menu structure is rebuilt on each render of the
            // layout, and the localized texts and updateUrl follow the current field values.
            builder.AddAttribute(165, "Items", (RenderFragment)(menu =>
            {
                menu.OpenComponent<DevExpress.Blazor.DxMenuItem>(166);
                menu.AddComponentParameter(167, "Text", (string)L["Layout_MenuMain"]);
                menu.AddComponentParameter(168, "IconCssClass", "ph-duotone ph-shopping-bag menu-icon-phosphor");
                menu.AddAttribute(169, "Items", (RenderFragment)(sub =>
                {
                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(170);
                    sub.AddComponentParameter(171, "Text", (string)L["Layout_MenuSale"]);
                    // Same relative path that Refresh and a successful import go to.
                    sub.AddComponentParameter(172, "NavigateUrl", "bar/pgoodssale");
                    sub.AddComponentParameter(173, "IconCssClass", "ph-duotone ph-shopping-cart menu-icon-phosphor");
                    sub.CloseComponent();

                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(175);
                    sub.AddComponentParameter(176, "Text", (string)L["Layout_MenuMoneyOperation"]);
                    // The method group is wrapped in an EventCallback that ignores the click
                    // arguments. After it runs, the layout re-renders and the popup reads the new
                    // flag.
                    sub.AddComponentParameter(177, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, OpenMoneyOperation));
                    sub.AddComponentParameter(178, "IconCssClass", "ph-duotone ph-hand-coins menu-icon-phosphor");
                    sub.CloseComponent();

                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(180);
                    sub.AddComponentParameter(181, "Text", (string)L["Layout_MenuMoneyJournal"]);
                    // The lambda only sets the flag; the EventCallback created for this component
                    // triggers the render that shows the journal popup.
                    sub.AddComponentParameter(182, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, () => isUCListMoneyShow = true));
                    sub.AddComponentParameter(183, "IconCssClass", "ph-duotone ph-wallet menu-icon-phosphor");
                    sub.CloseComponent();

                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(185);
                    sub.AddComponentParameter(186, "Text", "Приход товара");
                    sub.AddComponentParameter(187, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, () => isUCcomponentShow = true));
                    sub.AddComponentParameter(188, "IconCssClass", "ph-duotone ph-bag menu-icon-phosphor");
                    sub.CloseComponent();

                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(190);
                    sub.AddComponentParameter(191, "Text", (string)L["Layout_MenuOpenShift"]);
                    // BeginGroup starts a new group in the submenu, separating the shift and staff
                    // items from the sales and money items above.
                    sub.AddComponentParameter(192, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, () => isUCOpenDayShow = true));
                    sub.AddComponentParameter(193, "IconCssClass", "ph-duotone ph-folder-open menu-icon-phosphor");
                    sub.AddComponentParameter(194, "BeginGroup", true);
                    sub.CloseComponent();

                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(196);
                    sub.AddComponentParameter(197, "Text", (string)L["Layout_MenuStaffReg"]);
                    sub.AddComponentParameter(198, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, () => isUCWorkTimeBarShow = true));
                    sub.AddComponentParameter(199, "IconCssClass", "ph-duotone ph-user-plus menu-icon-phosphor");
                    sub.CloseComponent();

                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(201);
                    sub.AddComponentParameter(202, "Text", (string)L["Layout_MenuCloseShift"]);
                    sub.AddComponentParameter(203, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, () => isUCDayCloseBarShow = true));
                    sub.AddComponentParameter(204, "IconCssClass", "ph-duotone ph-calendar-x menu-icon-phosphor");
                    sub.CloseComponent();
                }));
                menu.CloseComponent();

                menu.OpenComponent<DevExpress.Blazor.DxMenuItem>(206);
                menu.AddComponentParameter(207, "Text", (string)L["Layout_MenuSettings"]);
                menu.AddComponentParameter(208, "IconCssClass", "ph-duotone ph-sliders-horizontal menu-icon-phosphor");
                // Settings is a top-level item with its own route and no submenu.
                menu.AddComponentParameter(209, "NavigateUrl", "bar/psettings");
                menu.CloseComponent();

                menu.OpenComponent<DevExpress.Blazor.DxMenuItem>(211);
                menu.AddComponentParameter(212, "Text", (string)L["Layout_MenuService"]);
                menu.AddComponentParameter(213, "IconCssClass", "ph-duotone ph-wrench menu-icon-phosphor");
                // The service submenu holds the data import, the QR popup and the update link.
                menu.AddAttribute(214, "Items", (RenderFragment)(sub =>
                {
                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(215);
                    sub.AddComponentParameter(216, "Text", (string)L["Layout_MenuFetchData"]);
                    sub.AddComponentParameter(217, "IconCssClass", "ph-duotone ph-cloud-arrow-down menu-icon-phosphor");
                    // The lambda returns the Task, so the callback awaits the import and the
                    // component re-renders when it finishes.
                    sub.AddComponentParameter(218, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, () => GetFullDataFromServer()));
                    sub.CloseComponent();

                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(220);
                    sub.AddComponentParameter(221, "Text", (string)L["Layout_MenuApkQr"]);
                    sub.AddComponentParameter(222, "IconCssClass", "ph-duotone ph-qr-code menu-icon-phosphor");
                    // Only shows the popup; the QR image itself was already built in
                    // OnInitialized.
                    sub.AddComponentParameter(223, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, () => isApkQrPopupVisible = true));
                    sub.CloseComponent();

                    sub.OpenComponent<DevExpress.Blazor.DxMenuItem>(225);
                    sub.AddComponentParameter(226, "Text", (string)L["Layout_MenuUpdateApp"]);
                    sub.AddComponentParameter(227, "IconCssClass", "ph-duotone ph-download-simple menu-icon-phosphor");
                    // updateUrl is read during render. It is set in OnInitialized, which runs
                    // before the first render, so the platform-specific link is always the one
                    // used.
                    sub.AddComponentParameter(228, "NavigateUrl", updateUrl);
                    // BeginGroup separates the update link from the two service items above it.
                    sub.AddComponentParameter(229, "BeginGroup", true);
                    sub.CloseComponent();
                }));
                menu.CloseComponent();

                menu.OpenComponent<DevExpress.Blazor.DxMenuItem>(231);
                menu.AddComponentParameter(232, "Text", (string)L["Layout_MenuExit"]);
                menu.AddComponentParameter(233, "IconCssClass", "ph-duotone ph-door menu-icon-phosphor");
                // The callback awaits the Task that CloseApplication returns, so the answer to the
                // confirmation dialog is handled before click handling finishes.
                menu.AddComponentParameter(234, "Click", EventCallback.Factory.Create<DevExpress.Blazor.MenuItemClickEventArgs>(this, CloseApplication));
                menu.CloseComponent();
            }));
            builder.CloseComponent();

            // The article holds the routed page inside the error boundary.
            builder.OpenElement(236, "article");
            builder.AddAttribute(237, "class", "content px-4");
            builder.AddAttribute(238, "id", "show-panel");
            // The boundary receives the page as ChildContent and the replacement markup as
            // ErrorContent.
            builder.OpenComponent<GarteZo.Helpers.CustomErrorBoundary>(240);
            // Wraps Body so an exception in any page shows the alert and the reload button instead
            // of bringing down the whole layout.
            builder.AddAttribute(241, "ChildContent", (RenderFragment)(content => content.AddContent(242, Body)));
            // The Exception passed to ErrorContent is not shown; the user sees only the localized
            // message and the button.
            builder.AddAttribute(243, "ErrorContent", (RenderFragment<Exception>)(error => content =>
            {
                content.OpenElement(244, "div");
                content.AddAttribute(245, "class", "alert alert-danger");
                content.AddAttribute(246, "role", "alert");
                content.OpenElement(248, "p");
                content.AddAttribute(249, "class", "fs-4 fw-bold");
                content.AddContent(251, (string)L["Layout_ErrorReload"]);
                content.CloseElement();

                content.OpenComponent<DevExpress.Blazor.DxButton>(253);
                content.AddComponentParameter(254, "Text", (string)L["Layout_ErrorHome"]);
                content.AddComponentParameter(255, "RenderStyleMode", DevExpress.Blazor.ButtonRenderStyleMode.Contained);
                content.AddComponentParameter(256, "RenderStyle", DevExpress.Blazor.ButtonRenderStyle.Danger);
                // The button calls Refresh, whose forced reload lands on the sales page, so
                // recovery moves away from whichever page failed.
                content.AddComponentParameter(257, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Refresh));
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Version badge. Its text is the version field filled in OnInitialized, and the
            // .app-version rule in VersionBadgeStyle positions it.
            builder.OpenElement(259, "div");
            builder.AddAttribute(260, "class", "app-version");
            builder.AddContent(262, version);
            builder.CloseElement();

            // Closes the page div opened before the menu; every Open call above has a matching
            // Close, which the builder requires.
            builder.CloseElement();
        }
    }
}
