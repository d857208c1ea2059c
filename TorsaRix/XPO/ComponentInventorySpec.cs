/*
 * Holds one line of an inventory count: the component, its unit, and three nullable quantities.
 * The quantities are the counted amount, the amount the system holds and their difference. The
 * line references its ComponentInventory header and its Component through named associations, and
 * each quantity column keeps three fractional digits.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class ComponentInventorySpec(Session session) : XPObject(session)
{
    private ComponentInventory? _ComponentInventory;
    private Component? _Component;
    private EnUnit _Unit;
    private decimal? _FactQty;
    private decimal? _SystemQty;
    private decimal? _DeltaQty;

    [Association("ComponentInventory-Spec")]
    public ComponentInventory? ComponentInventory
    {
        get => _ComponentInventory;
        set => SetPropertyValue(nameof(ComponentInventory), ref _ComponentInventory, value);
    }

    [Association("Component-ComponentInventorySpec")]
    public Component? Component
    {
        get => _Component;
        set => SetPropertyValue(nameof(Component), ref _Component, value);
    }

    public EnUnit Unit
    {
        get => _Unit;
        set => SetPropertyValue(nameof(Unit), ref _Unit, value);
    }

    /// <summary>
    /// decimal(18, 3) allows at most three digits after the point, so a value such as 1.2345 cannot
    /// be stored exactly.
    /// </summary>
    [DbType("decimal(18, 3)")]
    public decimal? FactQty
    {
        get => _FactQty;
        set => SetPropertyValue(nameof(FactQty), ref _FactQty, value);
    }

    [DbType("decimal(18, 3)")]
    public decimal? SystemQty
    {
        get => _SystemQty;
        set => SetPropertyValue(nameof(SystemQty), ref _SystemQty, value);
    }

    /// <summary>
    /// DeltaQty is stored as given. This class never derives it from FactQty and SystemQty, so
    /// whoever writes the line must keep the three values consistent.
    /// </summary>
    [DbType("decimal(18, 3)")]
    public decimal? DeltaQty
    {
        get => _DeltaQty;
        set => SetPropertyValue(nameof(DeltaQty), ref _DeltaQty, value);
    }
}
