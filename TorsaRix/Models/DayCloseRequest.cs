/*
 * Request that pairs the required user id with one required day-close payload.
 */
using TorsaRix.XPO;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Models
{
    public sealed class DayCloseRequest : BaseRequest
    {
        [Required]
        public DayCloseDTO? DayCloseDTO { get; set; }
    }
}
