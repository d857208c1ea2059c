using TorsaRix.XPO;

namespace GarteZo.Models
{
    /// <summary>
    /// A receipt to print. Total 0 means the sale was paid with cashback.
    /// </summary>
    public class RecieptModel
    {
        public int Oid { get; set; }
        public Clients? Clients { get; set; }
        public decimal Total { get; set; }
        public bool IsCard { get; set; }
        public List<RecieptModelGoods> ListGoods { get; set; } = [];
    }

    /// <summary>
    /// One receipt line: the goods name, its price, the sugar level and the syrup.
    /// </summary>
    public class RecieptModelGoods
    {
        public string? Name { get; set; }
        public decimal Price { get; set; }
        public int Sugar { get; set; }
        public string? Syrop { get; set; }
    }
}
