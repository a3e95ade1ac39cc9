// Stand-in for DbLinq's SQL writer (DbLinq is not served by any registry here): the SELECT of a
// table filtered by Where, as GetIDbCommand returns it, with its values as parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DbLinq.Data.Linq
{
    /// <summary>
    /// Writes table.Where(...).Where(...) as one SELECT. Predicates may compare mapped members
    /// (found by name on the entity type, whatever type the parameter has) with values, joined by
    /// &amp;&amp;, || and !; values are written as placeholders {0}, {1}, ... for Values.
    /// </summary>
    internal sealed class SqlText
    {
        private readonly DataContext _context;
        private MetaTable _meta;

        public readonly List<object> Values = new List<object>();

        public SqlText(DataContext context)
        {
            _context = context;
        }

        public string Select(Expression query)
        {
            var where = new List<string>();
            Source(query, where);
            return _context.SelectSql(_meta) + (where.Count == 0 ? "" : " WHERE " + string.Join(" AND ", where));
        }

        private void Source(Expression expression, List<string> where)
        {
            var constant = expression as ConstantExpression;
            if (constant != null && constant.Value is ITable)
            {
                _meta = MetaTable.Get(((ITable)constant.Value).ElementType);
                return;
            }
            var call = expression as MethodCallExpression;
            if (call != null && call.Method.DeclaringType == typeof(Queryable) && call.Method.Name == "Where")
            {
                var lambda = (LambdaExpression)StripQuote(call.Arguments[1]);
                if (lambda.Parameters.Count == 1)
                {
                    Source(call.Arguments[0], where);
                    where.Add("(" + Predicate(lambda.Body) + ")");
                    return;
                }
            }
            // This stub writes SQL only for a table filtered by Where; OrderBy, Select, Take,
            // joins and the other operators throw NotSupportedException here, while DbLinq
            // translates them to SQL.
            throw new NotSupportedException("The DbLinq stand-in cannot write SQL for " + expression);
        }

        private static Expression StripQuote(Expression expression)
        {
            return expression.NodeType == ExpressionType.Quote ? ((UnaryExpression)expression).Operand : expression;
        }

        private string Predicate(Expression e)
        {
            var binary = e as BinaryExpression;
            switch (e.NodeType)
            {
                case ExpressionType.AndAlso:
                    return "(" + Predicate(binary.Left) + " AND " + Predicate(binary.Right) + ")";
                case ExpressionType.OrElse:
                    return "(" + Predicate(binary.Left) + " OR " + Predicate(binary.Right) + ")";
                case ExpressionType.Not:
                    return "NOT (" + Predicate(((UnaryExpression)e).Operand) + ")";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    var left = Value(binary.Left);
                    var right = Value(binary.Right);
                    var not = e.NodeType == ExpressionType.NotEqual;
                    if (left == "NULL" || right == "NULL")
                    {
                        return (left == "NULL" ? right : left) + (not ? " IS NOT NULL" : " IS NULL");
                    }
                    return left + (not ? " <> " : " = ") + right;
                case ExpressionType.LessThan:
                    return Value(binary.Left) + " < " + Value(binary.Right);
                case ExpressionType.LessThanOrEqual:
                    return Value(binary.Left) + " <= " + Value(binary.Right);
                case ExpressionType.GreaterThan:
                    return Value(binary.Left) + " > " + Value(binary.Right);
                case ExpressionType.GreaterThanOrEqual:
                    return Value(binary.Left) + " >= " + Value(binary.Right);
            }
            // Any other boolean node is written here as its value compared with 1, so a string
            // method on a column such as StartsWith is not turned into LIKE as DbLinq does.
            return Value(e) + " = 1";
        }

        private string Value(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert)
            {
                e = ((UnaryExpression)e).Operand;
            }
            var member = e as MemberExpression;
            if (member != null && member.Expression is ParameterExpression)
            {
                var column = _meta.ColumnOf(member.Member.Name);
                if (column == null)
                {
                    throw new NotSupportedException(member.Member.Name + " is not a mapped column of " + _meta.Type.Name);
                }
                return _context.Quote(column.Name);
            }
            var constant = e as ConstantExpression;
            object value = constant != null ? constant.Value : Expression.Lambda(e).Compile().DynamicInvoke();
            if (value == null)
            {
                return "NULL";
            }
            Values.Add(value is Enum || value is char ? value.ToString() : value);
            return "{" + (Values.Count - 1) + "}";
        }
    }
}
