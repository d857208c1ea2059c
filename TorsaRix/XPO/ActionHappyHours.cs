/*
 * Persistent happy-hours action with a day of week, an integer From–To range, an on/off flag, a
 * cashback-or-discount choice and an integer Discount. The bars and goods groups it covers hang
 * off it through aggregated link collections. ActionHappyHoursDTO is a flat, init-only copy of the
 * same values, with the two link collections carried as integer lists.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class ActionHappyHours : XPObject {
    public ActionHappyHours(Session session) : base(session) { }



    Guid _Guid;
    public Guid Guid {
        get => _Guid;
        set => SetPropertyValue(nameof(Guid), ref _Guid, value);
    }

    EnDayOfWeek _DayOfWeek;
    public EnDayOfWeek DayOfWeek {
        get => _DayOfWeek;
        set => SetPropertyValue(nameof(DayOfWeek), ref _DayOfWeek, value);
    }

    int _From;
    public int From {
        get => _From;
        set => SetPropertyValue(nameof(From), ref _From, value);
    }

    int _To;
    public int To {
        get => _To;
        set => SetPropertyValue(nameof(To), ref _To, value);
    }

    bool _IsActive;
    [ColumnDefaultValue(false)]
    public bool IsActive {
        get => _IsActive;
        set => SetPropertyValue(nameof(IsActive), ref _IsActive, value);
    }

    bool _IsCashBack;
    /// <summary>
    /// The true default is set on the database column only. An object created in code keeps
    /// whatever its field holds until the property is assigned.
    /// </summary>
    [ColumnDefaultValue(true)]
    public bool IsCashBack {
        get => _IsCashBack;
        set => SetPropertyValue(nameof(IsCashBack), ref _IsCashBack, value);
    }

    int _Discount;
    public int Discount {
        get => _Discount;
        set => SetPropertyValue(nameof(Discount), ref _Discount, value);
    }

    /// <summary>
    /// Aggregated, so deleting the action deletes its bar links too. Those links have deferred
    /// deletion turned off, so their rows are physically removed.
    /// </summary>
    [Association("HappyHours-BarName"), Aggregated]
    public XPCollection<ActionBarName> XPCActionBarName {
        get { return GetCollection<ActionBarName>(nameof(XPCActionBarName)); }
    }

    [Association("HappyHours-GoodsGroup"), Aggregated]
    public XPCollection<ActionGoodsGroup> XPCGoodsGroup {
        get { return GetCollection<ActionGoodsGroup>(nameof(XPCGoodsGroup)); }
    }
}

public sealed class ActionHappyHoursDTO {
    public Guid Guid { get; init; }
    public EnDayOfWeek DayOfWeek { get; init; }
    public int From { get; init; }
    public int To { get; init; }
    public bool IsActive { get; init; }
    public bool IsCashBack { get; init; }
    public int Discount { get; init; }
    public List<int> ListActionBarName { get; init; }
    public List<int> ListActionGoodsGroup { get; init; }
}
