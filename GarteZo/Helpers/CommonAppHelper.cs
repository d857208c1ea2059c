using System.Globalization;
using System.Net.Http.Json;
using DevExpress.Blazor;
using DevExpress.Xpo;
using GarteZo.Services;
using Microsoft.AspNetCore.WebUtilities;
using PhoneNumbers;
using TorsaRix.Enums;
using TorsaRix.Models;
using TorsaRix.XPO;

namespace GarteZo.Helpers
{
    /// <summary>
    /// App-wide state: the paired tenant, the work point, the settings the pages read, and small
    /// helpers shared by the pages.
    /// </summary>
    public static class CommonAppHelper
    {
        /// <summary>
        /// Tenant id sent as userId on every core-service call; set from the device pairing.
        /// </summary>
        public static string UserId { get; set; } = string.Empty;

        /// <summary>
        /// Oid of this device's work point (local setting BarNameOid).
        /// </summary>
        public static int BarNameOid { get; set; }

        public static bool IsSugarRequired { get; set; }
        public static bool IsSyropRequired { get; set; }
        public static bool IsUSBPrinter { get; set; }
        public static string Printer { get; set; } = string.Empty;
        public static int PrintSpaceCount { get; set; }

        /// <summary>
        /// Global settings from the server: a whole percent, 0 turns the guest and cashback UI off.
        /// </summary>
        public static int CashbackPercent { get; private set; }
        public static bool IsHappyHoursEnabled { get; private set; }
        public static bool IsUseAudioAudit { get; private set; }

        /// <summary>
        /// Whether UCMoneyOperation builds a new operation or edits MoneyBaseOperation.
        /// </summary>
        public static EnOpenMode OpenMode { get; set; }
        public static BaseOperation? MoneyBaseOperation { get; set; }

        /// <summary>
        /// The work point named by BarNameOid, read in the given session; null when none is set.
        /// </summary>
        public static BarName? GetCurrentBarName(this UnitOfWork uow) => uow.GetObjectByKey<BarName>(BarNameOid);

        /// <summary>
        /// Fetches the tenant's global settings into the Settings table when the device is paired
        /// and the server answers, then loads local and global values into the statics. Without a
        /// pairing or a server the values stored earlier are used. Returns whether the server
        /// answered.
        /// </summary>
        public static async Task<bool> GetAllSettings()
        {
            var settings = new SettingsService();
            var fromServer = false;
            if (!string.IsNullOrEmpty(UserId) && CoreServiceApi.IsConfigured)
            {
                try
                {
                    var url = QueryHelpers.AddQueryString("/api/settings/list", "userId", UserId);
                    using var req = CoreServiceApi.CreateRequest(HttpMethod.Get, url);
                    using var resp = await CoreServiceApi.Http.SendAsync(req).ConfigureAwait(false);
                    resp.EnsureSuccessStatusCode();
                    var list = await resp.Content.ReadFromJsonAsync<List<SettingsDTO>>().ConfigureAwait(false) ?? [];
                    foreach (var item in list)
                        settings.SetSettingValue(item.SettingName, item.Value);
                    fromServer = true;
                }
                catch (Exception)
                {
                    // Offline or refused: the stored values below stay in force.
                }
            }

            BarNameOid = Read<int>(settings, EnSettingName.BarNameOid);
            IsSugarRequired = Read<bool>(settings, EnSettingName.IsSugarRequired);
            IsSyropRequired = Read<bool>(settings, EnSettingName.IsSyropRequired);
            IsUSBPrinter = Read<bool>(settings, EnSettingName.IsUSBPrinter);
            Printer = settings.GetSettingValue<string>(EnSettingName.Printer);
            PrintSpaceCount = Read<int>(settings, EnSettingName.PrintSpaceCount);
            CashbackPercent = Read<int>(settings, EnSettingName.CashBackPercent);
            IsHappyHoursEnabled = Read<bool>(settings, EnSettingName.IsHappyHoursEnabled);
            IsUseAudioAudit = Read<bool>(settings, EnSettingName.IsUseAudioAudit);
            return fromServer;
        }

