/*
 * Feedback request in which phone and text are required, while the bar is given as an integer.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Models
{
    public sealed class FeedbackRequest : BaseRequest
    {
        public int BarName { get; set; }
        [Required]
        public string? Phone { get; set; }
        [Required]
        public string? Text { get; set; }
    }
}
