/*
 * Records one sold item of a BaseOperation: the goods, its price with two decimal places and a
 * happy-hours flag. Sugar and GoodsSyrop exist only on the object in memory and are not written to
 * the database.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class GoodsSaleSpecification : XPObject
{
    public GoodsSaleSpecification(Session session) : base(session)
    {
    }

    private BaseOperation? _BaseOperation;
    private Goods? _Goods;
    private decimal _Price;
    private bool _IsHappyHours;
    private int _Sugar;
    private GoodsSyrop? _GoodsSyrop;

    [Association]
    public BaseOperation? BaseOperation
    {
        get => _BaseOperation;
        set => SetPropertyValue(nameof(BaseOperation), ref _BaseOperation, value);
    }

    /// <summary>
    /// Pairs with the unnamed XPCGoodsSaleSppecification collection on Goods, matched by type.
    /// </summary>
    [Association]
    public Goods? Goods
    {
        get => _Goods;
        set => SetPropertyValue(nameof(Goods), ref _Goods, value);
    }

    [DbType("decimal(18, 2)")]
    public decimal Price
    {
        get => _Price;
        set => SetPropertyValue(nameof(Price), ref _Price, value);
    }

    [ColumnDefaultValue(false)]
    public bool IsHappyHours
    {
        get => _IsHappyHours;
        set => SetPropertyValue(nameof(IsHappyHours), ref _IsHappyHours, value);
    }

    /// <summary>
    /// This value is not persisted. A line reloaded from the database has Sugar 0 and GoodsSyrop
    /// null, whatever was chosen when it was created.
    /// </summary>
    [NonPersistent]
    public int Sugar
    {
        get => _Sugar;
        set => SetPropertyValue(nameof(Sugar), ref _Sugar, value);
    }

    [NonPersistent]
    public GoodsSyrop? GoodsSyrop
    {
        get => _GoodsSyrop;
        set => SetPropertyValue(nameof(GoodsSyrop), ref _GoodsSyrop, value);
    }
}
