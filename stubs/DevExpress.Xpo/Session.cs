// Stands in for XPO's data layer, Session, UnitOfWork and XPQueryExtensions on SQLite (Microsoft.Data.Sqlite):
// the schema is created when the data layer is made; each session keeps one connection for its life, an
// identity map and the new, changed and deleted objects until CommitChanges writes them.
using System.Collections;
using System.Globalization;
using DevExpress.Data.Filtering;
using Microsoft.Data.Sqlite;

namespace DevExpress.Xpo
{
    /// <summary>A SQLite database file and the persistent classes it holds; the schema is created at once.</summary>
    public sealed class SQLiteDataLayer
    {
        readonly string connectionString;

        public SQLiteDataLayer(string databasePath, IEnumerable<Type> persistentTypes)
        {
            connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath, DefaultTimeout = 30 }.ToString();
            using var connection = OpenConnection();
            Execute(connection, "PRAGMA journal_mode=WAL");
            foreach (var type in persistentTypes)
            {
                var info = XPClassInfo.Get(type);
                var columns = new List<string>();
                using (var command = new SqliteCommand($"PRAGMA table_info(\"{info.TableName}\")", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) columns.Add(reader.GetString(1));
                }
                foreach (var sql in info.SchemaSql(columns)) Execute(connection, sql);
            }
        }

