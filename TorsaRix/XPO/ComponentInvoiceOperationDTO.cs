/*
 * Bundles a date, a bar id, a user id and a list of component lines for one component operation.
 */
namespace TorsaRix.XPO
{
    public sealed class ComponentInvoiceOperationDTO
    {
        public DateTime Date { get; set; }
        public int BarNameOid { get; set; }
        public string? UserId { get; set; }
        public List<ComponentDTO>? ListComponentDTO { get; set; }
    }
}
