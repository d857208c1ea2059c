/*
 * Links one Goods to one Component it is made from, with the amount and unit used. Each new line
 * gets an in-memory LocalGuid that is never persisted.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class GoodsComposition(Session session) : XPObject(session)
{
    private Guid _LocalGuid;
    private Goods _Goods = null!;
    private Component _Component = null!;
    private decimal _Amount;
    private EnUnit _Unit;

    [NonPersistent]
    public Guid LocalGuid
    {
        get => _LocalGuid;
        set => SetPropertyValue(nameof(LocalGuid), ref _LocalGuid, value);
    }

    [Required]
    [Association]
    public Goods Goods
    {
        get => _Goods;
        set => SetPropertyValue(nameof(Goods), ref _Goods, value);
    }

    [Required]
    [Association("Component-GoodsComposition")]
    public Component Component
    {
        get => _Component;
        set => SetPropertyValue(nameof(Component), ref _Component, value);
    }

    /// <summary>
    /// Amount has no DbType, so unlike the component spec lines its column uses XPO's default
    /// decimal mapping.
    /// </summary>
    [Required]
    public decimal Amount
    {
        get => _Amount;
        set => SetPropertyValue(nameof(Amount), ref _Amount, value);
    }

    [Required]
    public EnUnit Unit
    {
        get => _Unit;
        set => SetPropertyValue(nameof(Unit), ref _Unit, value);
    }

    public override void AfterConstruction()
    {
        // Sets the field directly, before the base call, so no change notification is raised. Only
        // lines created in code get a Guid, and loaded lines have none generated.
        _LocalGuid = Guid.NewGuid();
        base.AfterConstruction();
    }
}
