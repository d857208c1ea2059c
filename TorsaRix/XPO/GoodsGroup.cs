/*
 * Persistent goods group catalog that stores a display color and icon, an alcohol flag and an
 * analytics flag, and owns its goods. Changing the group's IsActive is copied onto every goods
 * item in XPCGoods, so switching a group off also switches off its goods. ListIcon offers the
 * allowed icon class names, and GoodsGroupDTO is the flat transfer shape, with flags as ints and
 * the date as a string.
 */
using TorsaRix.Helpers;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO
{
    /// <summary>
    /// Deleting a group removes its row instead of marking it as deleted, which is the XPO deferred
    /// deletion turned off.
    /// </summary>
    [DeferredDeletion(false)]
    public sealed class GoodsGroup : BaseCatalog
    {
        public GoodsGroup(Session session) : base(session) { }

        /// <summary>
        /// The column default only applies to values the database fills in; a new object created in
        /// code still starts with false until it is set.
        /// </summary>
        [ColumnDefaultValue(0)]
        public bool IsAlcohol
        {
            get => _IsAlcohol;
            set => SetPropertyValue(nameof(IsAlcohol), ref _IsAlcohol, value);
        }
        private bool _IsAlcohol;

        /// <summary>
        /// Color is limited to 20 characters, which is enough for a hex color string such as the
        /// default.
        /// </summary>
        [Size(20)]
        [ColumnDefaultValue("#47A0FF")]
        public string Color
        {
            get => _Color;
            set => SetPropertyValue(nameof(Color), ref _Color, value);
        }
        private string? _Color;

        [Size(20)]
        [ColumnDefaultValue("ph-package")]
        public string Icon
        {
            get => _Icon;
            set => SetPropertyValue(nameof(Icon), ref _Icon, value);
        }
        private string? _Icon;

        /// <summary>
        /// The database default is 1, so rows that the database fills in are counted in analytics
        /// unless they are turned off.
        /// </summary>
        [ColumnDefaultValue(1)]
        public bool IsIncludedInAnalytics
        {
            get => _IsIncludedInAnalytics;
            set => SetPropertyValue(nameof(IsIncludedInAnalytics), ref _IsIncludedInAnalytics, value);
        }
        private bool _IsIncludedInAnalytics;

        /// <summary>
        /// Aggregated means the goods are saved and deleted together with their group.
        /// </summary>
        [Association, Aggregated]
        public XPCollection<Goods> XPCGoods => GetCollection<Goods>(nameof(XPCGoods));

        [NonPersistent]
        public string? ClearGroupName => CommonHelper.GetGroupName(Name);

        /// <summary>
        /// When IsActive changes, the new value is pushed into each goods item of the group before
        /// the base notification runs; the cast assumes the new value is a non-null bool.
        /// </summary>
        protected override void OnChanged(string propertyName, object? oldValue, object? newValue)
        {
            if (propertyName == "IsActive" && oldValue != newValue)
            {
                foreach (Goods goods in XPCGoods)
                {
                    goods.IsActive = (bool)newValue!;
                }
            }
            base.OnChanged(propertyName, oldValue, newValue);
        }

        // https://phosphoricons.com/
        public static IReadOnlyList<string> ListIcon { get; } =
        [
            "ph-package",
            "ph-coffee",
            "ph-bowl-steam",
            "ph-bowl-food",
            "ph-beer-stein",
            "ph-brandy",
            "ph-hamburger",
            "ph-pizza",
            "ph-acorn",
            "ph-avocado",
            "ph-carrot",
            "ph-cherries",
            "ph-coffee-bean",
            "ph-jar-label",
            "ph-orange",
            "ph-popcorn",
            "ph-popsicle",
            "ph-wine",
            "ph-tea-bag",
            "ph-cooking-pot",
            "ph-pint-glass",
            "ph-champagne",
            "ph-martini",
            "ph-cake",
            "ph-apple-logo",
            "ph-archive",
            "ph-atom",
            "ph-bag-simple",
        ];
    }

    /// <summary>
    /// Flags are carried as ints and DateUpdate as a string, so the receiving side has to convert
    /// them back.
    /// </summary>
    public sealed class GoodsGroupDTO
    {
        public int Oid { get; init; }
        public string? Name { get; init; }
        public int IsActive { get; init; }
        public string? Color { get; init; }
        public string? Icon { get; init; }
        public int IsAlcohol { get; init; }
        public string? DateUpdate { get; init; }
    }
}
