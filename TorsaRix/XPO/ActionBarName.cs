/*
 * Link record that joins one happy-hours action to one bar. Both sides are associations, so the
 * action's and the bar's XPCActionBarName collections each list it. Deleting it removes the row
 * outright.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class ActionBarName : XPObject {
    public ActionBarName(Session session) : base(session) { }

    ActionHappyHours _ActionHappyHours;
    [Association("HappyHours-BarName")]
    public ActionHappyHours ActionHappyHours {
        get => _ActionHappyHours;
        set => SetPropertyValue(nameof(ActionHappyHours), ref _ActionHappyHours, value);
    }

    BarName _BarName;
    [Association("BarName-ActionBarNames")]
    public BarName BarName {
        get => _BarName;
        set => SetPropertyValue(nameof(BarName), ref _BarName, value);
    }
}
