/*
 * Carries one sale line as a goods id, a price and a happy-hours flag, without the in-memory
 * extras.
 */
namespace TorsaRix.XPO
{
    public sealed class GoodsSaleSpecificationDTO
    {
        public int GoodsOid { get; set; }
        public decimal Price { get; set; }
        public bool IsHappyHours { get; set; }
    }
}
