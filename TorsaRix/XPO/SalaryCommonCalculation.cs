/*
 * Persistent salary summary for one staff member over a Period. It stores the accruals (day rate,
 * fixed bonus, percent bonus, experience bonus) and the deductions (loss, penalty, cash and
 * non-cash advances), all as decimal(18, 2). Two non-persistent properties sum them on every read,
 * so they always match the stored parts and are never saved. IsChecked is a stored flag whose
 * database default is 0.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class SalaryCommonCalculation : XPObject
    {
        public SalaryCommonCalculation(Session session) : base(session) { }

        /// <summary>
        /// Period is free text of up to 10 characters; its format is set by the code that writes
        /// it.
        /// </summary>
        [Size(10)]
        public string? Period
        {
            get => _Period;
            set => SetPropertyValue(nameof(Period), ref _Period, value);
        }
        private string? _Period;

        /// <summary>
        /// A plain reference with no association, so Staff has no collection back to these rows.
        /// </summary>
        public Staff? Staff
        {
            get => _Staff;
            set => SetPropertyValue(nameof(Staff), ref _Staff, value);
        }
        private Staff? _Staff;

        [DbType("decimal(18, 2)")]
        public decimal DayRateAmount
        {
            get => _DayRateAmount;
            set => SetPropertyValue(nameof(DayRateAmount), ref _DayRateAmount, value);
        }
        private decimal _DayRateAmount;

        [DbType("decimal(18, 2)")]
        public decimal BonusAmount
        {
            get => _BonusAmount;
            set => SetPropertyValue(nameof(BonusAmount), ref _BonusAmount, value);
        }
        private decimal _BonusAmount;

        [DbType("decimal(18, 2)")]
        public decimal BonusPercentAmount
        {
            get => _BonusPercentAmount;
            set => SetPropertyValue(nameof(BonusPercentAmount), ref _BonusPercentAmount, value);
        }
        private decimal _BonusPercentAmount;

        [DbType("decimal(18, 2)")]
        public decimal BonusExperienceAmount
        {
            get => _BonusExperienceAmount;
            set => SetPropertyValue(nameof(BonusExperienceAmount), ref _BonusExperienceAmount, value);
        }
        private decimal _BonusExperienceAmount;

        [DbType("decimal(18, 2)")]
        public decimal LossAmount
        {
            get => _LossAmount;
            set => SetPropertyValue(nameof(LossAmount), ref _LossAmount, value);
        }
        private decimal _LossAmount;

        [DbType("decimal(18, 2)")]
        public decimal PenaltyAmount
        {
            get => _PenaltyAmount;
            set => SetPropertyValue(nameof(PenaltyAmount), ref _PenaltyAmount, value);
        }
        private decimal _PenaltyAmount;

        [DbType("decimal(18, 2)")]
        public decimal AdvanceAmount
        {
            get => _AdvanceAmount;
            set => SetPropertyValue(nameof(AdvanceAmount), ref _AdvanceAmount, value);
        }
        private decimal _AdvanceAmount;

        [DbType("decimal(18, 2)")]
        public decimal AdvanceAmountNonCash
        {
            get => _AdvanceAmountNonCash;
            set => SetPropertyValue(nameof(AdvanceAmountNonCash), ref _AdvanceAmountNonCash, value);
        }
        private decimal _AdvanceAmountNonCash;

        /// <summary>
        /// The default here is a raw database literal, used when the database itself fills the
        /// column.
        /// </summary>
        [ColumnDbDefaultValue("0")]
        public bool IsChecked
        {
            get => _IsChecked;
            set => SetPropertyValue(nameof(IsChecked), ref _IsChecked, value);
        }
        private bool _IsChecked;

        /// <summary>
        /// Gross accrual, which is the four bonus and rate parts only; for example 1000 + 200 + 100
        /// + 50 = 1350.
        /// </summary>
        [NonPersistent]
        public decimal TotalPlusAmount
        {
            get => DayRateAmount + BonusPercentAmount + BonusExperienceAmount + BonusAmount;
        }

        /// <summary>
        /// Net amount, which is the accruals minus the deductions; with the accruals above and loss
        /// 30, penalty 20, cash advance 100 and non-cash advance 0, it is 1350 - 150 = 1200, and it
        /// goes negative when the deductions are larger.
        /// </summary>
        [NonPersistent]
        public decimal TotalAmount
        {
            get => DayRateAmount + BonusPercentAmount + BonusExperienceAmount + BonusAmount
                                - LossAmount - PenaltyAmount - AdvanceAmount - AdvanceAmountNonCash;
        }
    }
}
