/*
 * Request that pairs the required user id with one required work time payload.
 */
using TorsaRix.XPO;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Models
{
    public sealed class WorkTimeRequest : BaseRequest
    {
        [Required]
        public WorkTimeDTO? WorkTimeDTO { get; set; }
    }
}
