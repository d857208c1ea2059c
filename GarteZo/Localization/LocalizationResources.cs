using System.Globalization;
using System.Resources;

namespace GarteZo.Localization
{
    /// <summary>
    /// Reads the Strings resources outside Blazor's dependency injection, e.g. for the native
    /// close-confirm dialog built in MauiProgram.
    /// </summary>
    public static class LocalizationResources
    {
        private static readonly ResourceManager resourceManager =
            new("GarteZo.Localization.Strings", typeof(Strings).Assembly);

        /// <summary>
        /// The culture last applied by AppCulture.Apply. Until then the current UI culture is used.
        /// </summary>
        public static CultureInfo? Culture { get; set; }

        /// <summary>
        /// Returns the localized text for key, or the key itself when no resource holds it.
        /// </summary>
        public static string Get(string key)
        {
            return resourceManager.GetString(key, Culture ?? CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
