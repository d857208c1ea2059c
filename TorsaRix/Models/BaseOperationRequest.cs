/*
 * Request that pairs the required user id with one required base operation payload.
 */
using TorsaRix.XPO;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Models
{
    public sealed class BaseOperationRequest : BaseRequest
    {
        [Required]
        public BaseOperationDTO? BaseOperationDTO { get; set; }
    }
}
