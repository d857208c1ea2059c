using System.Globalization;
using Microsoft.Maui.Storage;

namespace GarteZo.Localization
{
    /// <summary>
    /// The UI languages the app supports and how the chosen one is applied. Russian is the default
    /// language; Ukrainian is the only other one.
    /// </summary>
    public static class AppCulture
    {
        public const string Russian = "ru";
        public const string Ukrainian = "uk";

        /// <summary>
        /// Reads the stored language synchronously and applies it before the UI is built. With
        /// nothing stored the default language is applied.
        /// </summary>
        public static void ApplyFromStorageEarly()
        {
            var stored = Preferences.Default.Get<string?>(LanguageStorage.PreferencesKey, null);
            Apply(NormalizeLanguage(stored));
        }

        /// <summary>
        /// Maps any code to a supported one: "uk", "uk-UA" and the like give "uk"; null, empty and
        /// every other code give "ru".
        /// </summary>
        public static string NormalizeLanguage(string? code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return Russian;

            var lang = code.Trim().Split('-', '_')[0].ToLowerInvariant();
            return lang == Ukrainian ? Ukrainian : Russian;
        }

        /// <summary>
        /// Sets the current and default culture and UI culture, so Blazor components, new threads
        /// and LocalizationResources all read the same language.
        /// </summary>
        public static void Apply(string code)
        {
            var culture = new CultureInfo(NormalizeLanguage(code) == Ukrainian ? "uk-UA" : "ru-RU");

            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            LocalizationResources.Culture = culture;
        }
    }
}
