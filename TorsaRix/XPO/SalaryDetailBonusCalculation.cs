/*
 * Persistent bonus line that belongs to one salary detail calculation, recording a base amount, a
 * percent and the resulting bonus. BonusAmount is stored as given and is not worked out from
 * CurrentAmount and Percent in this class.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class SalaryDetailBonusCalculation : XPObject
    {
        public SalaryDetailBonusCalculation(Session session) : base(session) { }

        /// <summary>
        /// The unnamed association pairs with XPCSalaryBonusDetails, which is aggregated there, so
        /// these lines are deleted with their parent.
        /// </summary>
        [Association]
        public SalaryDetailCalculation? SalaryDetailCalculation
        {
            get => _SalaryDetailCalculation;
            set => SetPropertyValue(nameof(SalaryDetailCalculation), ref _SalaryDetailCalculation, value);
        }
        private SalaryDetailCalculation? _SalaryDetailCalculation;

        [DbType("decimal(18, 2)")]
        public decimal CurrentAmount
        {
            get => _CurrentAmount;
            set => SetPropertyValue(nameof(CurrentAmount), ref _CurrentAmount, value);
        }
        private decimal _CurrentAmount;

        /// <summary>
        /// Percent has no DbType, so it uses the provider's default decimal column, unlike the
        /// two-place amount columns.
        /// </summary>
        public decimal Percent
        {
            get => _Percent;
            set => SetPropertyValue(nameof(Percent), ref _Percent, value);
        }
        private decimal _Percent;

        [DbType("decimal(18, 2)")]
        public decimal BonusAmount
        {
            get => _BonusAmount;
            set => SetPropertyValue(nameof(BonusAmount), ref _BonusAmount, value);
        }
        private decimal _BonusAmount;
    }
}
