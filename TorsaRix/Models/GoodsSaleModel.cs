/*
 * Plain model for one sold goods line, holding price, sugar count, syrup name, and cash-back and
 * happy-hours flags.
 */
namespace TorsaRix.Models
{
    public sealed class GoodsSaleModel
    {
        /// <summary>
        /// Copies each argument into the property of the same name and does no checking, so null
        /// names and zero or negative prices are kept as given.
        /// </summary>
        public GoodsSaleModel(Guid guid, int oid, string? goodsName, decimal price, int sugar, string? syropName, bool isCashBack, bool isHappyHours)
        {
            Guid = guid;
            Oid = oid;
            GoodsName = goodsName;
            Price = price;
            Sugar = sugar;
            SyropName = syropName;
            IsCashBack = isCashBack;
            IsHappyHours = isHappyHours;
        }

        public Guid Guid { get; set; }
        public int Oid { get; set; }
        public string? GoodsName { get; set; }
        public decimal Price { get; set; }
        public int Sugar { get; set; }
        public string? SyropName { get; set; }
        public bool IsCashBack { get; set; }
        public bool IsHappyHours { get; set; }
    }
}
