/*
 * The abstract base adds a required UserId to every request type here, and ClientsRequest adds
 * client lookup fields.
 */
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.Models
{
    public abstract class BaseRequest
    {
        [Required]
        public string? UserId { get; set; }
    }

    public sealed class ClientsRequest : BaseRequest
    {
        public int Oid { get; set; }
        public string? Phone { get; set; }
        public int PushCode { get; set; }
    }
}
