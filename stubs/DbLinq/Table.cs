// Stand-in for DbLinq's Table<T>/ITable (DbLinq is not served by any registry here): queries
// over a table run as LINQ to objects over the table's rows, read as tracked entities.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DbLinq.Data.Linq
{
    public interface ITable : IQueryable
    {
        void InsertOnSubmit(object entity);
        void DeleteOnSubmit(object entity);
    }

    public sealed class Table<TEntity> : Query<TEntity>, ITable where TEntity : class
    {
        internal Table(DataContext context)
            : base(context, null)
        { }

        public void InsertOnSubmit(TEntity entity)
        {
            Context.InsertOnSubmit(entity);
        }

        public void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            foreach (var entity in entities)
            {
                Context.InsertOnSubmit(entity);
            }
        }

        /// <summary>A physical delete of the row, by primary key, on the next submit.</summary>
        public void DeleteOnSubmit(TEntity entity)
        {
            Context.DeleteOnSubmit(entity);
        }

        void ITable.InsertOnSubmit(object entity)
        {
            InsertOnSubmit((TEntity)entity);
        }

        void ITable.DeleteOnSubmit(object entity)
        {
            DeleteOnSubmit((TEntity)entity);
        }
    }

    public class Query<T> : IOrderedQueryable<T>, IQueryProvider
    {
        internal readonly DataContext Context;
        private readonly Expression _expression;

        internal Query(DataContext context, Expression expression)
        {
            Context = context;
            _expression = expression ?? Expression.Constant(this);
        }

        public Type ElementType { get { return typeof(T); } }
        public Expression Expression { get { return _expression; } }
        public IQueryProvider Provider { get { return this; } }

        public IEnumerator<T> GetEnumerator()
        {
            return Context.Run<IEnumerable<T>>(_expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new Query<TElement>(Context, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            var type = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(p => p.IsGenericType && p.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(Query<>).MakeGenericType(type),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { Context, expression }, null);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return Context.Run<TResult>(expression);
        }

        public object Execute(Expression expression)
        {
            return Context.Run<object>(expression);
        }
    }

    /// <summary>
    /// Turns a query over tables into one over the tables' rows in memory. A lambda body that
    /// names a parameter of another lambda (built by hand, typed as an interface) is bound to the
    /// lambda's own parameter, and its members are found by name on the entity type. Reads through
    /// a missing reference, string tests on a null column and comparisons of a null column's
    /// Value give null / false, as SQL would.
    /// </summary>
    internal sealed class InMemoryQuery : ExpressionVisitor
    {
        private readonly DataContext _context;
        private readonly List<ParameterExpression> _scope = new List<ParameterExpression>();

        public InMemoryQuery(DataContext context)
        {
            _context = context;
        }

        protected override Expression VisitConstant(ConstantExpression node)
        {
            var table = node.Value as ITable;
            if (table == null)
            {
                return node;
            }
            // Each run of a query in this stub reads every row of the table and then filters,
            // orders and pages in memory, whereas DbLinq sends those steps to the database as SQL.
            return Expression.Constant(_context.ReadAll(table.ElementType).AsQueryable(), typeof(IQueryable<>).MakeGenericType(table.ElementType));
        }

        protected override Expression VisitLambda<TDelegate>(Expression<TDelegate> node)
        {
            _scope.AddRange(node.Parameters);
            var body = Visit(node.Body);
            _scope.RemoveRange(_scope.Count - node.Parameters.Count, node.Parameters.Count);
            return node.Update(body, node.Parameters);
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            if (_scope.Contains(node))
            {
                return node;
            }
            return _scope.LastOrDefault(p => p.Name == node.Name)
                ?? _scope.LastOrDefault(p => node.Type.IsAssignableFrom(p.Type))
                ?? node;
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            var inner = Visit(node.Expression);
            if (inner != null && node.Member.Name == "Value" && Nullable.GetUnderlyingType(inner.Type) != null)
            {
                return Expression.Call(inner, "GetValueOrDefault", null);
            }
            var result = inner != null && !node.Member.DeclaringType.IsAssignableFrom(inner.Type)
                ? Expression.PropertyOrField(inner, node.Member.Name)
                : node.Update(inner);
            var reference = inner as MemberExpression;
            if (reference != null && reference.Expression is ParameterExpression && MetaTable.IsEntity(inner.Type))
            {
                return Expression.Condition(Expression.Equal(inner, Expression.Constant(null, inner.Type)), Expression.Default(result.Type), result);
            }
            return result;
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            var result = base.VisitBinary(node);
            var binary = result as BinaryExpression;
            if (binary == null || result.Type != typeof(bool) || result.NodeType == ExpressionType.AndAlso || result.NodeType == ExpressionType.OrElse)
            {
                return result;
            }
            foreach (var side in new[] { binary.Left, binary.Right })
            {
                var call = side as MethodCallExpression;
                if (call != null && call.Method.Name == "GetValueOrDefault" && call.Object != null && Nullable.GetUnderlyingType(call.Object.Type) != null)
                {
                    result = Expression.AndAlso(Expression.Property(call.Object, "HasValue"), result);
                }
            }
            return result;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var result = (MethodCallExpression)base.VisitMethodCall(node);
            if (result.Object != null && result.Method.DeclaringType == typeof(string) && result.Type == typeof(bool))
            {
                return Expression.AndAlso(Expression.NotEqual(result.Object, Expression.Constant(null, typeof(string))), result);
            }
            return result;
        }
    }
}
