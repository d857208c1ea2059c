/*
 * Persistent bar or sales point, extending BaseCatalog with an address, a phone and a planned
 * staff count. Most of its collections are aggregated, so deleting a bar also deletes its action
 * links, coffee corrections, day closings, feedback, prices, revenue plans, salary data and work
 * time. Operations and component inventories are linked but not aggregated, so they are not
 * removed along with the bar.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class BarName : BaseCatalog {
    public BarName(Session session) : base(session) { }

    string _Address;
    [Size(150)]
    public string Address {
        get => _Address;
        set => SetPropertyValue(nameof(Address), ref _Address, value);
    }

    string _Phone;
    [Size(15)]
    public string Phone {
        get => _Phone;
        set => SetPropertyValue(nameof(Phone), ref _Phone, value);
    }

    int _StaffPlanned;
    /// <summary>
    /// The string "1" goes into the column definition as its database-side default. It does not set
    /// the property on objects created in code.
    /// </summary>
    [ColumnDbDefaultValue("1")]
    public int StaffPlanned {
        get => _StaffPlanned;
        set => SetPropertyValue(nameof(StaffPlanned), ref _StaffPlanned, value);
    }

    /// <summary>
    /// Built on each read and never stored. Oid 7 with Name "Main" gives "7. Main", and a null Name
    /// leaves "7. ".
    /// </summary>
    [NonPersistent]
    public string NameWithOid {
        get => $"{Oid}. {Name}";
    }

    [Association("BarName-ActionBarNames"), Aggregated]
    public XPCollection<ActionBarName> XPCActionBarName {
        get { return GetCollection<ActionBarName>(nameof(XPCActionBarName)); }
    }

    [Association("BarName-BaseOperation")]
    public XPCollection<BaseOperation> XPCBaseOperation {
        get { return GetCollection<BaseOperation>(nameof(XPCBaseOperation)); }
    }
    [Association("BarName-CoffeeCorrections"), Aggregated]
    public XPCollection<CoffeeCorrections> XPCCoffeeCorrections {
        get { return GetCollection<CoffeeCorrections>(nameof(XPCCoffeeCorrections)); }
    }
    [Association("BarName-DayCloseOperation"), Aggregated]
    public XPCollection<DayCloseOperation> XPCDayCloseOperation {
        get { return GetCollection<DayCloseOperation>(nameof(XPCDayCloseOperation)); }
    }

    [Association("BarName-Feedback"), Aggregated]
    public XPCollection<Feedback> XPCFeedback {
        get { return GetCollection<Feedback>(nameof(XPCFeedback)); }
    }

    [Association("BarName-GoodsPrice"), Aggregated]
    public XPCollection<GoodsPrice> XPCGoodsPrice {
        get { return GetCollection<GoodsPrice>(nameof(XPCGoodsPrice)); }
    }
    [Association("BarName-RevenuePlans"), Aggregated]
    public XPCollection<RevenuePlans> XPCRevenuePlans {
        get { return GetCollection<RevenuePlans>(nameof(XPCRevenuePlans)); }
    }

    [Association("BarName-SalaryDetailCalculation"), Aggregated]
    public XPCollection<SalaryDetailCalculation> XPCSalaryDetailCalculation {
        get { return GetCollection<SalaryDetailCalculation>(nameof(XPCSalaryDetailCalculation)); }
    }
    [Association("BarName-SalaryPercentRates"), Aggregated]
    public XPCollection<SalaryPercentRates> XPCSalaryPercentRates {
        get { return GetCollection<SalaryPercentRates>(nameof(XPCSalaryPercentRates)); }
    }
    [Association("BarName-SalaryRates"), Aggregated]
    public XPCollection<SalaryRates> XPCSalaryRates {
        get { return GetCollection<SalaryRates>(nameof(XPCSalaryRates)); }
    }
    [Association("BarName-WorkTime"), Aggregated]
    public XPCollection<WorkTime> XPCWorkTime {
        get { return GetCollection<WorkTime>(nameof(XPCWorkTime)); }
    }

    /// <summary>
    /// The collection name differs from its element type, but the association name is what pairs it
    /// with the BarName reference on ComponentInventory.
    /// </summary>
    [Association("BarName-ComponentInventory")]
    public XPCollection<ComponentInventory> XPCComponentCountSession {
        get { return GetCollection<ComponentInventory>(nameof(XPCComponentCountSession)); }
    }
}
