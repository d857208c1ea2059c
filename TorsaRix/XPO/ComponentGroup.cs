/*
 * Groups components as a catalog entry whose collection lists each Component assigned to it
 * through the shared association name.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class ComponentGroup(Session session) : BaseCatalog(session)
{
    [Association("ComponentGroup-Component")]
    public XPCollection<Component> XPCComponent => GetCollection<Component>();
}
