/*
 * Carries one row of a client's activity: a date, a bar name, goods text, and amounts added and
 * deducted.
 */
namespace TorsaRix.XPO
{
    public sealed class ClientsActivityDTO
    {
        public DateTime Date { get; set; }
        public string? BarName { get; set; }
        public string? Goods { get; set; }
        public decimal Plus { get; set; }
        public decimal Minus { get; set; }
    }
}
