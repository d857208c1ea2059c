// Stands in for XPO's class metadata: which properties of a persistent class are columns, how they map to
// SQLite (table = class, column = property, reference = int column holding the other object's Oid) and the
// DDL that creates the schema from the mapping attributes.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace DevExpress.Xpo
{
    /// <summary>One persistent property: its column, type and the field that holds its value.</summary>
    internal sealed class XPMemberInfo
    {
        public XPMemberInfo(PropertyInfo property)
        {
            Property = property;
            Name = property.Name;
            ValueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            IsReference = typeof(XPObject).IsAssignableFrom(ValueType);
            // Loaded values go straight into the backing field (_Name, _value, ...), so setters and OnChanged stay quiet.
            for (var t = property.DeclaringType; t != null && Field == null; t = t.BaseType)
            {
                Field = t.GetField("_" + Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly);
                if (Field != null && !Field.FieldType.IsAssignableFrom(property.PropertyType) && Field.FieldType != property.PropertyType)
                {
                    Field = null;
                }
            }
        }

        public PropertyInfo Property { get; }
        public FieldInfo? Field { get; }
        public string Name { get; }
        public Type ValueType { get; }
        public bool IsReference { get; }

        public object? GetValue(object target) => Property.GetValue(target);

        public void SetLoaded(object target, object? value)
        {
            if (Field != null)
            {
                Field.SetValue(target, value);
                return;
            }
            Session.Loading++;
            try { Property.SetValue(target, value); }
            finally { Session.Loading--; }
        }

        /// <summary>The column definition used by CREATE TABLE and ALTER TABLE.</summary>
        public string ColumnSql(bool forAlter)
        {
            var sb = new StringBuilder($"\"{Name}\" {SqlType()}");
            if (!forAlter && Property.GetCustomAttribute<NullableAttribute>() is { Value: false })
            {
                sb.Append(" NOT NULL");
            }
            if (Property.GetCustomAttribute<ColumnDbDefaultValueAttribute>() is { } dbDefault)
            {
                sb.Append($" DEFAULT ({dbDefault.Value})");
            }
            else if (Property.GetCustomAttribute<ColumnDefaultValueAttribute>() is { } def)
            {
                sb.Append(" DEFAULT " + def.Value switch
                {
                    bool b => b ? "1" : "0",
                    string s => "'" + s.Replace("'", "''") + "'",
                    _ => Convert.ToString(def.Value, CultureInfo.InvariantCulture)
                });
            }
            return sb.ToString();
        }

        string SqlType()
        {
            if (Property.GetCustomAttribute<DbTypeAttribute>() is { } dbType) return dbType.Value;
            if (IsReference) return "INTEGER";
            var t = ValueType;
            int? size = Property.GetCustomAttribute<SizeAttribute>()?.Value;
            if (t == typeof(string)) return size == SizeAttribute.Unlimited ? "TEXT" : $"VARCHAR({size ?? 100})";
            if (t == typeof(byte[])) return "BLOB";
            if (t == typeof(bool) || t.IsEnum || t == typeof(int)) return "INTEGER";
            if (t == typeof(decimal)) return "NUMERIC";
            if (t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(Guid)) return "TEXT";
            throw new NotSupportedException($"{Property.DeclaringType?.Name}.{Name}: type {t} is not mapped.");
        }
    }

    /// <summary>The table of one persistent class, with its columns in declaration order (base classes first).</summary>
    internal sealed class XPClassInfo
    {
        static readonly ConcurrentDictionary<Type, XPClassInfo> cache = new();

        XPClassInfo(Type type)
        {
            Type = type;
            TableName = type.Name;
            var chain = new List<Type>();
            // The chain stops below XPObject, so only Oid comes from it. XPO also adds
            // OptimisticLockField and GCRecord columns for XPObject classes, which this schema
            // lacks.
            for (var t = type; t != null && t != typeof(XPObject); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
            {
                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (p.GetMethod?.IsPublic == true && p.SetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0
                        && p.GetCustomAttribute<NonPersistentAttribute>() == null && p.GetCustomAttribute<PersistentAliasAttribute>() == null
                        && !typeof(XPBaseCollection).IsAssignableFrom(p.PropertyType))
                    {
                        Members.Add(new XPMemberInfo(p));
                    }
                }
            }
        }

        public static XPClassInfo Get(Type type) => cache.GetOrAdd(type, t => new XPClassInfo(t));

        public Type Type { get; }
        public string TableName { get; }
        public List<XPMemberInfo> Members { get; } = new();

        public XPMemberInfo? FindMember(string name) => Members.Find(m => m.Name == name);

        /// <summary>Creates the table when it is missing, adds missing columns, then the declared indexes.</summary>
        public IEnumerable<string> SchemaSql(ICollection<string> existingColumns)
        {
            if (existingColumns.Count == 0)
            {
                yield return $"CREATE TABLE IF NOT EXISTS \"{TableName}\" (\"Oid\" INTEGER PRIMARY KEY"
                    + string.Concat(Members.Select(m => ", " + m.ColumnSql(false))) + ")";
            }
            else
            {
                foreach (var m in Members.Where(m => !existingColumns.Contains(m.Name)))
                {
                    yield return $"ALTER TABLE \"{TableName}\" ADD COLUMN {m.ColumnSql(true)}";
                }
            }
            foreach (var m in Members)
            {
                var indexed = m.Property.GetCustomAttribute<IndexedAttribute>();
                if (indexed == null && !m.IsReference) continue;
                var columns = new[] { m.Name }.Concat(indexed?.AdditionalFields ?? []).ToArray();
                string name = indexed?.Name ?? $"i{string.Concat(columns)}_{TableName}";
                yield return $"CREATE {(indexed?.Unique == true ? "UNIQUE " : "")}INDEX IF NOT EXISTS \"{name}\" ON \"{TableName}\" ("
                    + string.Join(", ", columns.Select(c => $"\"{c}\"")) + ")";
            }
        }

        /// <summary>
        /// The reference in this (child) class that an owner's collection property points back through: the
        /// one with the same association name, or for an unnamed association the one of the owner's type.
        /// </summary>
        public XPMemberInfo GetAssociationReference(Type ownerType, string collectionName)
        {
            string? name = ownerType.GetProperty(collectionName)?.GetCustomAttribute<AssociationAttribute>()?.Value;
            var refs = Members.Where(m => m.IsReference && m.ValueType.IsAssignableFrom(ownerType)).ToList();
            return (name != null
                    ? refs.Find(m => m.Property.GetCustomAttribute<AssociationAttribute>()?.Value == name)
                    : refs.Find(m => m.Property.GetCustomAttribute<AssociationAttribute>() != null) ?? refs.FirstOrDefault())
                ?? throw new InvalidOperationException($"{ownerType.Name}.{collectionName}: no matching reference in {TableName}.");
        }
    }

    /// <summary>How values are written to and read from SQLite.</summary>
    internal static class DbValue
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public static object ToDb(object? value) => value switch
        {
            null or DBNull => DBNull.Value,
            XPObject x => x.Oid == -1 ? DBNull.Value : x.Oid,
            bool b => b ? 1L : 0L,
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
            DateTime d => d == DateTime.MinValue ? DBNull.Value : d.ToString(DateFormat, CultureInfo.InvariantCulture),
            DateOnly d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            Guid g => g.ToString(),
            _ => value
        };

        public static object? FromDb(object? raw, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (raw is null or DBNull)
            {
                return type.IsValueType && t == type ? Activator.CreateInstance(type) : null;
            }
            if (t == typeof(string)) return Convert.ToString(raw, CultureInfo.InvariantCulture);
            if (t == typeof(byte[])) return raw as byte[] ?? Encoding.UTF8.GetBytes(raw.ToString()!);
            if (t == typeof(bool)) return raw is string s ? s is "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(raw) != 0;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(raw, CultureInfo.InvariantCulture));
            if (t == typeof(DateTime)) return ParseDate(raw);
            if (t == typeof(DateOnly)) return DateOnly.FromDateTime(ParseDate(raw));
            if (t == typeof(Guid)) return raw is byte[] bytes ? new Guid(bytes) : Guid.Parse(raw.ToString()!);
            return Convert.ChangeType(raw, t, CultureInfo.InvariantCulture);
        }

        static DateTime ParseDate(object raw)
        {
            if (raw is not string s) return Convert.ToDateTime(raw, CultureInfo.InvariantCulture);
            return DateTime.TryParseExact(s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                ? d : DateTime.Parse(s, CultureInfo.CurrentCulture);
        }
    }
}
