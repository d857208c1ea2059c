// Stands in for XPO's XPObject: the base of the persistent classes, with an int Oid key (-1 until the first
// commit), change notification through SetPropertyValue, association collections and persistent aliases.
using System.Reflection;
using System.Runtime.CompilerServices;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpo
{
    public class XPObject
    {
        int oid = -1;

        /// <summary>An object outside any session; it is never saved.</summary>
        public XPObject() { }

        /// <summary>
        /// A new object joins the session and runs AfterConstruction; an object the session loads from a row
        /// does neither.
        /// </summary>
        public XPObject(Session session)
        {
            Session = session;
            if (session != null && Session.Loading == 0)
            {
                session.RegisterNew(this);
                AfterConstruction();
            }
        }

        public int Oid => oid;

        public Session Session { get; } = null!;

        internal void SetOid(int value) => oid = value;

        /// <summary>Runs once, for objects created in code.</summary>
        public virtual void AfterConstruction() { }

        /// <summary>Runs on commit, before the object is written.</summary>
        protected virtual void OnSaving() { }

        internal void RaiseSaving() => OnSaving();

        /// <summary>Runs after a property took a new value through SetPropertyValue (not while loading).</summary>
        protected virtual void OnChanged(string propertyName, object? oldValue, object? newValue) { }

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
            T oldValue = propertyValueHolder;
            propertyValueHolder = newValue;
            if (Session == null || Session.Loading > 0) return true;
            Session.MarkChanged(this);
            OnChanged(propertyName, oldValue, newValue);
            return true;
        }

        /// <summary>The objects whose reference of this association points at this object.</summary>
        protected XPCollection<T> GetCollection<T>([CallerMemberName] string propertyName = "") where T : XPObject
            => new(Session, this, XPClassInfo.Get(typeof(T)).GetAssociationReference(GetType(), propertyName));

        /// <summary>Evaluates the property's PersistentAlias expression against this object.</summary>
        protected object? EvaluateAlias([CallerMemberName] string propertyName = "")
        {
            string expression = GetType().GetProperty(propertyName)?.GetCustomAttribute<PersistentAliasAttribute>()?.Value
                ?? throw new InvalidOperationException($"{GetType().Name}.{propertyName} has no PersistentAlias.");
            return CriteriaOperator.Parse(expression).Evaluate(this);
        }

        /// <summary>Marks the object (and its aggregated objects) for deletion on the next commit.</summary>
        public void Delete() => Session.Delete(this);
    }
}
