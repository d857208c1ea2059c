/*
 * Persistent staff position with a required name of up to 150 characters, a non-null column, and
 * the employees that hold it.
 */
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class StaffPosition : XPObject
    {
        public StaffPosition(Session session) : base(session) { }

        [Size(150)]
        [Nullable(false)]
        [Required]
        public string? Name
        {
            get => _Name;
            set => SetPropertyValue(nameof(Name), ref _Name, value);
        }
        private string? _Name;

        [Association("StaffPosition-Staff")]
        public XPCollection<Staff> XPCStaff => GetCollection<Staff>(nameof(XPCStaff));
    }
}
