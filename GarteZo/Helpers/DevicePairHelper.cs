using Microsoft.AspNetCore.WebUtilities;

namespace GarteZo.Helpers
{
    public static class DevicePairHelper
    {
        /// <summary>
        /// Turns a typed or scanned pair code into the form the server knows: a link from a QR code
        /// gives its "code" query value or its last path segment; spaces, dashes and other
        /// separators are dropped and letters upper-cased ("ab-12 3" gives "AB123"). Null when
        /// nothing usable is left.
        /// </summary>
        public static string? NormalizeDevicePairCode(string? input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return null;
            var text = input.Trim();
            if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && !uri.IsFile)
            {
                var query = QueryHelpers.ParseQuery(uri.Query);
                text = query.TryGetValue("code", out var code) ? code.ToString() : uri.Segments.LastOrDefault() ?? string.Empty;
            }
            var normalized = new string(text.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
            return normalized.Length == 0 ? null : normalized;
        }
    }
}
