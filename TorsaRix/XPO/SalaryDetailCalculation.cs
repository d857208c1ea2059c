/*
 * Persistent salary record for one staff member at one bar on a given date. It stores the daily
 * amount, the day rate and the percent bonus, and owns a set of bonus lines in
 * XPCSalaryBonusDetails. TotalAmount adds only the day rate and the percent bonus, and it is
 * worked out on each read, not stored.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class SalaryDetailCalculation : XPObject
    {
        public SalaryDetailCalculation(Session session) : base(session) { }

        public DateTime Date
        {
            get => _Date;
            set => SetPropertyValue(nameof(Date), ref _Date, value);
        }
        private DateTime _Date;

        /// <summary>
        /// A plain reference with no association back from Staff.
        /// </summary>
        public Staff? Staff
        {
            get => _Staff;
            set => SetPropertyValue(nameof(Staff), ref _Staff, value);
        }
        private Staff? _Staff;

        /// <summary>
        /// Named association that pairs with the matching collection on BarName.
        /// </summary>
        [Association("BarName-SalaryDetailCalculation")]
        public BarName? BarName
        {
            get => _BarName;
            set => SetPropertyValue(nameof(BarName), ref _BarName, value);
        }
        private BarName? _BarName;

        /// <summary>
        /// DailyAmount is stored but is not part of TotalAmount.
        /// </summary>
        [DbType("decimal(18, 2)")]
        public decimal DailyAmount
        {
            get => _DailyAmount;
            set => SetPropertyValue(nameof(DailyAmount), ref _DailyAmount, value);
        }
        private decimal _DailyAmount;

        [DbType("decimal(18, 2)")]
        public decimal DayRateAmount
        {
            get => _DayRateAmount;
            set => SetPropertyValue(nameof(DayRateAmount), ref _DayRateAmount, value);
        }
        private decimal _DayRateAmount;

        [DbType("decimal(18, 2)")]
        public decimal BonusPercentAmount
        {
            get => _BonusPercentAmount;
            set => SetPropertyValue(nameof(BonusPercentAmount), ref _BonusPercentAmount, value);
        }
        private decimal _BonusPercentAmount;

        /// <summary>
        /// For example, a day rate of 800 plus a percent bonus of 120 gives 920, whatever
        /// DailyAmount or the bonus lines hold.
        /// </summary>
        [NonPersistent]
        public decimal TotalAmount
        {
            get => DayRateAmount + BonusPercentAmount;
        }

        /// <summary>
        /// Aggregated, so the bonus lines are saved and deleted together with this record.
        /// </summary>
        [Association]
        [Aggregated]
        public XPCollection<SalaryDetailBonusCalculation> XPCSalaryBonusDetails => GetCollection<SalaryDetailBonusCalculation>(nameof(XPCSalaryBonusDetails));
    }
}
