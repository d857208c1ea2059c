/*
 * Defines a stock-ingredient catalog entry that belongs to a required ComponentGroup and carries a
 * unit, a counted flag and a minimal amount. It exposes the composition, outgoing, incoming and
 * inventory lines that reference it. IsCount and MinimalAmount keep each other consistent: a
 * nonzero minimal amount can exist only while the component is counted.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class Component : BaseCatalog
{
    public Component()
    {
    }

    public Component(Session session) : base(session)
    {
    }

    private ComponentGroup _ComponentGroup = null!;
    private EnUnit _Unit;
    private bool _IsCount;
    private int _MinimalAmount;

    [Required]
    [Association("ComponentGroup-Component")]
    public ComponentGroup ComponentGroup
    {
        get => _ComponentGroup;
        set => SetPropertyValue(nameof(ComponentGroup), ref _ComponentGroup, value);
    }

    [Required]
    public EnUnit Unit
    {
        get => _Unit;
        set => SetPropertyValue(nameof(Unit), ref _Unit, value);
    }

    public bool IsCount
    {
        get => _IsCount;
        set
        {
            // Turning counting off zeroes MinimalAmount first, while IsCount still holds its old
            // value. For example, with IsCount true and MinimalAmount 5, setting IsCount to false
            // makes MinimalAmount 0 and then stores IsCount false.
            if (!value)
                MinimalAmount = 0;
            SetPropertyValue(nameof(IsCount), ref _IsCount, value);
        }
    }

    public int MinimalAmount
    {
        get => _MinimalAmount;
        // Any value written while IsCount is false is stored as 0. When setting both properties,
        // assign IsCount first, or a minimal amount of 5 written beforehand becomes 0.
        set => SetPropertyValue(nameof(MinimalAmount), ref _MinimalAmount, IsCount ? value : 0);
    }

    [Association("Component-GoodsComposition")]
    public XPCollection<GoodsComposition> XPCGoodsComposition => GetCollection<GoodsComposition>();

    [Association("Component-ComponentSpecMinus")]
    public XPCollection<ComponentSpecMinus> XPCComponentSpecMinus => GetCollection<ComponentSpecMinus>();

    [Association("Component-ComponentSpecPlus")]
    public XPCollection<ComponentSpecPlus> XPCComponentSpecPlus => GetCollection<ComponentSpecPlus>();

    /// <summary>
    /// The property name differs from its element type. The collection holds the
    /// ComponentInventorySpec lines that point at this component.
    /// </summary>
    [Association("Component-ComponentInventorySpec")]
    public XPCollection<ComponentInventorySpec> XPCComponentCountSessionLine
        => GetCollection<ComponentInventorySpec>();
}
