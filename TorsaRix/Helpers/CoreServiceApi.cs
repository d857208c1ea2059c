using System.Net.Http.Json;
using System.Text.Json;
using TorsaRix.Models;

namespace TorsaRix.Helpers
{
    /// <summary>
    /// Transport to the core service: shared clients and requests aimed at
    /// CommonHelper.CoreServiceBaseUrl with the API key in the X-Api-Key header.
    /// </summary>
    public static class CoreServiceApi
    {
        /// <summary>
        /// Client for short calls: exports, lists, deletes, components, guests.
        /// </summary>
        public static HttpClient Http { get; } = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Client with a long timeout for catalogue imports and the AI recommendation.
        /// </summary>
        public static HttpClient HttpLongTime { get; } = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        /// <summary>
        /// True when both the base URL and the API key are set.
        /// </summary>
        public static bool IsConfigured =>
            !string.IsNullOrWhiteSpace(CommonHelper.CoreServiceBaseUrl) && !string.IsNullOrWhiteSpace(CommonHelper.CoreServiceApiKey);

        /// <summary>
        /// Builds a request for base URL + relativeUrl (which starts with "/" and may carry a
        /// query string). The strings are joined, so a path in the base URL is kept.
        /// </summary>
        public static HttpRequestMessage CreateRequest(HttpMethod method, string relativeUrl)
        {
            var baseUrl = CommonHelper.CoreServiceBaseUrl;
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new InvalidOperationException("Core service base URL is not configured.");

            var request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + relativeUrl);
            if (!string.IsNullOrEmpty(CommonHelper.CoreServiceApiKey))
                request.Headers.Add("X-Api-Key", CommonHelper.CoreServiceApiKey);
            return request;
        }

        /// <summary>
        /// Claims a pairing code. A refusal comes back as Success false with the server's text;
        /// network failures throw.
        /// </summary>
        public static async Task<DevicePairClaimResult> ClaimDevicePairAsync(string code, string deviceName)
        {
            using var request = CreateRequest(HttpMethod.Post, "/api/device/pair/claim");
            request.Content = JsonContent.Create(new { code, deviceName });
            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            var result = TryParse<DevicePairClaimResult>(text);
            if (result is not null && response.IsSuccessStatusCode && result.Success)
                return result;
            return new DevicePairClaimResult { Success = false, Error = result?.Error ?? ErrorText(response, text) };
        }

        /// <summary>
        /// Reads a JSON body with the web defaults; null when the body is not that JSON.
        /// </summary>
        internal static T? TryParse<T>(string text) where T : class
        {
            try
            {
                return JsonSerializer.Deserialize<T>(text, JsonSerializerOptions.Web);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The server's text, or the status when the body is empty.
        /// </summary>
        internal static string ErrorText(HttpResponseMessage response, string text)
        {
            return string.IsNullOrWhiteSpace(text) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : text.Trim();
        }
    }
}
