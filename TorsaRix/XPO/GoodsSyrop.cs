/*
 * Persistent syrup catalog that adds nothing to the base catalog.
 */
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class GoodsSyrop : BaseCatalog
    {
        public GoodsSyrop(Session session) : base(session) { }
    }
}
