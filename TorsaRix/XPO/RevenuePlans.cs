/*
 * Persistent monthly revenue target for a bar, keyed by Year and the EnMonth value, with the
 * amount kept to two decimal places. Nothing in this class stops two rows having the same bar,
 * year and month.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class RevenuePlans : XPObject
    {
        public RevenuePlans(Session session) : base(session) { }

        /// <summary>
        /// Named association that pairs with a collection of the same name on BarName.
        /// </summary>
        [Association("BarName-RevenuePlans")]
        public BarName? BarName
        {
            get => _BarName;
            set => SetPropertyValue(nameof(BarName), ref _BarName, value);
        }
        private BarName? _BarName;

        public int Year
        {
            get => _Year;
            set => SetPropertyValue(nameof(Year), ref _Year, value);
        }
        private int _Year;

        /// <summary>
        /// Stored as the enum, so the column holds the member's underlying integer.
        /// </summary>
        public EnMonth Month
        {
            get => _Month;
            set => SetPropertyValue(nameof(Month), ref _Month, value);
        }
        private EnMonth _Month;

        [DbType("decimal(18, 2)")]
        public decimal TargetAmount
        {
            get => _TargetAmount;
            set => SetPropertyValue(nameof(TargetAmount), ref _TargetAmount, value);
        }
        private decimal _TargetAmount;
    }
}
