/*
 * Records one coffee-count correction for a bar on a date. It holds an amount, a money sum and a
 * correction type, stored as a separate XPO object that references BarName.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class CoffeeCorrections(Session session) : XPObject(session)
{
    private DateTime _Date;
    private BarName? _BarName;
    private int _Amount;
    private decimal _Sum;
    private EnCoffeeCorrectionType _CoffeeCorrectionType;

    public DateTime Date
    {
        get => _Date;
        set => SetPropertyValue(nameof(Date), ref _Date, value);
    }

    /// <summary>
    /// The association name must be the same string used on the other end of this relationship, or
    /// XPO cannot pair the two ends.
    /// </summary>
    [Association("BarName-CoffeeCorrections")]
    public BarName? BarName
    {
        get => _BarName;
        set => SetPropertyValue(nameof(BarName), ref _BarName, value);
    }

    public int Amount
    {
        get => _Amount;
        set => SetPropertyValue(nameof(Amount), ref _Amount, value);
    }

    public decimal Sum
    {
        get => _Sum;
        set => SetPropertyValue(nameof(Sum), ref _Sum, value);
    }

    /// <summary>
    /// Rows without an explicit value get the database default "0", which is the enum member whose
    /// underlying value is zero.
    /// </summary>
    [ColumnDefaultValue("0")]
    public EnCoffeeCorrectionType CoffeeCorrectionType
    {
        get => _CoffeeCorrectionType;
        set
            => SetPropertyValue(nameof(CoffeeCorrectionType), ref _CoffeeCorrectionType, value);
    }
}