        /// <summary>
        /// A stored value that does not convert (e.g. an empty text for a number) reads as 0 or false.
        /// </summary>
        private static T Read<T>(SettingsService settings, EnSettingName name) where T : struct
        {
            try { return settings.GetSettingValue<T>(name); }
            catch (FormatException) { return default; }
        }

        /// <summary>
        /// Shows an informational message box with one OK button and waits until it is closed.
        /// </summary>
        public static Task MessageBoxInfo(IDialogService dialogService, string? text)
        {
            return dialogService.AlertAsync(new MessageBoxOptions
            {
                Text = text ?? string.Empty,
                OkButtonText = "OK",
                ShowIcon = true,
                ShowCloseButton = false,
                ThemeMode = MessageBoxThemeMode.Light,
                RenderStyle = MessageBoxRenderStyle.Outline,
                CssClass = "my-messagebox"
            });
        }

        /// <summary>
        /// ISO code and Russian name of the European and CIS countries; the dial code comes from
        /// libphonenumber, the currency from RegionInfo.
        /// </summary>
        private static readonly (string Code, string Name)[] Countries =
        [
            ("RU", "Россия"), ("UA", "Украина"), ("BY", "Беларусь"), ("KZ", "Казахстан"),
            ("AM", "Армения"), ("AZ", "Азербайджан"), ("GE", "Грузия"), ("KG", "Киргизия"),
            ("MD", "Молдова"), ("TJ", "Таджикистан"), ("TM", "Туркмения"), ("UZ", "Узбекистан"),
            ("AL", "Албания"), ("AD", "Андорра"), ("AT", "Австрия"), ("BE", "Бельгия"),
            ("BA", "Босния и Герцеговина"), ("BG", "Болгария"), ("HR", "Хорватия"), ("CY", "Кипр"),
            ("CZ", "Чехия"), ("DK", "Дания"), ("EE", "Эстония"), ("FI", "Финляндия"),
            ("FR", "Франция"), ("DE", "Германия"), ("GR", "Греция"), ("HU", "Венгрия"),
            ("IS", "Исландия"), ("IE", "Ирландия"), ("IT", "Италия"), ("LV", "Латвия"),
            ("LI", "Лихтенштейн"), ("LT", "Литва"), ("LU", "Люксембург"), ("MT", "Мальта"),
            ("MC", "Монако"), ("ME", "Черногория"), ("NL", "Нидерланды"), ("MK", "Северная Македония"),
            ("NO", "Норвегия"), ("PL", "Польша"), ("PT", "Португалия"), ("RO", "Румыния"),
            ("SM", "Сан-Марино"), ("RS", "Сербия"), ("SK", "Словакия"), ("SI", "Словения"),
            ("ES", "Испания"), ("SE", "Швеция"), ("CH", "Швейцария"), ("GB", "Великобритания"),
            ("VA", "Ватикан"), ("TR", "Турция"),
        ];

        /// <summary>
        /// Europe and CIS countries for the new-guest combo, sorted by name. Phone is the dial code,
        /// e.g. "+7".
        /// </summary>
        public static List<EuropeCisCountryItem> GetCountryList()
        {
            var util = PhoneNumberUtil.GetInstance();
            return Countries
                .Select(c => new EuropeCisCountryItem { Code = c.Code, Name = c.Name, Currency = new RegionInfo(c.Code).ISOCurrencySymbol, Phone = "+" + util.GetCountryCodeForRegion(c.Code) })
                .OrderBy(c => c.Name, StringComparer.CurrentCulture)
                .ToList();
        }

        /// <summary>
        /// Parses a phone typed for the given country and gives it in E.164 as digits only, without
        /// the plus: RU "8 912 345-67-89" gives "79123456789". False when it is not a valid number.
        /// </summary>
        public static bool TryToE164Digits(string phone, string countryCode, out string e164Digits)
        {
            e164Digits = string.Empty;
            try
            {
                var util = PhoneNumberUtil.GetInstance();
                var number = util.Parse(phone, countryCode);
                if (!util.IsValidNumber(number))
                    return false;
                e164Digits = util.Format(number, PhoneNumberFormat.E164).TrimStart('+');
                return true;
            }
            catch (NumberParseException)
            {
                return false;
            }
        }
    }
}
