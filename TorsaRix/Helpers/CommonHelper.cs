using System.Text.RegularExpressions;

namespace TorsaRix.Helpers
{
    /// <summary>
    /// Core service address and key, and small text helpers shared by the model.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// Base URL of the core service, set from the app settings at start-up.
        /// </summary>
        public static string? CoreServiceBaseUrl { get; set; }

        /// <summary>
        /// API key sent to the core service, set from the app settings at start-up.
        /// </summary>
        public static string? CoreServiceApiKey { get; set; }

        /// <summary>
        /// Group names may start with an ordering number ("01. Coffee", "2 - Tea") so that sorting by Name
        /// gives the menu order; the clean name drops it. A name without such a prefix comes back trimmed.
        /// </summary>
        public static string? GetGroupName(string? name)
        {
            return name == null ? null : Regex.Replace(name, @"^\s*\d+\s*[.)\-_:]?\s+|^\s*\d+\s*[.)\-_:]\s*", "").Trim();
        }
    }
}
