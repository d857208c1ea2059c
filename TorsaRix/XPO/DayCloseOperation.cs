/*
 * Stores one day close for a bar: cash and card takings with two decimal places, two coffee
 * counts, a closed flag and a LocalGuid. Unlike the component lines, LocalGuid here is a stored
 * column. The class never generates it, so it keeps whatever value the creator assigns.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class DayCloseOperation(Session session) : XPObject(session)
{
    private DateTime _Date;
    private BarName? _BarName;
    private decimal _SumCash;
    private decimal _SumCard;
    private int _CoffeCountA;
    private bool _IsClosed;
    private int _CoffeCountADispose;
    private Guid _LocalGuid;

    public DateTime Date
    {
        get => _Date;
        set => SetPropertyValue(nameof(Date), ref _Date, value);
    }

    [Association("BarName-DayCloseOperation")]
    public BarName? BarName
    {
        get => _BarName;
        set => SetPropertyValue(nameof(BarName), ref _BarName, value);
    }

    /// <summary>
    /// decimal(18, 2) keeps two fractional digits, so sums with more digits do not survive the save
    /// unchanged.
    /// </summary>
    [DbType("decimal(18, 2)")]
    public decimal SumCash
    {
        get => _SumCash;
        set => SetPropertyValue(nameof(SumCash), ref _SumCash, value);
    }

    [DbType("decimal(18, 2)")]
    public decimal SumCard
    {
        get => _SumCard;
        set => SetPropertyValue(nameof(SumCard), ref _SumCard, value);
    }

    public int CoffeCountA
    {
        get => _CoffeCountA;
        set => SetPropertyValue(nameof(CoffeCountA), ref _CoffeCountA, value);
    }

    /// <summary>
    /// The database default applies to rows inserted without this column. An object created in code
    /// already starts as false, the default for bool.
    /// </summary>
    [ColumnDefaultValue(false)]
    public bool IsClosed
    {
        get => _IsClosed;
        set => SetPropertyValue(nameof(IsClosed), ref _IsClosed, value);
    }

    public int CoffeCountADispose
    {
        get => _CoffeCountADispose;
        set => SetPropertyValue(nameof(CoffeCountADispose), ref _CoffeCountADispose, value);
    }

    /// <summary>
    /// This value is persisted, and nothing in this class assigns it, so any value comes from the
    /// code that creates or copies the object.
    /// </summary>
    public Guid LocalGuid
    {
        get => _LocalGuid;
        set => SetPropertyValue(nameof(LocalGuid), ref _LocalGuid, value);
    }
}
