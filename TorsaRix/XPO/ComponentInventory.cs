/*
 * Stores the header of one inventory count for a bar on a date. Its ComponentInventorySpec lines
 * are aggregated under it, so the header owns them.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class ComponentInventory(Session session) : XPObject(session)
{
    private BarName? _BarName;
    private DateTime _Date;

    [Association("BarName-ComponentInventory")]
    public BarName? BarName
    {
        get => _BarName;
        set => SetPropertyValue(nameof(BarName), ref _BarName, value);
    }

    public DateTime Date
    {
        get => _Date;
        set => SetPropertyValue(nameof(Date), ref _Date, value);
    }

    /// <summary>
    /// Aggregated makes the lines part of this header, so XPO deletes them together with it.
    /// </summary>
    [Association("ComponentInventory-Spec")]
    [Aggregated]
    public XPCollection<ComponentInventorySpec> XPCComponentCountSpecification =>
        GetCollection<ComponentInventorySpec>();
}
