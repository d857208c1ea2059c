/*
 * Persistent employee catalog with phone, birth date, passport, photo, a termination date and a
 * position. The termination date drives the IsActive flag inherited from the base: setting a date
 * deactivates the employee and clearing it activates them again. The employee owns their work time
 * rows through an aggregated association, while base operations are linked without ownership.
 */
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.ComponentModel.DataAnnotations;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class Staff : BaseCatalog
    {
        public Staff(Session session) : base(session) { }
        /// <summary>
        /// Parameterless constructor next to the session one; it passes nothing to the base.
        /// </summary>
        public Staff() : base() { }
        
        /// <summary>
        /// The unique index covers Phone together with Name, so one phone may repeat under
        /// different names, but the same name with the same phone may not.
        /// </summary>
        [Size(20)]
        [Required]
        [Indexed("Name", Unique = true, Name = "staff-name-phone")]
        public string? Phone
        {
            get => _Phone;
            set => SetPropertyValue(nameof(Phone), ref _Phone, value);
        }
        private string? _Phone;

        public DateTime? BirthDate
        {
            get => _BirthDate;
            set => SetPropertyValue(nameof(BirthDate), ref _BirthDate, value);
        }
        private DateTime? _BirthDate;

        /// <summary>
        /// Passport is limited to 15 characters.
        /// </summary>
        [Size(15)]
        public string? Passport
        {
            get => _Passport;
            set => SetPropertyValue(nameof(Passport), ref _Passport, value);
        }
        private string? _Passport;

        [Size(SizeAttribute.Unlimited)]
        [ImageEditor()]
        public byte[]? Image
        {
            get => _Image;
            set => SetPropertyValue(nameof(Image), ref _Image, value);
        }
        private byte[]? _Image;

        /// <summary>
        /// DateOnly keeps no time of day, unlike DateCreate.
        /// </summary>
        public DateOnly? DateTermination
        {
            get => _DateTermination;
            set => SetPropertyValue(nameof(DateTermination), ref _DateTermination, value);
        }
        private DateOnly? _DateTermination;

        public DateTime DateCreate
        {
            get => _DateCreate;
            set => SetPropertyValue(nameof(DateCreate), ref _DateCreate, value);
        }
        private DateTime _DateCreate;

        [Association("StaffPosition-Staff")]
        public StaffPosition? StaffPosition
        {
            get => _StaffPosition;
            set => SetPropertyValue(nameof(StaffPosition), ref _StaffPosition, value);
        }
        private StaffPosition? _StaffPosition;

        /// <summary>
        /// Not aggregated, so deleting an employee leaves the linked base operations in place.
        /// </summary>
        [Association("Staff-BaseOperation")]
        public XPCollection<BaseOperation> XPCBaseOperation => GetCollection<BaseOperation>(nameof(XPCBaseOperation));

        /// <summary>
        /// Aggregated, so the work time rows are deleted with the employee.
        /// </summary>
        [Association("Staff-WorkTime")]
        [Aggregated]
        public XPCollection<WorkTime> XPCWorkTime => GetCollection<WorkTime>(nameof(XPCWorkTime));

        /// <summary>
        /// Any change to DateTermination resets IsActive from it, so setting IsActive by hand stays
        /// only until the termination date is next assigned.
        /// </summary>
        protected override void OnChanged(string propertyName, object? oldValue, object? newValue)
        {
            if (propertyName == nameof(DateTermination))
            {
                IsActive = !DateTermination.HasValue;
            }
            base.OnChanged(propertyName, oldValue, newValue);
        }
    }
}
