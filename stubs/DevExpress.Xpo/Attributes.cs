// Stands in for the DevExpress XPO mapping attributes (DevExpress.Xpo) and the ImageEditor attribute
// (DevExpress.Persistent.Base): only the forms the persistent classes use. The SQLite schema is read off them.
namespace DevExpress.Xpo
{
    /// <summary>The one value a mapping attribute is given.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ValueAttribute<T>(T value) : Attribute
    {
        public T Value { get; } = value;
    }

    /// <summary>Only false is used: a deleted object's row is removed at once.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeferredDeletionAttribute(bool enabled) : ValueAttribute<bool>(enabled);

    /// <summary>On a class: no table, its properties go into each subclass's table. On a property: no column.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public sealed class NonPersistentAttribute : Attribute { }

    /// <summary>Pairs a reference with a collection; without a name the pair is found by type.</summary>
    public sealed class AssociationAttribute(string? name = null) : ValueAttribute<string?>(name);

    /// <summary>Deleting the owner deletes the objects of this collection.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AggregatedAttribute : Attribute { }

    /// <summary>Column length; Unlimited gives TEXT or BLOB.</summary>
    public sealed class SizeAttribute(int size) : ValueAttribute<int>(size)
    {
        public const int Unlimited = -1;
    }

    /// <summary>Nullable(false) gives NOT NULL.</summary>
    public sealed class NullableAttribute(bool isNullable) : ValueAttribute<bool>(isNullable);

    /// <summary>The column's DEFAULT, given as a value.</summary>
    public sealed class ColumnDefaultValueAttribute(object value) : ValueAttribute<object>(value);

    /// <summary>The column's DEFAULT, given as SQL text.</summary>
    public sealed class ColumnDbDefaultValueAttribute(string value) : ValueAttribute<string>(value);

    /// <summary>The column's declared SQL type.</summary>
    public sealed class DbTypeAttribute(string dbColumnTypeName) : ValueAttribute<string>(dbColumnTypeName);

    /// <summary>An index on the column, optionally over further columns.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IndexedAttribute(params string[] additionalFields) : Attribute
    {
        public string[] AdditionalFields { get; } = additionalFields;
        public bool Unique { get; set; }
        public string? Name { get; set; }
    }

    /// <summary>The expression EvaluateAlias computes for the property.</summary>
    public sealed class PersistentAliasAttribute(string aliasExpression) : ValueAttribute<string>(aliasExpression);
}

namespace DevExpress.Persistent.Base
{
    /// <summary>Marks a byte[] property as an image; it has no effect on storage.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ImageEditorAttribute : Attribute { }
}
