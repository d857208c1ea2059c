using System.Net.Http.Json;
using TorsaRix.Models;

namespace TorsaRix.Helpers
{
    /// <summary>
    /// Guest calls to the core service: add by phone, cashback balance, push code.
    /// </summary>
    public static class CoreServiceApiClients
    {
        private sealed class AddClientResponse
        {
            public int ClientOid { get; set; }
            public string? ErrorMessage { get; set; }
        }

        /// <summary>
        /// Oid ≠ 0 with no error: created. Oid 0 with no error: the phone already exists.
        /// Otherwise the error text to show (also for network failures).
        /// </summary>
        public static async Task<(int ClientOid, string? ErrorMessage)> AddClient(string phoneE164Digits, string userId)
        {
            try
            {
                using var request = CoreServiceApi.CreateRequest(HttpMethod.Post, "/api/clients/add");
                request.Content = JsonContent.Create(new ClientsRequest { UserId = userId, Phone = phoneE164Digits });
                using var response = await CoreServiceApi.Http.SendAsync(request).ConfigureAwait(false);
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var result = CoreServiceApi.TryParse<AddClientResponse>(text);
                if (result is not null && (response.IsSuccessStatusCode || result.ErrorMessage is not null))
                    return (result.ClientOid, result.ErrorMessage);
                return (0, CoreServiceApi.ErrorText(response, text));
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                return (0, ex.Message);
            }
        }

        /// <summary>
        /// The guest's cashback balance; throws when the server does not answer with one.
        /// </summary>
        public static async Task<decimal?> GetCashbackByPhone(string? phone, string userId)
        {
            var url = $"/api/clients/cashback?phone={Uri.EscapeDataString(phone ?? "")}&userId={Uri.EscapeDataString(userId ?? "")}";
            using var request = CoreServiceApi.CreateRequest(HttpMethod.Get, url);
            using var response = await CoreServiceApi.Http.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<decimal>().ConfigureAwait(false);
        }

        /// <summary>
        /// Stores the push code on the guest. Null on success, else the text to show.
        /// </summary>
        public static async Task<string?> SetPushCode(int clientOid, int pushCode, string userId)
        {
            using var request = CoreServiceApi.CreateRequest(HttpMethod.Post, "/api/clients/pushcode");
            request.Content = JsonContent.Create(new ClientsRequest { UserId = userId, Oid = clientOid, PushCode = pushCode });
            using var response = await CoreServiceApi.Http.SendAsync(request).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
                return null;
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return CoreServiceApi.ErrorText(response, text);
        }
    }
}
