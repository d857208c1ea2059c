/*
 * Records one outgoing component line of a BaseOperation: which component, how much and at what
 * cost, each stored with four decimal places. A LocalGuid generated at construction tags the line
 * in memory and is not written to the database.
 */
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public class ComponentSpecMinus(Session session) : XPObject(session)
{
    private Guid _LocalGuid;
    private BaseOperation? _BaseOperation;
    private Component _Component = null!;
    private decimal _Amount;
    private decimal _Cost;

    /// <summary>
    /// The value is not stored. AfterConstruction runs only for objects newly created in code, so
    /// lines loaded from the database get no generated value.
    /// </summary>
    [NonPersistent]
    public Guid LocalGuid
    {
        get => _LocalGuid;
        set => SetPropertyValue(nameof(LocalGuid), ref _LocalGuid, value);
    }

    /// <summary>
    /// An unnamed association is paired with the other end by the types involved rather than by a
    /// shared name.
    /// </summary>
    [Association]
    public BaseOperation? BaseOperation
    {
        get => _BaseOperation;
        set => SetPropertyValue(nameof(BaseOperation), ref _BaseOperation, value);
    }

    [Required]
    [Association("Component-ComponentSpecMinus")]
    public Component Component
    {
        get => _Component;
        set => SetPropertyValue(nameof(Component), ref _Component, value);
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

    public override void AfterConstruction()
    {
        base.AfterConstruction();
        // Assigns the backing field directly instead of calling the setter, so creating a line
        // raises no change notification for LocalGuid.
        _LocalGuid = Guid.NewGuid();
    }
}
