// Stands in for DevExpress.Data.Filtering: CriteriaOperator (Parse, And, FromLambda) and the operators the code
// builds or parses, evaluated against objects; the simple comparisons also become SQL so a lookup reads only its rows.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using DevExpress.Xpo;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Only these four operators exist here. The DevExpress enum also has NotEqual, Greater,
    /// LessOrEqual, Plus, Divide and others.
    /// </summary>
    public enum BinaryOperatorType
    {
        Equal,
        Less,
        GreaterOrEqual,
        Multiply
    }

    public enum FunctionOperatorType
    {
        Contains,
        GetDate
    }

    public abstract class CriteriaOperator
    {
        /// <summary>Parses a criteria string; each ? takes the next parameter.</summary>
        public static CriteriaOperator Parse(string criteria, params object?[] parameters) => new CriteriaParser(criteria, parameters).ParseAll();

        /// <summary>All operands must hold.</summary>
        public static CriteriaOperator And(params CriteriaOperator[] operands) => new GroupOperator(operands);

        /// <summary>The lambda, run on each object.</summary>
        public static CriteriaOperator FromLambda<T>(Expression<Func<T, bool>> lambda)
        {
            // Compiles the lambda and runs it on each object, unlike XPO, which turns the lambda
            // into a criteria tree. Such a criteria never becomes SQL here.
            var test = lambda.Compile();
            return new LambdaOperator(o => o is T t && test(t));
        }

        internal abstract object? Evaluate(object? target);

        internal bool Fit(object target) => Evaluate(target) is true;

        /// <summary>The part of the criteria SQLite can select by, or null; values go into args as @wN.</summary>
        internal virtual string? ToSql(Func<string, bool> isColumn, List<object> args) => null;

        /// <summary>Numbers, bools, enums and saved objects compare as numbers; null only equals null.</summary>
        internal static int? Compare(object? a, object? b)
        {
            a = Normalize(a);
            b = Normalize(b);
            if (a is null || b is null) return a is null && b is null ? 0 : null;
            if (a is decimal x && b is decimal y) return x.CompareTo(y);
            if (a is string || b is string) return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
            if (a.GetType() == b.GetType() && a is IComparable c) return c.CompareTo(b);
            return Equals(a, b) ? 0 : null;
        }

        static object? Normalize(object? v) => v switch
        {
            null or DBNull => null,
            XPObject x => x.Oid == -1 ? x : (decimal)x.Oid,
            bool b => b ? 1m : 0m,
            Enum or byte or short or int or long or float or double => Convert.ToDecimal(v, CultureInfo.InvariantCulture),
            _ => v
        };

        internal static string? ColumnComparison(CriteriaOperator left, string op, object? value, Func<string, bool> isColumn, List<object> args)
        {
            if (left is not OperandProperty p || !isColumn(p.PropertyName)) return null;
            object db = DbValue.ToDb(value);
            if (db is DBNull) return null;
            args.Add(db);
            return $"\"{p.PropertyName}\" {op} @w{args.Count - 1}";
        }
    }

    /// <summary>A property of the object, also a dotted path through references.</summary>
    public sealed class OperandProperty(string propertyName) : CriteriaOperator
    {
        public string PropertyName { get; } = propertyName;

        internal override object? Evaluate(object? target)
        {
            foreach (var name in PropertyName.Split('.'))
            {
                if (target == null) return null;
                target = (target.GetType().GetProperty(name) ?? throw new InvalidOperationException($"{target.GetType().Name} has no property {name}.")).GetValue(target);
            }
            return target;
        }
    }

    public sealed class OperandValue(object? value) : CriteriaOperator
    {
        public object? Value { get; } = value;

        internal override object? Evaluate(object? target) => Value;
    }

    public sealed class BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType operatorType) : CriteriaOperator
    {
        public BinaryOperator(string propertyName, object? value, BinaryOperatorType operatorType = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), new OperandValue(value), operatorType) { }

        public BinaryOperatorType OperatorType { get; } = operatorType;

        internal override object? Evaluate(object? target)
        {
            object? a = left.Evaluate(target), b = right.Evaluate(target);
            if (OperatorType == BinaryOperatorType.Multiply)
            {
                return a is null || b is null ? null : Convert.ToDecimal(a, CultureInfo.InvariantCulture) * Convert.ToDecimal(b, CultureInfo.InvariantCulture);
            }
            int? c = Compare(a, b);
            return OperatorType switch
            {
                BinaryOperatorType.Equal => c == 0,
                BinaryOperatorType.Less => c < 0,
                _ => c >= 0
            };
        }

        internal override string? ToSql(Func<string, bool> isColumn, List<object> args)
        {
            string? op = OperatorType switch
            {
                BinaryOperatorType.Equal => "=",
                BinaryOperatorType.Less => "<",
                BinaryOperatorType.GreaterOrEqual => ">=",
                _ => null
            };
            return op != null && right is OperandValue v ? ColumnComparison(left, op, v.Value, isColumn, args) : null;
        }
    }

    /// <summary>The AND of its operands.</summary>
    internal sealed class GroupOperator(params CriteriaOperator[] operands) : CriteriaOperator
    {
        internal override object? Evaluate(object? target) => operands.All(o => o.Evaluate(target) is true);

        internal override string? ToSql(Func<string, bool> isColumn, List<object> args)
        {
            var parts = operands.Select(o => o.ToSql(isColumn, args)).Where(s => s != null).ToList();
            return parts.Count == 0 ? null : string.Join(" AND ", parts);
        }
    }

    /// <summary>The property equals one of the values.</summary>
    public sealed class InOperator(string propertyName, IEnumerable values) : CriteriaOperator
    {
        readonly OperandProperty property = new(propertyName);
        readonly List<object?> list = values.Cast<object?>().ToList();

        internal override object? Evaluate(object? target)
        {
            object? value = property.Evaluate(target);
            return list.Any(v => Compare(value, v) == 0);
        }

        internal override string? ToSql(Func<string, bool> isColumn, List<object> args)
        {
            if (!isColumn(property.PropertyName) || list.Count == 0 || list.Any(v => v is null)) return null;
            var names = list.Select(v =>
            {
                args.Add(DbValue.ToDb(v));
                return "@w" + (args.Count - 1);
            }).ToList();
            return $"\"{property.PropertyName}\" IN ({string.Join(", ", names)})";
        }
    }

    public sealed class FunctionOperator(FunctionOperatorType operatorType, params CriteriaOperator[] operands) : CriteriaOperator
    {
        internal override object? Evaluate(object? target)
        {
            var values = operands.Select(o => o.Evaluate(target)).ToArray();
            return operatorType switch
            {
                FunctionOperatorType.Contains => values[0] is string s && values[1] is string part && s.Contains(part, StringComparison.Ordinal),
                _ => values[0] is DateTime d ? d.Date : null
            };
        }
    }

    /// <summary>value between (low, high), bounds included.</summary>
    internal sealed class BetweenOperator(CriteriaOperator value, CriteriaOperator low, CriteriaOperator high) : CriteriaOperator
    {
        internal override object? Evaluate(object? target)
        {
            object? v = value.Evaluate(target);
            return Compare(v, low.Evaluate(target)) >= 0 && Compare(v, high.Evaluate(target)) <= 0;
        }
    }

    /// <summary>Collection.Max(Expr): the largest value of Expr over the collection's objects, or null.</summary>
    internal sealed class MaxOperand(OperandProperty collection, CriteriaOperator operand) : CriteriaOperator
    {
        internal override object? Evaluate(object? target)
        {
            // Values become decimal, so Max over dates or strings throws, unlike XPO, whose Max
            // keeps the property's own type.
            var values = ((collection.Evaluate(target) as IEnumerable)?.Cast<object>() ?? []).Select(operand.Evaluate)
                .Where(v => v != null).Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).ToList();
            return values.Count == 0 ? null : values.Max();
        }
    }

    internal sealed class LambdaOperator(Func<object?, bool> test) : CriteriaOperator
    {
        internal override object? Evaluate(object? target) => test(target);
    }

    /// <summary>
    /// Criteria language as the code writes it: AND, = and ==, value between (a, b), *, ? parameters, integers,
    /// true, GetDate(Expr) and Collection.Max(Expr).
    /// </summary>
    sealed class CriteriaParser
    {
        readonly List<string> tokens = new();
        readonly object?[] parameters;
        int position, parameterIndex;

        public CriteriaParser(string text, object?[] parameters)
        {
            this.parameters = parameters;
            for (int i = 0; i < text.Length;)
            {
                char c = text[i];
                int start = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (char.IsLetterOrDigit(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] is '_' or '.')) i++;
                }
                else
                {
                    i += text.AsSpan(i).StartsWith("==") ? 2 : 1;
                }
                tokens.Add(text[start..i]);
            }
        }

        public CriteriaOperator ParseAll()
        {
            var operands = new List<CriteriaOperator> { Comparison() };
            while (Accept("AND")) operands.Add(Comparison());
            // OR, <, >, quoted strings and bracketed names such as [Name] give a FormatException
            // in this parser, while the DevExpress parser accepts them.
            if (position < tokens.Count) throw new FormatException($"Unexpected '{tokens[position]}' in criteria.");
            return operands.Count == 1 ? operands[0] : new GroupOperator(operands.ToArray());
        }

        string? Peek => position < tokens.Count ? tokens[position] : null;

        bool Accept(string token)
        {
            if (!string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase)) return false;
            position++;
            return true;
        }

        void Expect(string token)
        {
            if (!Accept(token)) throw new FormatException($"'{token}' expected in criteria.");
        }

        CriteriaOperator Comparison()
        {
            var left = Product();
            if (Accept("between"))
            {
                Expect("(");
                var low = Product();
                Expect(",");
                var high = Product();
                Expect(")");
                return new BetweenOperator(left, low, high);
            }
            return Accept("=") || Accept("==") ? new BinaryOperator(left, Product(), BinaryOperatorType.Equal) : left;
        }

        CriteriaOperator Product()
        {
            var left = Primary();
            while (Accept("*")) left = new BinaryOperator(left, Primary(), BinaryOperatorType.Multiply);
            return left;
        }

        CriteriaOperator Primary()
        {
            string token = Peek ?? throw new FormatException("Criteria ends too early.");
            position++;
            if (token == "?") return new OperandValue(parameters[parameterIndex++]);
            // Only integers are read. A number such as 3.5 stays one token and int.Parse throws,
            // while the DevExpress parser accepts it.
            if (char.IsDigit(token[0])) return new OperandValue(int.Parse(token, CultureInfo.InvariantCulture));
            if (token.Equals("true", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
            if (!Accept("(")) return new OperandProperty(token);
            var argument = Product();
            Expect(")");
            return token.EndsWith(".Max", StringComparison.OrdinalIgnoreCase)
                ? new MaxOperand(new OperandProperty(token[..^4]), argument)
                : new FunctionOperator(Enum.Parse<FunctionOperatorType>(token, true), argument);
        }
    }
}
