/*
 * Persistent daily pay rate for one staff position at one bar.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class SalaryRates : XPObject
    {
        public SalaryRates(Session session) : base(session) { }

        /// <summary>
        /// Named association on the bar side only; StaffPosition below is a plain reference, so
        /// positions hold no collection of rates.
        /// </summary>
        [Association("BarName-SalaryRates")]
        public BarName? BarName
        {
            get => _BarName;
            set => SetPropertyValue(nameof(BarName), ref _BarName, value);
        }
        private BarName? _BarName;

        public StaffPosition? StaffPosition
        {
            get => _StaffPosition;
            set => SetPropertyValue(nameof(StaffPosition), ref _StaffPosition, value);
        }
        private StaffPosition? _StaffPosition;

        public decimal RatePerDay
        {
            get => _RatePerDay;
            set => SetPropertyValue(nameof(RatePerDay), ref _RatePerDay, value);
        }
        private decimal _RatePerDay;
    }
}
