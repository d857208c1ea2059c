/*
 * Carries one day-close report: the DayCloseOperation fields, with the bar given as an id and
 * without IsClosed.
 */
namespace TorsaRix.XPO
{
    public sealed class DayCloseDTO
    {
        public DateTime Date { get; set; }
        public int BarNameOid { get; set; }
        public decimal SumCash { get; set; }
        public decimal SumCard { get; set; }
        public int CoffeCountA { get; set; }
        public int CoffeCountADispose { get; set; }
        public Guid LocalGuid { get; set; }
    }
}
