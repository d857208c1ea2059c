/*
 * Persistent shift record: one employee, one bar, a date, an EnWorkHours value and a LocalGuid.
 * WorkTimeDTO flattens it into oids and names, and CreateWorkTimeDTO builds those DTOs for one bar
 * for the current local day through an XPO LINQ query.
 */
using TorsaRix.Enums;
using DevExpress.Xpo;

namespace TorsaRix.XPO
{
    [DeferredDeletion(false)]
    public sealed class WorkTime : XPObject
    {
        public WorkTime(Session session) : base(session) { }
        
        public DateTime Date
        {
            get => _Date;
            set => SetPropertyValue(nameof(Date), ref _Date, value);
        }
        private DateTime _Date;

        /// <summary>
        /// Named associations pair with the BarName and Staff collections; the Staff side is
        /// aggregated, so shifts are deleted with their employee.
        /// </summary>
        [Association("BarName-WorkTime")]
        public BarName? BarName
        {
            get => _BarName;
            set => SetPropertyValue(nameof(BarName), ref _BarName, value);
        }
        private BarName? _BarName;

        [Association("Staff-WorkTime")]
        public Staff? Staff
        {
            get => _Staff;
            set => SetPropertyValue(nameof(Staff), ref _Staff, value);
        }
        private Staff? _Staff;

        public EnWorkHours WorkHours
        {
            get => _WorkHours;
            set => SetPropertyValue(nameof(WorkHours), ref _WorkHours, value);
        }
        private EnWorkHours _WorkHours;

        public Guid LocalGuid
        {
            get => _LocalGuid;
            set => SetPropertyValue(nameof(LocalGuid), ref _LocalGuid, value);
        }
        private Guid _LocalGuid;

        /// <summary>
        /// Returns the enum's underlying integer, read from the backing field, and is not stored as
        /// a separate column.
        /// </summary>
        public int WorkHoursInt => Convert.ToInt32(_WorkHours);
    }

    public sealed class WorkTimeDTO
    {
        public DateTime Date { get; set; }
        public int BarNameOid { get; set; }
        public string? BarName { get; set; }
        public int StaffOid { get; set; }
        public string? Staff { get; set; }
        public EnWorkHours WorkHours { get; set; }
        public Guid LocalGuid { get; set; }
        
        /// <summary>
        /// Matches only the date part against DateTime.Today, so any time on the current local day
        /// counts, and it returns an empty list when there are no shifts.
        /// </summary>
        public static List<WorkTimeDTO> CreateWorkTimeDTO(UnitOfWork uow, int barNameOid)
        {
            // The Oid fields and the Staff and BarName lookups rely on the query provider
            // resolving the references.
            return uow.Query<WorkTime>()
                .Where(x => x.BarName.Oid == barNameOid && x.Date.Date == DateTime.Today.Date)
                .Select(x => new WorkTimeDTO()
                {
                    Date = x.Date,
                    BarNameOid = x.BarName.Oid,
                    BarName = x.BarName.Name,
                    StaffOid = x.Staff.Oid,
                    Staff = x.Staff.Name!.ToString()!,
                    WorkHours = x.WorkHours,
                    LocalGuid = x.LocalGuid
                }).ToList();
        }
    }
}
