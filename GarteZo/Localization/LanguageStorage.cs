using Microsoft.Maui.Storage;

namespace GarteZo.Localization
{
    /// <summary>
    /// Keeps the chosen UI language code in MAUI Preferences, the same store
    /// AppCulture.ApplyFromStorageEarly reads synchronously at start.
    /// </summary>
    public static class LanguageStorage
    {
        public const string PreferencesKey = "galsaren_ui_language";

        /// <summary>
        /// Returns the stored language code, or null when none was saved.
        /// </summary>
        public static Task<string?> GetLanguageAsync()
        {
            return Task.FromResult(Preferences.Default.Get<string?>(PreferencesKey, null));
        }

        public static Task SaveLanguageAsync(string code)
        {
            Preferences.Default.Set(PreferencesKey, code);
            return Task.CompletedTask;
        }
    }
}
