/*
 * Request for sending a Telegram message, in which both the chat id and the text are required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace TorsaRix.Models
{
    public sealed class TelegramMessageRequest : BaseRequest
    {
        [Required]
        public string? ChatId { get; set; }

        [Required]
        public string? Text { get; set; }
    }
}
