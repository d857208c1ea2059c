/*
 * Persistent lookup row that maps an integer Month count to an experience bonus Amount; it is not
 * tied to a bar.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class SalaryExperienceRates : XPObject
    {
        public SalaryExperienceRates(Session session) : base(session) { }

        public int Month
        {
            get => _Month;
            set => SetPropertyValue(nameof(Month), ref _Month, value);
        }
        private int _Month;

        public decimal Amount
        {
            get => _Amount;
            set => SetPropertyValue(nameof(Amount), ref _Amount, value);
        }
        private decimal _Amount;
    }
}
