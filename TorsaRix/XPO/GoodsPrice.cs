/*
 * Persistent price of one goods item at one bar, tied to both through associations. Price is
 * stored with two decimal places, and DateUpdate is stamped on save only when the session uses the
 * global connection. GoodsPriceDTO flattens both references into int oids and adds the goods name
 * for display.
 */
using TorsaRix.Helpers;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class GoodsPrice : XPObject
    {
        public GoodsPrice(Session session) : base(session) { }

        /// <summary>
        /// The Required attributes are checked by validation, not by this class; an unnamed
        /// association pairs with the matching collection on Goods.
        /// </summary>
        [Required]
        [Association]
        public Goods? Goods
        {
            get => _Goods;
            set => SetPropertyValue(nameof(Goods), ref _Goods, value);
        }
        private Goods? _Goods;

        /// <summary>
        /// The association name has to match the name used on the BarName side, or XPO cannot pair
        /// the two ends.
        /// </summary>
        [Required]
        [Association("BarName-GoodsPrice")]
        public BarName? BarName
        {
            get => _BarName;
            set => SetPropertyValue(nameof(BarName), ref _BarName, value);
        }
        private BarName? _BarName;

        /// <summary>
        /// decimal(18, 2) keeps two fractional digits in the column, so a price of 1.255 does not
        /// keep its third digit.
        /// </summary>
        [DbType("decimal(18, 2)")]
        public decimal Price
        {
            get => _Price;
            set => SetPropertyValue(nameof(Price), ref _Price, value);
        }
        private decimal _Price;

        public DateTime DateUpdate
        {
            get => _DateUpdate;
            set => SetPropertyValue(nameof(DateUpdate), ref _DateUpdate, value);
        }
        private DateTime _DateUpdate;

        /// <summary>
        /// Cuts the time to whole seconds and sets the field without notification, as GoodsImage
        /// does; saves on other connections leave DateUpdate unchanged.
        /// </summary>
        protected override void OnSaving()
        {
            if (ConnectionHelper.IsGlobalConnection(Session))
            {
                DateTime now = DateTime.Now;
                _DateUpdate = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            }
            base.OnSaving();
        }
    }

    public sealed class GoodsPriceDTO
    {
        public int Oid { get; init; }
        public int BarName { get; init; }
        public int Goods { get; init; }
        public string? GoodsName { get; init; }
        public decimal Price { get; init; }
        public string? DateUpdate { get; init; }
    }
}
