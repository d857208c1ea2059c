/*
 * Records one incoming component line of a BaseOperation. It holds the component, the unit and the
 * count of units it arrived in, and the amount and cost with four decimal places. Sum is computed
 * as cost times amount rather than stored. As with the outgoing line, each new object gets an
 * in-memory LocalGuid that is not persisted.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class ComponentSpecPlus(Session session) : XPObject(session)
{
    private Guid _LocalGuid;
    private BaseOperation? _BaseOperation;
    private Component _Component = null!;
    private EnUnit _Unit;
    private int _UnitAmount;
    private decimal _Amount;
    private decimal _Cost;

    [NonPersistent]
    public Guid LocalGuid
    {
        get => _LocalGuid;
        set => SetPropertyValue(nameof(LocalGuid), ref _LocalGuid, value);
    }

    [Association]
    public BaseOperation? BaseOperation
    {
        get => _BaseOperation;
        set => SetPropertyValue(nameof(BaseOperation), ref _BaseOperation, value);
    }

    [Required]
    [Association("Component-ComponentSpecPlus")]
    public Component Component
    {
        get => _Component;
        set => SetPropertyValue(nameof(Component), ref _Component, value);
    }

    [Required]
    public EnUnit Unit
    {
        get => _Unit;
        set => SetPropertyValue(nameof(Unit), ref _Unit, value);
    }

    [Required]
    public int UnitAmount
    {
        get => _UnitAmount;
        set => SetPropertyValue(nameof(UnitAmount), ref _UnitAmount, value);
    }

    [DbType("decimal(18, 4)")]
    [Required]
    public decimal Amount
    {
        get => _Amount;
        set => SetPropertyValue(nameof(Amount), ref _Amount, value);
    }

    [DbType("decimal(18, 4)")]
    [Required]
    public decimal Cost
    {
        get => _Cost;
        set => SetPropertyValue(nameof(Cost), ref _Cost, value);
    }

    /// <summary>
    /// Sum is evaluated from the Cost*Amount alias, which also lets criteria refer to it, and is
    /// rounded to four places. For example, Cost 12.3456 and Amount 2.5 give 30.864. Cost 1.2345
    /// and Amount 0.3333 give 0.41145885, which rounds to 0.4115.
    /// </summary>
    [PersistentAlias("Cost*Amount")]
    public decimal Sum => Math.Round(Convert.ToDecimal(EvaluateAlias(nameof(Sum))), 4);

    public override void AfterConstruction()
    {
        base.AfterConstruction();
        // The field is set directly after the base call, so only newly created lines get a
        // generated Guid, and no change notification is raised.
        _LocalGuid = Guid.NewGuid();
    }
}
