/*
 * Link record tying a happy-hours action to a goods group. Only the action side is an association;
 * GoodsGroup is a plain reference, so no collection on the group lists these links.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class ActionGoodsGroup : XPObject {
    public ActionGoodsGroup(Session session) : base(session) { }

    ActionHappyHours _ActionHappyHours;
    [Association("HappyHours-GoodsGroup")]
    public ActionHappyHours ActionHappyHours {
        get => _ActionHappyHours;
        set => SetPropertyValue(nameof(ActionHappyHours), ref _ActionHappyHours, value);
    }

    GoodsGroup _GoodsGroup;
    public GoodsGroup GoodsGroup {
        get => _GoodsGroup;
        set => SetPropertyValue(nameof(GoodsGroup), ref _GoodsGroup, value);
    }
}
