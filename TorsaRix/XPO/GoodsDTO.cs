/*
 * Carries a flat product view: ids, names, the group, the active and cashback flags, the update
 * date as text, and a bar and price. Most members are init-only, while BarName and Price can still
 * be set after creation.
 */
namespace TorsaRix.XPO
{
    public sealed class GoodsDTO
    {
        public int Oid { get; init; }

        public string? Name { get; init; }

        public int GoodsGroupOid { get; init; }

        public string? GoodsGroupName { get; init; }

        public bool IsActive { get; init; }

        public string? NameRu { get; init; }

        /// <summary>
        /// IsCashback is an int here, whereas Goods stores IsCashBack as a bool, so whoever fills
        /// this property chooses the numbers.
        /// </summary>
        public int IsCashback { get; init; }

        public string? DateUpdate { get; init; }

        public string? BarName { get; set; }

        public decimal Price { get; set; }
    }
}
