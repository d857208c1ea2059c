using System.Net.Http.Json;
using TorsaRix.Models;

namespace TorsaRix.Helpers
{
    /// <summary>
    /// Asks the core service to send a Telegram message (the bot token stays on the server).
    /// </summary>
    public static class CoreServiceApiTelegram
    {
        /// <summary>
        /// Throws with the server's text when the message was not accepted.
        /// </summary>
        public static async Task SendTelegramMessageAsync(string chatId, string text, string userId)
        {
            using var request = CoreServiceApi.CreateRequest(HttpMethod.Post, "/api/telegram/send");
            request.Content = JsonContent.Create(new TelegramMessageRequest { UserId = userId, ChatId = chatId, Text = text });
            using var response = await CoreServiceApi.Http.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new InvalidOperationException(CoreServiceApi.ErrorText(response, body));
            }
        }
    }
}
