// Stands in for XPO's XPCollection<T>, XPBaseCollection and the sorting types (SortingCollection,
// SortProperty, DevExpress.Xpo.DB.SortingDirection): a collection either of the objects matching a criteria
// (loaded on first use) or of the objects of an association (read afresh each time).
using System.Collections;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace DevExpress.Xpo.DB
{
    public enum SortingDirection
    {
        Ascending,
        Descending
    }
}

namespace DevExpress.Xpo
{
    public sealed class SortProperty
    {
        public SortProperty() { }

        public SortProperty(string propertyName, SortingDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; set; } = "";
        public SortingDirection Direction { get; set; }
    }

    public sealed class SortingCollection(params SortProperty[] sortProperties) : List<SortProperty>(sortProperties) { }

    public abstract class XPBaseCollection : IEnumerable
    {
        /// <summary>Forgets the loaded objects; the next read queries the database again.</summary>
        public abstract void Reload();

        IEnumerator IEnumerable.GetEnumerator() => GetItems().GetEnumerator();

        private protected abstract IEnumerable GetItems();
    }

    public sealed class XPCollection<T> : XPBaseCollection, IEnumerable<T> where T : XPObject
    {
        readonly Session session;
        readonly CriteriaOperator? criteria;
        readonly XPObject? owner;
        readonly XPMemberInfo? ownerReference;
        List<T>? loaded;
        SortingCollection? sorting;

        public XPCollection(Session session, CriteriaOperator? criteria)
        {
            this.session = session;
            this.criteria = criteria;
        }

        internal XPCollection(Session session, XPObject owner, XPMemberInfo ownerReference)
        {
            this.session = session;
            this.owner = owner;
            this.ownerReference = ownerReference;
        }

        public SortingCollection? Sorting
        {
            get => sorting;
            set
            {
                sorting = value;
                loaded = null;
            }
        }

        public int Count => Items().Count;

        public override void Reload() => loaded = null;

        public IEnumerator<T> GetEnumerator() => Items().GetEnumerator();

        private protected override IEnumerable GetItems() => Items();

        List<T> Items()
        {
            // Association collections are never kept here, while XPO holds one loaded until it is
            // reloaded.
            if (loaded != null && owner == null) return loaded;
            IEnumerable<T> items = (owner != null
                ? session.GetAssociated(owner, ownerReference!, typeof(T))
                : session.GetObjects(typeof(T), criteria)).Cast<T>();
            foreach (var sort in (IEnumerable<SortProperty>?)sorting ?? [])
            {
                // Only a direct property name works here; XPO also takes member paths and sorts in
                // the database query.
                var property = typeof(T).GetProperty(sort.PropertyName)!;
                items = items is IOrderedEnumerable<T> ordered
                    ? (sort.Direction == SortingDirection.Ascending ? ordered.ThenBy(x => property.GetValue(x)) : ordered.ThenByDescending(x => property.GetValue(x)))
                    : (sort.Direction == SortingDirection.Ascending ? items.OrderBy(x => property.GetValue(x)) : items.OrderByDescending(x => property.GetValue(x)));
            }
            return loaded = items.ToList();
        }
    }
}
