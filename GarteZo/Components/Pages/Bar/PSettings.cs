/*
 * Renders the settings page at /bar/psettings in code with DevExpress components, and stores each
 * setting as soon as the user changes it. On start it reads the saved settings into backing
 * fields, builds the printer list from USB and Bluetooth device names, and loads the current
 * workplace, the interface language and, where supported, microphone access. UI bindings go
 * through the settings properties, whose setters write to the settings service and copy the value
 * into CommonAppHelper. A reset wipes the local tables, re-imports workplace names and opens a
 * popup to pick one. Saving that choice imports all base tables behind a loading panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using GarteZo.Helpers;
using GarteZo.Localization;
using TorsaRix.XPO;
using DevExpress.Blazor;
using DevExpress.Xpo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace GarteZo.Components.Pages.Bar
{
    [Route("/bar/psettings")]
    public class PSettings : ComponentBase, IDisposable
    {
        [Inject]
        private IDialogService dialogService { get; set; }

        [Inject]
        private TorsaRix.Helpers.ISettings settings { get; set; }

        [Inject]
        private IStringLocalizer<Strings> L { get; set; }

        /// <summary>
        /// Opened in OnInitializedAsync and disposed in Dispose; used to look up the current
        /// workplace, the test-print client and the workplace list after a reset.
        /// </summary>
        private UnitOfWork uow;
        /// <summary>
        /// Backing fields are filled directly in OnInitializedAsync, so loading values does not run
        /// the property setters that write settings back.
        /// </summary>
        private bool _isSugarRequired;
        private bool _isSyropRequired;
        private bool _isUSBPrinter;
        private string _printer;
        private int _printSpaceCount;
        /// <summary>
        /// Disables the microphone button once access is granted and selects its status text.
        /// </summary>
        private bool hasMicrophoneAccess;

        /// <summary>
        /// Union of USB and Bluetooth printer names, rebuilt by RefreshBLEList.
        /// </summary>
        private List<string> lstPrinter = [];
        private string loadingText = string.Empty;
        private List<LanguageOption> languageOptions = [];
        /// <summary>
        /// The value shown in the language combo box; both codes default to "ru" until
        /// OnInitializedAsync replaces them with the saved language.
        /// </summary>
        private string selectedLanguageCode = "ru";
        /// <summary>
        /// The language last saved and applied; OnLanguageChangedAsync compares against it so
        /// choosing the current language does not restart the shell.
        /// </summary>
        private string committedLanguageCode = "ru";

        /// <summary>
        /// Immutable code/title pair; the language combo box shows Title and binds Code as its
        /// value.
        /// </summary>
        private sealed class LanguageOption
        {
            public LanguageOption(string code, string title)
            {
                Code = code;
                Title = title;
            }

            public string Code { get; }
            public string Title { get; }
        }

        public void Dispose()
        {
            uow?.Dispose();
        }

        #region Разметка
        /// <summary>
        /// Renders two top-level components: the workplace popup, shown only while isPopupVisible
        /// is true, and a loading panel that wraps the whole settings page as its child content.
        /// Sequence numbers are fixed literals, which Blazor's diffing relies on to match elements
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxPopup>(0);
            builder.AddComponentParameter(1, "SizeMode", SizeMode.Medium);
            builder.AddComponentParameter(2, "AllowDrag", true);
            builder.AddComponentParameter(3, "Visible", isPopupVisible);
            builder.AddComponentParameter(4, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(5, "Width", "450px");
            builder.AddComponentParameter(6, "ShowHeader", false);
            builder.AddComponentParameter(7, "ShowFooter", false);
            // The template ignores the popup info and always renders the workplace form.
            builder.AddComponentParameter(8, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(info => BuildBarNamePopupBody));
            builder.CloseComponent();

            builder.OpenComponent<DxLoadingPanel>(9);
            builder.AddComponentParameter(10, "IsContentBlocked", true);
            builder.AddComponentParameter(11, "CloseOnClick", false);
            builder.AddComponentParameter(12, "Text", loadingText);
            builder.AddComponentParameter(13, "ApplyBackgroundShading", true);
            builder.AddComponentParameter(14, "Visible", isLoadingPanelVisible);
            // Two-way binding lets the panel report its own visibility back; SaveDefaultBarName
            // also sets the flag directly around the import.
            builder.AddComponentParameter(15, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => isLoadingPanelVisible = value));
            builder.AddComponentParameter(16, "ChildContent", (RenderFragment)BuildSettingsPage);
            builder.CloseComponent();
        }

        /// <summary>
        /// Popup form with a workplace combo box bound to xpqBarName, using Oid as value and Name
        /// as text, with items disabled by their IsInActive field, plus a Save button that runs
        /// SaveDefaultBarName.
        /// </summary>
        private void BuildBarNamePopupBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxFormLayout>(0);
            builder.AddComponentParameter(1, "SizeMode", SizeMode.Medium);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(layout =>
                AddFormLayoutGroup(layout, 0, L["Settings_DeviceBindingCaption"], group =>
                {
                    AddFormLayoutItem(group, 0, 12, L["Settings_WorkplaceCaption"], false, null, item =>
                    {
                        item.OpenComponent<DxComboBox<BarName, BarName>>(0);
                        item.AddComponentParameter(1, "Data", xpqBarName);
                        item.AddComponentParameter(2, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                        item.AddComponentParameter(3, "TextFieldName", "Name");
                        item.AddComponentParameter(4, "ValueFieldName", "Oid");
                        item.AddComponentParameter(5, "DisabledFieldName", "IsInActive");
                        item.AddComponentParameter(6, "InputCssClass", "settings-form-input");
                        item.AddComponentParameter(7, "Value", barName);
                        // Only updates barName; nothing is stored until Save is pressed.
                        item.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<BarName>(this, value => barName = value));
                        item.AddComponentParameter(9, "ValueExpression", (Expression<Func<BarName>>)(() => barName));
                        item.CloseComponent();
                    });

                    AddFormLayoutItem(group, 1, 4, null, false, null, item =>
                        AddActionButton(item, "ph-duotone ph-floppy-disk help-icon-lg", SaveDefaultBarName, L["Settings_Save"], style: SettingsActionButtonsCssVars));
                })));
            builder.CloseComponent();
        }

        /// <summary>
        /// The wrapper div carries the button-size CSS variables so every action button on the page
        /// gets the same width.
        /// </summary>
        private void BuildSettingsPage(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "settings-page");
            builder.AddAttribute(2, "style", SettingsActionButtonsCssVars);
            builder.OpenComponent<DxFormLayout>(3);
            builder.AddComponentParameter(4, "SizeMode", SizeMode.Medium);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(layout =>
            {
                AddFormLayoutGroup(layout, 0, L["Settings_InterfaceGroupCaption"], BuildInterfaceGroup);
                AddFormLayoutGroup(layout, 1, L["Settings_PrintCaption"], BuildPrintGroup);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Language selector, sugar and syrup checkboxes, microphone button (only when recording is
        /// supported) and reset button; skipping region 3 is harmless because each region has a
        /// fixed sequence number.
        /// </summary>
        private void BuildInterfaceGroup(RenderTreeBuilder builder)
        {
            AddFormLayoutItem(builder, 0, 6, L["Settings_InterfaceLangCaption"], false, null, item =>
            {
                item.OpenComponent<DxComboBox<LanguageOption, string>>(0);
                item.AddComponentParameter(1, "Data", languageOptions);
                item.AddComponentParameter(2, "TextFieldName", nameof(LanguageOption.Title));
                item.AddComponentParameter(3, "ValueFieldName", nameof(LanguageOption.Code));
                item.AddComponentParameter(4, "Value", selectedLanguageCode);
                // Goes through a synchronous wrapper that starts the async change without waiting
                // for it.
                item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, code => OnLanguageChanged(code)));
                item.AddComponentParameter(6, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                item.AddComponentParameter(7, "InputCssClass", "settings-form-input");
                item.CloseComponent();
            });

            // The setter persists the toggle immediately; the expression gives the checkbox its
            // validation binding.
            AddFormLayoutItem(builder, 1, 4, L["Settings_SugarSaleCaption"], true, null, item =>
                AddCheckBox(item, isSugarRequired, value => isSugarRequired = value, () => isSugarRequired));

            AddFormLayoutItem(builder, 2, 4, L["Settings_SyrupSaleCaption"], false, null, item =>
                AddCheckBox(item, isSyropRequired, value => isSyropRequired = value, () => isSyropRequired));

            if (showMicrophoneSettings)
            {
                // Enabled only while access is missing; the button text comes from
                // MicrophoneStatusText.
                AddFormLayoutItem(builder, 3, 4, null, true, null, item =>
                    AddActionButton(item, "ph-duotone ph-microphone help-icon-lg", () => GrantMicrophonePermissionAsync(), MicrophoneStatusText, enabled: !hasMicrophoneAccess));
            }

            AddFormLayoutItem(builder, 4, 4, null, true, null, item =>
                AddActionButton(item, "ph-duotone ph-arrow-counter-clockwise help-icon-lg", () => ResetDatabase(), L["Settings_ResetApp"]));
        }

        /// <summary>
        /// Print group: USB-mode checkbox, printer combo box, bottom blank-line count limited to
        /// 1–10 by the spin edit, and a test-print button.
        /// </summary>
        private void BuildPrintGroup(RenderTreeBuilder builder)
        {
            // The enabled value always has a value here, so the USB checkbox is disabled on every
            // platform except Windows (WinUI).
            AddFormLayoutItem(builder, 0, 4, L["Settings_UsbPrinterCaption"], false, DeviceInfo.Platform == DevicePlatform.WinUI, item =>
                AddCheckBox(item, isUSBPrinter, value => isUSBPrinter = value, () => isUSBPrinter));

            AddFormLayoutItem(builder, 1, 8, L["Settings_PrinterCaption"], false, null, item =>
            {
                item.OpenComponent<DxComboBox<string, string>>(0);
                item.AddComponentParameter(1, "Data", lstPrinter);
                item.AddComponentParameter(2, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Never);
                item.AddComponentParameter(3, "InputCssClass", "settings-form-input");
                item.AddComponentParameter(4, "Value", printer);
                item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => printer = value));
                item.AddComponentParameter(6, "ValueExpression", (Expression<Func<string>>)(() => printer));
                item.CloseComponent();
            });

            AddFormLayoutItem(builder, 2, 6, L["Settings_BottomSpacesCaption"], false, null, item =>
            {
                item.OpenComponent<DxSpinEdit<int>>(0);
                item.AddComponentParameter(1, "ShowSpinButtons", true);
                item.AddComponentParameter(2, "MinValue", 1);
                item.AddComponentParameter(3, "MaxValue", 10);
                item.AddComponentParameter(4, "InputCssClass", "settings-form-input");
                item.AddComponentParameter(5, "Value", printSpaceCount);
                item.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<int>(this, value => printSpaceCount = value));
                item.AddComponentParameter(7, "ValueExpression", (Expression<Func<int>>)(() => printSpaceCount));
                item.CloseComponent();
            });

            AddFormLayoutItem(builder, 3, 4, null, false, null, item =>
                AddActionButton(item, "ph-duotone ph-printer help-icon-lg", PrintTest, L["Settings_TestPrint"]));
        }

        /// <summary>
        /// OpenRegion with the caller's sequence gives the group its own sequence space, so helpers
        /// can reuse 0, 1, 2… under different parents.
        /// </summary>
        private static void AddFormLayoutGroup(RenderTreeBuilder builder, int sequence, string caption, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxFormLayoutGroup>(0);
            builder.AddComponentParameter(1, "ColSpanMd", 12);
            builder.AddComponentParameter(2, "Caption", caption);
            builder.AddComponentParameter(3, "CssClass", "settings-form-group");
            builder.AddComponentParameter(4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Optional parameters are only added when given: a null caption, a false beginRow or a
        /// null enabled leaves the component default. The child content ignores its context.
        /// </summary>
        private static void AddFormLayoutItem(RenderTreeBuilder builder, int sequence, int colSpanMd, string caption, bool beginRow, bool? enabled, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DxFormLayoutItem>(0);
            builder.AddComponentParameter(1, "ColSpanMd", colSpanMd);
            if (caption != null)
            {
                builder.AddComponentParameter(2, "Caption", caption);
            }
            if (beginRow)
            {
                builder.AddComponentParameter(3, "BeginRow", true);
            }
            if (enabled.HasValue)
            {
                builder.AddComponentParameter(4, "Enabled", enabled.Value);
            }
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment<object>)(context => content));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Not wrapped in a region; it is called inside an item's ChildContent fragment, where it
        /// owns that builder's sequence space. The EventCallback is bound to this component, so it
        /// re-renders after the click task completes.
        /// </summary>
        private void AddActionButton(RenderTreeBuilder builder, string iconCssClass, Func<Task> click, string text, bool? enabled = null, string style = null)
        {
            builder.OpenComponent<DxButton>(0);
            builder.AddComponentParameter(1, "IconCssClass", iconCssClass);
            builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            if (enabled.HasValue)
            {
                builder.AddComponentParameter(3, "Enabled", enabled.Value);
            }
            builder.AddComponentParameter(4, "CssClass", "btn-sale-secondary settings-action-btn");
            if (style != null)
            {
                builder.AddComponentParameter(5, "Style", style);
            }
            builder.AddComponentParameter(6, "Text", text);
            builder.CloseComponent();
        }

        /// <summary>
        /// The changed handler is usually a property setter, so ticking the box writes the setting
        /// at once.
        /// </summary>
        private void AddCheckBox(RenderTreeBuilder builder, bool isChecked, Action<bool> checkedChanged, Expression<Func<bool>> checkedExpression)
        {
            builder.OpenComponent<DxCheckBox<bool>>(0);
            builder.AddComponentParameter(1, "Checked", isChecked);
            builder.AddComponentParameter(2, "CheckedChanged", EventCallback.Factory.Create<bool>(this, checkedChanged));
            builder.AddComponentParameter(3, "CheckedExpression", checkedExpression);
            builder.CloseComponent();
        }
        #endregion

        /// <summary>
        /// Order matters: the unit of work must exist before GetCurrentBarName uses it, and the
        /// saved language is normalized before it becomes both the committed and the selected code.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            uow = ConnectionHelper.GetLocalUnitOfWork();
            _isSugarRequired = settings.GetSettingValue<bool>(TorsaRix.Enums.EnSettingName.IsSugarRequired);
            _isSyropRequired = settings.GetSettingValue<bool>(TorsaRix.Enums.EnSettingName.IsSyropRequired);
            _isUSBPrinter = settings.GetSettingValue<bool>(TorsaRix.Enums.EnSettingName.IsUSBPrinter);
            _printer = settings.GetSettingValue<string>(TorsaRix.Enums.EnSettingName.Printer);
            _printSpaceCount = settings.GetSettingValue<int>(TorsaRix.Enums.EnSettingName.PrintSpaceCount);
            // Printer names are gathered once per page load; devices connected later appear only
            // after the page is opened again.
            RefreshBLEList();
            barName = CommonAppHelper.GetCurrentBarName(uow);

            var savedLanguage = await LanguageStorage.GetLanguageAsync();
            committedLanguageCode = AppCulture.NormalizeLanguage(savedLanguage);
            selectedLanguageCode = committedLanguageCode;
            // Titles fall back to the bare code when the localizer returns a null value.
            languageOptions =
            [
                new LanguageOption("ru", L["Settings_InterfaceLangRussian"].Value ?? "ru"),
                new LanguageOption("uk", L["Settings_InterfaceLangUkrainian"].Value ?? "uk"),
            ];

            if (showMicrophoneSettings)
            {
                await RefreshMicrophoneAccessAsync();
            }
        }

        /// <summary>
        /// Blazor runs this after OnInitializedAsync on first load and again on each parameter
        /// update, so access is re-checked whenever the page is refreshed by its parent.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (showMicrophoneSettings)
            {
                await RefreshMicrophoneAccessAsync();
            }

            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Returns immediately so the combo box callback does not wait for saving, culture change
        /// and shell restart.
        /// </summary>
        private void OnLanguageChanged(string newCode)
        {
            _ = OnLanguageChangedAsync(newCode);
        }

        /// <summary>
        /// Example: with "ru" committed, picking "uk" normalizes to "uk", which differs, so it is
        /// saved, applied, recorded as committed and selected, and the shell restarts. Picking "ru"
        /// again returns at the equality check and nothing happens.
        /// </summary>
        private async Task OnLanguageChangedAsync(string newCode)
        {
            var code = AppCulture.NormalizeLanguage(newCode);
            if (code == committedLanguageCode)
            {
                return;
            }

            await LanguageStorage.SaveLanguageAsync(code);
            AppCulture.Apply(code);
            committedLanguageCode = code;
            selectedLanguageCode = code;
            AppShellReload.RestartForLanguageChange();
        }

        #region BLE
        /// <summary>
        /// Union keeps USB names first and drops duplicates: USB ["A"] and BLE ["B", "A"] give
        /// ["A", "B"].
        /// </summary>
        private void RefreshBLEList()
        {
            lstPrinter.Clear();
            var lstBLE = PrinterHelperBT.GetBleDeviceNames().ToList();
            var lstUSB = PrinterHelperUSB.CreateUSBDeviceList().ToList();
            lstPrinter = lstUSB.Union(lstBLE).ToList();
        }
        #endregion

        private async Task RefreshMicrophoneAccessAsync()
        {
            hasMicrophoneAccess = await RecordingPermissionHelper.HasMicrophoneAccessAsync();
        }

        /// <summary>
        /// Already granted: returns at once. Otherwise it requests access, then reads the real
        /// state again. On Android, if still denied, it shows a hint and opens the app settings.
        /// The final render updates the button text and state.
        /// </summary>
        private async Task GrantMicrophonePermissionAsync()
        {
            if (hasMicrophoneAccess)
            {
                return;
            }

            await RecordingPermissionHelper.RequestMicrophoneAsync(true);
            await RefreshMicrophoneAccessAsync();

            if (!hasMicrophoneAccess && DeviceInfo.Platform == DevicePlatform.Android)
            {
                await CommonAppHelper.MessageBoxInfo(dialogService, L["Settings_MicrophoneOpenSettings"]);
                AppInfo.ShowSettingsUI();
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Builds a sample receipt (number 155, one item at 250, card payment) with the first
        /// stored client, which is null when that table is empty. It then prints it to the selected
        /// printer.
        /// </summary>
        private async Task PrintTest()
        {
            var clients = uow.Query<Clients>().FirstOrDefault();
            var listGoods = new List<GarteZo.Models.RecieptModelGoods>
            {
                new GarteZo.Models.RecieptModelGoods { Name = "Название блюда", Price = 250, Sugar = 2, Syrop = "Абрикосовый" },
            };
            var reciept = new GarteZo.Models.RecieptModel { Oid = 155, Clients = clients, Total = 250, IsCard = true, ListGoods = listGoods };

            // With no printer chosen the test print silently does nothing.
            if (string.IsNullOrEmpty(printer))
            {
                return;
            }

            // Bluetooth is used whenever USB mode is off. USB printing runs only on Windows; USB
            // mode on any other platform prints nothing.
            if (!isUSBPrinter)
            {
                // Task.Run keeps the blocking print call off the UI thread.
                await Task.Run(() => PrinterHelperBT.PrintRecieptOnBT(printer, reciept));
            }
            else if (isUSBPrinter && DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                await Task.Run(() =>
                 PrinterHelperUSB.PrintOnUSB(printer, reciept));
            }
        }

        /// <summary>
        /// After confirmation it clears device pairing and deletes every row of each table in
        /// ListXPObject. It then re-imports workplace names from the SQL server and opens the
        /// workplace popup if any arrived.
        /// </summary>
        async Task ResetDatabase()
        {
            var confirmed = await dialogService.ConfirmAsync(
                new MessageBoxOptions
                {
                    Text = L["Dialog_ResetConfirm"],
                    OkButtonText = L["Dialog_Yes"],
                    CancelButtonText = L["Dialog_No"],
                    ShowIcon = true,
                    ShowCloseButton = false,
                    ThemeMode = MessageBoxThemeMode.Light,
                    RenderStyle = MessageBoxRenderStyle.Outline,
                    CssClass = "my-messagebox"
                });

            if (confirmed == true)
            {
                DevicePairingStorage.Clear();
                // This local unit of work shadows the field and is used only for the deletes; the
                // field is reached through this.uow below.
                using (UnitOfWork uow = ConnectionHelper.GetLocalUnitOfWork())
                {
                    var lstXPObject = TorsaRix.Helpers.ConnectionHelper.ListXPObject.ToList();
                    foreach (var item in lstXPObject)
                    {
                        // The table name is each type's Name, so each listed type must map to a
                        // table of the same name.
                        uow.ExecuteNonQuery($"DELETE FROM {item.Name}");
                    }
                    // Clearing the selection makes the popup start empty and makes Save a no-op
                    // until a workplace is picked.
                    barName = null;
                    await ImportHelper.GetBarNameFromSQLServer();
                    xpqBarName = this.uow.Query<BarName>().OrderBy(x => x.Name);
                    // Count() runs the query; with no imported workplaces the popup stays hidden.
                    if (xpqBarName.Count() > 0) { isPopupVisible = true; }
                }
            }
        }

        #region Settings
        /// <summary>
        /// Each settings property skips unchanged values, then persists the new value and copies it
        /// into CommonAppHelper, so other code sees it without reading settings again.
        /// </summary>
        private bool isSugarRequired
        {
            get => _isSugarRequired;
            set
            {
                if (_isSugarRequired == value) return;
                _isSugarRequired = value;
                settings.SetSettingValue(TorsaRix.Enums.EnSettingName.IsSugarRequired, value);
                CommonAppHelper.IsSugarRequired = value;
            }
        }

        private bool isSyropRequired
        {
            get => _isSyropRequired;
            set
            {
                if (_isSyropRequired == value) return;
                _isSyropRequired = value;
                settings.SetSettingValue(TorsaRix.Enums.EnSettingName.IsSyropRequired, value);
                CommonAppHelper.IsSyropRequired = value;
            }
        }

        private bool isUSBPrinter
        {
            get => _isUSBPrinter;
            set
            {
                if (_isUSBPrinter == value) return;
                _isUSBPrinter = value;
                settings.SetSettingValue(TorsaRix.Enums.EnSettingName.IsUSBPrinter, value);
                CommonAppHelper.IsUSBPrinter = value;
            }
        }

        private string printer
        {
            get => _printer;
            set
            {
                if (_printer == value) return;
                _printer = value;
                settings.SetSettingValue(TorsaRix.Enums.EnSettingName.Printer, value);
                CommonAppHelper.Printer = value;
            }
        }

        /// <summary>
        /// The spin edit limits user input to 1–10; a stored value outside that range is loaded as
        /// is.
        /// </summary>
        private int printSpaceCount
        {
            get => _printSpaceCount;
            set
            {
                if (_printSpaceCount == value) return;
                _printSpaceCount = value;
                settings.SetSettingValue(TorsaRix.Enums.EnSettingName.PrintSpaceCount, value);
                CommonAppHelper.PrintSpaceCount = value;
            }
        }

        /// <summary>
        /// Decides whether the microphone button, its access checks and its labels in the width
        /// calculation are used at all.
        /// </summary>
        private bool showMicrophoneSettings => RecordingPermissionHelper.IsSupported;

        private string MicrophoneStatusText =>
            hasMicrophoneAccess ? L["Settings_MicrophoneGranted"] : L["Settings_MicrophoneDenied"];

        /// <summary>
        /// Ширина кнопок настроек — по самому длинному тексту кнопок.
        /// </summary>
        private string SettingsActionButtonsCssVars
        {
            // Example: labels of lengths 9, 14 and 11 give a maximum of 14 and
            // "--settings-btn-width:18ch", so 4 extra character widths are added. A null label
            // counts as length 0.
            get
            {
                var labels = new List<string?>
                {
                    L["Settings_Save"].Value,
                    L["Settings_ResetApp"].Value,
                    L["Settings_TestPrint"].Value,
                };
                if (showMicrophoneSettings)
                {
                    labels.Add(L["Settings_MicrophoneGranted"].Value);
                    labels.Add(L["Settings_MicrophoneDenied"].Value);
                }

                var maxLen = labels.Max(l => l?.Length ?? 0);
                return $"--settings-btn-width:{maxLen + 4}ch;--settings-btn-height:2.5rem;";
            }
        }
        #endregion

        /// <summary>
        /// Does nothing until a workplace is selected. It stores the workplace Oid in settings and
        /// in CommonAppHelper, then swaps the popup for the loading panel and imports all base
        /// tables.
        /// </summary>
        private async Task SaveDefaultBarName()
        {
            if (barName == null)
            {
                return;
            }

            settings.SetSettingValue(TorsaRix.Enums.EnSettingName.BarNameOid, barName.Oid);
            CommonAppHelper.BarNameOid = barName.Oid;
            isPopupVisible = false;
            isLoadingPanelVisible = true;
            // Renders first so the popup closes and the panel appears before the long import
            // starts.
            await InvokeAsync(StateHasChanged);
            // The short pause gives the loading panel time to show before the import takes over.
            await Task.Delay(100);
            var (error, messages) = await ImportHelper.GetAllBaseTableFromSQLServer();
            isLoadingPanelVisible = false;
            await InvokeAsync(StateHasChanged);

            // On error only the first message is shown.
            if (error) { await CommonAppHelper.MessageBoxInfo(dialogService, messages.FirstOrDefault()); }
        }

        #region Работа с BD
        /// <summary>
        /// Loaded from the page's unit of work on init, cleared by a reset, and bound to the popup
        /// combo box.
        /// </summary>
        private BarName barName;

        private bool isLoadingPanelVisible = false;
        /// <summary>
        /// Set true only by a reset that imported workplaces; SaveDefaultBarName hides it again.
        /// </summary>
        private bool isPopupVisible = false;

        /// <summary>
        /// Null until a reset assigns it; it is the data source of the popup combo box.
        /// </summary>
        private IOrderedQueryable<BarName> xpqBarName;
        #endregion
    }
}
