/*
 * Persistent percent band for a bar, where FromAmount and ToAmount bound an amount range and
 * Percent is the rate for it. How the bounds are compared and whether bands may overlap is left to
 * the code that reads them.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class SalaryPercentRates : XPObject
    {
        public SalaryPercentRates(Session session) : base(session) { }

        /// <summary>
        /// Named association that pairs with the matching collection on BarName.
        /// </summary>
        [Association("BarName-SalaryPercentRates")]
        public BarName? BarName
        {
            get => _BarName;
            set => SetPropertyValue(nameof(BarName), ref _BarName, value);
        }
        private BarName? _BarName;

        public decimal FromAmount
        {
            get => _FromAmount;
            set => SetPropertyValue(nameof(FromAmount), ref _FromAmount, value);
        }
        private decimal _FromAmount;

        public decimal ToAmount
        {
            get => _ToAmount;
            set => SetPropertyValue(nameof(ToAmount), ref _ToAmount, value);
        }
        private decimal _ToAmount;

        public decimal Percent
        {
            get => _Percent;
            set => SetPropertyValue(nameof(Percent), ref _Percent, value);
        }
        private decimal _Percent;
    }
}
