// Stands in for the DevExpress XPO mapping attributes (DevExpress.Xpo) and the ImageEditor attribute
// (DevExpress.Persistent.Base): only the forms the persistent classes use. The SQLite schema is read off them.
namespace DevExpress.Xpo
{
    /// <summary>Only false is used: a deleted object's row is removed at once.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeferredDeletionAttribute(bool enabled) : Attribute
    {
        public bool Enabled { get; } = enabled;
    }

    /// <summary>On a class: no table, its properties go into each subclass's table. On a property: no column.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class NonPersistentAttribute : Attribute { }

    /// <summary>Pairs a reference with a collection; without a name the pair is found by type.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AssociationAttribute(string? name) : Attribute
    {
        public AssociationAttribute() : this(null) { }
        public string? Name { get; } = name;
    }

    /// <summary>Deleting the owner deletes the objects of this collection.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AggregatedAttribute : Attribute { }

    /// <summary>Column length; Unlimited gives TEXT or BLOB.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SizeAttribute(int size) : Attribute
    {
        public const int Unlimited = -1;
        public int Size { get; } = size;
    }

    /// <summary>Nullable(false) gives NOT NULL.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NullableAttribute(bool isNullable) : Attribute
    {
        public bool IsNullable { get; } = isNullable;
    }

    /// <summary>The column's DEFAULT, given as a value.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnDefaultValueAttribute(object value) : Attribute
    {
        public object Value { get; } = value;
    }

    /// <summary>The column's DEFAULT, given as SQL text.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnDbDefaultValueAttribute(string value) : Attribute
    {
        public string Value { get; } = value;
    }

    /// <summary>The column's declared SQL type.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DbTypeAttribute(string dbColumnTypeName) : Attribute
    {
        public string DbColumnTypeName { get; } = dbColumnTypeName;
    }

    /// <summary>An index on the column, optionally over further columns.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IndexedAttribute(params string[] additionalFields) : Attribute
    {
        public string[] AdditionalFields { get; } = additionalFields;
        public bool Unique { get; set; }
        public string? Name { get; set; }
    }

    /// <summary>The expression EvaluateAlias computes for the property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PersistentAliasAttribute(string aliasExpression) : Attribute
    {
        public string AliasExpression { get; } = aliasExpression;
    }
}

namespace DevExpress.Persistent.Base
{
    /// <summary>Marks a byte[] property as an image; it has no effect on storage.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ImageEditorAttribute : Attribute { }
}
