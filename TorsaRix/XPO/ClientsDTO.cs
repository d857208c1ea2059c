/*
 * Carries a flat client view. It holds the Clients fields plus Oid, IsActive, Name, DateUpdate and
 * a CashBack amount, none of which Clients declares itself.
 */
namespace TorsaRix.XPO
{
    public sealed class ClientsDTO
    {
        public int Oid { get; set; }
        public bool IsActive { get; set; }
        public string? Name { get; set; }
        public string? Phone { get; set; }
        public int Discount { get; set; }
        public string? DeviceID { get; set; }
        public DateTime DateCreate { get; set; }
        public DateTime DateUpdate { get; set; }
        public decimal CashBack { get; set; }
        public int PushCode { get; set; }
    }
}
