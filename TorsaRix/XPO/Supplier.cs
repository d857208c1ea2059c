/*
 * Persistent supplier catalog with a note of up to 100 characters and the base operations linked
 * to it.
 */
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class Supplier : BaseCatalog
    {
        public Supplier(Session session) : base(session) { }

        [Size(100)]
        public string? Note
        {
            get => _Note;
            set => SetPropertyValue(nameof(Note), ref _Note, value);
        }
        private string? _Note;

        /// <summary>
        /// Not aggregated, so the operations remain when a supplier is deleted.
        /// </summary>
        [Association("Supplier-BaseOperation")]
        public XPCollection<BaseOperation> XPCBaseOperation => GetCollection<BaseOperation>(nameof(XPCBaseOperation));
    }
}
