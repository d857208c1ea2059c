/*
 * Defines an expense catalog entry whose collection lists the BaseOperation objects linked to it
 * through the named association.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO;

[DeferredDeletion(false)]
public sealed class Expenses(Session session) : BaseCatalog(session)
{
    [Association("Expenses-BaseOperation")]
    public XPCollection<BaseOperation> XPCBaseOperation => GetCollection<BaseOperation>();
}