        /// <summary>A connection that waits for other writers and knows GETDATE().</summary>
        internal SqliteConnection OpenConnection()
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            connection.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            Execute(connection, "PRAGMA busy_timeout=30000");
            return connection;
        }

        static void Execute(SqliteConnection connection, string sql)
        {
            using var command = new SqliteCommand(sql, connection);
            command.ExecuteNonQuery();
        }
    }

    public class Session : IDisposable
    {
        /// <summary>Above zero while the current thread builds objects from rows.</summary>
        [ThreadStatic] internal static int Loading;

        readonly object sync = new();
        readonly SqliteConnection connection;
        readonly Dictionary<(Type, int), XPObject> identityMap = new();
        readonly List<XPObject> newObjects = new();
        readonly HashSet<XPObject> changedObjects = new();
        readonly HashSet<XPObject> deletedObjects = new();

        public Session(SQLiteDataLayer dataLayer)
        {
            connection = dataLayer.OpenConnection();
        }

        internal void RegisterNew(XPObject obj)
        {
            lock (sync) newObjects.Add(obj);
        }

        internal void MarkChanged(XPObject obj)
        {
            lock (sync)
            {
                if (obj.Oid != -1 && !deletedObjects.Contains(obj)) changedObjects.Add(obj);
            }
        }

        /// <summary>The first object of the class that matches the criteria, or null.</summary>
        public T FindObject<T>(CriteriaOperator criteria) => GetObjects(typeof(T), criteria).Cast<T>().FirstOrDefault()!;

        public T GetObjectByKey<T>(object key) => (T)(object)GetObjectByKey(typeof(T), Convert.ToInt32(key, CultureInfo.InvariantCulture))!;

        /// <summary>References of loaded rows also resolve to objects marked for deletion.</summary>
        internal XPObject? GetObjectByKey(Type type, int key, bool withDeleted = false)
        {
            lock (sync)
            {
                if (identityMap.TryGetValue((type, key), out var known)) return withDeleted || !deletedObjects.Contains(known) ? known : null;
                return GetObjects(type, new BinaryOperator("Oid", key)).FirstOrDefault();
            }
        }

        /// <summary>
        /// The saved objects of a class that match the criteria (all when it is null): the rows the criteria's
        /// simple parts select in SQL, then the whole criteria checked on the objects. Objects already in the
        /// identity map are returned as they are; objects marked for deletion are left out.
        /// </summary>
        internal List<XPObject> GetObjects(Type type, CriteriaOperator? criteria)
        {
            lock (sync)
            {
                var info = XPClassInfo.Get(type);
                var args = new List<object>();
                string? where = criteria?.ToSql(name => name == "Oid" || info.FindMember(name) != null, args);
                var rows = new List<object?[]>();
                using (var command = Command($"SELECT \"Oid\"{string.Concat(info.Members.Select(m => $", \"{m.Name}\""))} FROM \"{info.TableName}\""
                    + (where != null ? " WHERE " + where : ""), args))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object?[reader.FieldCount];
                        reader.GetValues(row!);
                        rows.Add(row);
                    }
                }
                return rows.Select(row => Materialize(info, row))
                    .Where(o => !deletedObjects.Contains(o) && (criteria == null || criteria.Fit(o)))
                    .ToList();
            }
        }

        XPObject Materialize(XPClassInfo info, object?[] row)
        {
            int oid = Convert.ToInt32(row[0], CultureInfo.InvariantCulture);
            if (identityMap.TryGetValue((info.Type, oid), out var known)) return known;
            XPObject obj;
            Loading++;
            try { obj = (XPObject)Activator.CreateInstance(info.Type, this)!; }
            finally { Loading--; }
            obj.SetOid(oid);
            identityMap[(info.Type, oid)] = obj;
            for (int i = 0; i < info.Members.Count; i++)
            {
                var member = info.Members[i];
                object? raw = row[i + 1];
                member.SetLoaded(obj, member.IsReference
                    ? raw is null or DBNull ? null : GetObjectByKey(member.ValueType, Convert.ToInt32(raw, CultureInfo.InvariantCulture), true)
                    : DbValue.FromDb(raw, member.Property.PropertyType));
            }
            return obj;
        }

        /// <summary>The objects whose reference points at the owner: saved rows and objects not yet committed.</summary>
        internal List<XPObject> GetAssociated(XPObject owner, XPMemberInfo reference, Type type)
        {
            lock (sync)
            {
                if (owner.Oid != -1) GetObjects(type, new BinaryOperator(reference.Name, owner.Oid));
                return identityMap.Values.Concat(newObjects)
                    .Where(o => type.IsInstanceOfType(o) && !deletedObjects.Contains(o) && reference.GetValue(o) == owner)
                    .ToList();
            }
        }

        /// <summary>Marks the object for deletion, with the objects of its Aggregated collections.</summary>
        public void Delete(object theObject)
        {
            lock (sync)
            {
                var obj = (XPObject)theObject;
                if (!deletedObjects.Add(obj)) return;
                changedObjects.Remove(obj);
                foreach (var property in obj.GetType().GetProperties())
                {
                    if (property.IsDefined(typeof(AggregatedAttribute), true) && property.GetValue(obj) is XPBaseCollection children)
                    {
                        foreach (var child in children.Cast<object>().ToList()) Delete(child);
                    }
                }
                if (newObjects.Remove(obj)) deletedObjects.Remove(obj);
            }
        }

        /// <summary>The new, changed and deleted objects the next commit writes.</summary>
        public ICollection GetObjectsToSave()
        {
            lock (sync) return newObjects.Concat(changedObjects).Concat(deletedObjects).Distinct().ToList();
        }

        /// <summary>Forgets the loaded objects; later reads build them from the database again.</summary>
        public void DropIdentityMap()
        {
            lock (sync) identityMap.Clear();
        }

        public object? ExecuteScalar(string sql)
        {
            lock (sync)
            {
                using var command = Command(sql, []);
                var result = command.ExecuteScalar();
                return result is DBNull ? null : result;
            }
        }

        public int ExecuteNonQuery(string sql) => ExecuteNonQuery(sql, []);

        /// <summary>Runs the SQL with the values bound to @p0, @p1, ...</summary>
        public int ExecuteNonQuery(string sql, object[] parameterValues)
        {
            lock (sync)
            {
                using var command = Command(sql, parameterValues.Select(DbValue.ToDb).ToList(), "@p");
                return command.ExecuteNonQuery();
            }
        }

        SqliteCommand Command(string sql, IList<object> args, string prefix = "@w")
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < args.Count; i++) command.Parameters.AddWithValue(prefix + i, args[i]);
            return command;
        }

        /// <summary>
        /// Runs OnSaving, then inserts (referenced new objects first), updates and deletes in one transaction:
        /// its own BEGIN IMMEDIATE, or a savepoint inside the transaction the caller already opened on this
        /// session's connection.
        /// </summary>
        internal void Commit()
        {
            lock (sync)
            {
                var saving = new HashSet<XPObject>();
                List<XPObject> pending;
                while ((pending = newObjects.Concat(changedObjects).Where(o => !saving.Contains(o)).ToList()).Count > 0)
                {
                    foreach (var obj in pending)
                    {
                        saving.Add(obj);
                        obj.RaiseSaving();
                    }
                }
                bool ownTransaction = SQLitePCL.raw.sqlite3_get_autocommit(connection.Handle) != 0;
                Run(ownTransaction ? "BEGIN IMMEDIATE" : "SAVEPOINT xpo_commit");
                var inserted = new List<XPObject>();
                try
                {
                    var toInsert = newObjects.ToList();
                    var late = new List<XPObject>();
                    while (toInsert.Count > 0)
                    {
                        var ready = toInsert.Where(o => XPClassInfo.Get(o.GetType()).Members
                            .All(m => !m.IsReference || m.GetValue(o) is not XPObject r || r.Oid != -1 || r == o)).ToList();
                        if (ready.Count == 0)
                        {
                            // A cycle of new objects: one goes in with the open references empty and is updated below.
                            ready.Add(toInsert[0]);
                            late.Add(toInsert[0]);
                        }
                        foreach (var obj in ready)
                        {
                            Write(obj, true);
                            inserted.Add(obj);
                            toInsert.Remove(obj);
                        }
                    }
                    foreach (var obj in changedObjects.Where(o => !inserted.Contains(o)).Concat(late)) Write(obj, false);
                    foreach (var obj in deletedObjects)
                    {
                        using var command = Command($"DELETE FROM \"{obj.GetType().Name}\" WHERE \"Oid\" = @w0", [obj.Oid]);
                        command.ExecuteNonQuery();
                    }
                    Run(ownTransaction ? "COMMIT" : "RELEASE xpo_commit");
                }
                catch
                {
                    Run(ownTransaction ? "ROLLBACK" : "ROLLBACK TO xpo_commit; RELEASE xpo_commit");
                    inserted.ForEach(o => o.SetOid(-1));
                    throw;
                }
                foreach (var obj in inserted) identityMap[(obj.GetType(), obj.Oid)] = obj;
                foreach (var obj in deletedObjects) identityMap.Remove((obj.GetType(), obj.Oid));
                newObjects.Clear();
                changedObjects.Clear();
                deletedObjects.Clear();
            }
        }

        void Write(XPObject obj, bool insert)
        {
            var info = XPClassInfo.Get(obj.GetType());
            var args = info.Members.Select(m => DbValue.ToDb(m.GetValue(obj))).ToList();
            string sql = insert
                ? $"INSERT INTO \"{info.TableName}\" ({string.Join(", ", info.Members.Select(m => $"\"{m.Name}\""))}) VALUES ({string.Join(", ", args.Select((_, i) => "@w" + i))}); SELECT last_insert_rowid()"
                : $"UPDATE \"{info.TableName}\" SET {string.Join(", ", info.Members.Select((m, i) => $"\"{m.Name}\" = @w{i}"))} WHERE \"Oid\" = @w{args.Count}";
            if (!insert) args.Add(obj.Oid);
            using var command = Command(sql, args);
            object? result = command.ExecuteScalar();
            if (insert) obj.SetOid(Convert.ToInt32(result, CultureInfo.InvariantCulture));
        }

        void Run(string sql)
        {
            using var command = Command(sql, []);
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            connection.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>A session whose changes are written together by CommitChanges.</summary>
    public class UnitOfWork(SQLiteDataLayer dataLayer) : Session(dataLayer)
    {
        public void CommitChanges() => Commit();
    }

    public static class XPQueryExtensions
    {
        /// <summary>The saved objects of the class as a LINQ source; each enumeration reads the table afresh.</summary>
        public static IQueryable<T> Query<T>(this Session session) => Rows<T>(session).AsQueryable();

        static IEnumerable<T> Rows<T>(Session session)
        {
            foreach (var obj in session.GetObjects(typeof(T), null)) yield return (T)(object)obj;
        }
    }
}
