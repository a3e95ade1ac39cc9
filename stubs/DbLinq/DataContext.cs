// Stand-in for DbLinq.Data.Linq.DataContext (DbLinq is not served by any registry here): an
// attribute-mapped context over an IDbConnection with an identity map, change tracking and
// parameterized INSERT / UPDATE / DELETE by primary key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Data.Linq.Mapping;
using DbLinq.Vendor;

namespace DbLinq.Data.Linq
{
    /// <summary>The pending changes of a context, read before SubmitChanges writes them.</summary>
    public sealed class ChangeSet
    {
        internal ChangeSet(IList<object> inserts, IList<object> updates, IList<object> deletes)
        {
            Inserts = inserts;
            Updates = updates;
            Deletes = deletes;
        }

        public IList<object> Inserts { get; private set; }
        public IList<object> Updates { get; private set; }
        public IList<object> Deletes { get; private set; }
    }

    public class DataContext : IDisposable
    {
        private sealed class Tracked
        {
            public object Entity;
            public object[] Original;
        }

        private readonly IDbConnection _connection;
        private readonly IVendor _vendor;
        private readonly Dictionary<Type, object> _tables = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Dictionary<object, Tracked>> _identity = new Dictionary<Type, Dictionary<object, Tracked>>();
        private readonly List<object> _inserts = new List<object>();
        private readonly List<object> _deletes = new List<object>();
        private readonly Dictionary<string, object[]> _queryValues = new Dictionary<string, object[]>();

        /// <summary>
        /// The connection string names the ADO.NET connection class in DbLinqConnectionType, e.g.
        /// "DbLinqConnectionType=System.Data.SQLite.SQLiteConnection, System.Data.SQLite".
        /// </summary>
        public DataContext(string connectionString)
            : this(CreateConnection(connectionString), (IVendor)null)
        { }

        /// <summary>
        /// The mapping source is ignored. Columns always come from the attributes on the entity
        /// types, whereas DbLinq maps with the MappingSource it is given, such as an XML mapping.
        /// </summary>
        public DataContext(string connectionString, MappingSource mapping)
            : this(connectionString)
        { }

        /// <summary>
        /// As above, the MappingSource argument is ignored and only attribute mapping applies.
        /// </summary>
        public DataContext(IDbConnection connection, MappingSource mapping)
            : this(connection, (IVendor)null)
        { }

        /// <summary>
        /// Only the vendor is kept here; the MappingSource goes unused, unlike DbLinq.
        /// </summary>
        public DataContext(IDbConnection connection, MappingSource mapping, IVendor vendor)
            : this(connection, vendor)
        { }

        /// <summary>The connection is opened only while a statement runs, never here.</summary>
        public DataContext(IDbConnection connection, IVendor vendor)
        {
            _connection = connection;
            _vendor = vendor ?? new DbLinq.Sqlite.SqliteVendor();
        }

        private static IDbConnection CreateConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var typeName = (string)builder["DbLinqConnectionType"];
            builder.Remove("DbLinqConnectionType");
            return (IDbConnection)Activator.CreateInstance(Type.GetType(typeName, true), builder.ConnectionString);
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            object table;
            if (!_tables.TryGetValue(typeof(TEntity), out table))
            {
                _tables[typeof(TEntity)] = table = new Table<TEntity>(this);
            }
            return (Table<TEntity>)table;
        }

        public ITable GetTable(Type type)
        {
            return (ITable)typeof(DataContext).GetMethod("GetTable", Type.EmptyTypes).MakeGenericMethod(type).Invoke(this, null);
        }

        public ChangeSet GetChangeSet()
        {
            var updates = _identity.Values.SelectMany(p => p.Values)
                .Where(p => !_deletes.Contains(p.Entity) && Changed(p).Any())
                .Select(p => p.Entity).ToList();
            return new ChangeSet(_inserts.ToList(), updates, _deletes.ToList());
        }

        /// <summary>
        /// Writes the pending inserts, the changed columns of tracked rows and the deletes in one
        /// transaction; on failure nothing is written and the changes stay pending.
        /// </summary>
        public void SubmitChanges()
        {
            var changes = GetChangeSet();
            WithConnection(() =>
            {
                using (var transaction = _connection.BeginTransaction())
                {
                    foreach (var entity in changes.Inserts)
                    {
                        var meta = MetaTable.Get(entity.GetType());
                        Execute(transaction, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", TableName(meta),
                            string.Join(", ", meta.Columns.Select(p => Quote(p.Name))),
                            string.Join(", ", meta.Columns.Select((p, i) => "@p" + i))),
                            meta.Snapshot(entity));
                    }
                    foreach (var entity in changes.Updates)
                    {
                        var tracked = Find(entity);
                        var meta = MetaTable.Get(entity.GetType());
                        var changed = Changed(tracked).ToList();
                        var values = changed.Select(p => meta.Columns[p].Get(entity)).ToList();
                        values.Add(tracked.Original[meta.Columns.IndexOf(meta.Key)]);
                        Execute(transaction, string.Format("UPDATE {0} SET {1} WHERE {2} = @p{3}", TableName(meta),
                            string.Join(", ", changed.Select((p, i) => Quote(meta.Columns[p].Name) + " = @p" + i)),
                            Quote(meta.Key.Name), changed.Count), values.ToArray());
                    }
                    foreach (var entity in changes.Deletes)
                    {
                        var meta = MetaTable.Get(entity.GetType());
                        Execute(transaction, string.Format("DELETE FROM {0} WHERE {1} = @p0", TableName(meta), Quote(meta.Key.Name)),
                            meta.Key.Get(entity));
                    }
                    transaction.Commit();
                }
                return 0;
            });
            foreach (var entity in changes.Deletes)
            {
                Identity(entity.GetType()).Remove(MetaTable.Get(entity.GetType()).Key.Get(entity));
            }
            foreach (var entity in changes.Inserts.Concat(changes.Updates))
            {
                Track(entity);
            }
            _inserts.Clear();
            _deletes.Clear();
        }

        /// <summary>
        /// Only the text of the command is meant to be read: it holds placeholders {0}, {1}, ...
        /// for the query's values, which this context keeps, so the text can be handed on to
        /// ExecuteQuery with no arguments.
        /// </summary>
        public IDbCommand GetIDbCommand(IQueryable query)
        {
            var sql = new SqlText(this);
            var command = _connection.CreateCommand();
            command.CommandText = sql.Select(query.Expression);
            _queryValues[command.CommandText] = sql.Values.ToArray();
            return command;
        }

        /// <summary>
        /// Rows come back as tracked entities of the given type; a row already tracked returns the
        /// tracked instance. {0}, {1}, ... in the text become parameters holding the arguments, or,
        /// with none given, the values of the GetIDbCommand query that wrote the text.
        /// </summary>
        public IEnumerable ExecuteQuery(Type elementType, string query, params object[] parameters)
        {
            object[] values;
            if ((parameters == null || parameters.Length == 0) && _queryValues.TryGetValue(query, out values))
            {
                parameters = values;
            }
            return WithConnection(() => Read(elementType, Command(null, Placeholders(query, parameters), parameters)));
        }

        public int ExecuteCommand(string command, params object[] parameters)
        {
            return WithConnection(() => Command(null, Placeholders(command, parameters), parameters).ExecuteNonQuery());
        }

        /// <summary>Reloads the entity's row; the mode decides which current values it overwrites.</summary>
        public void Refresh(System.Data.Linq.RefreshMode mode, object entity)
        {
            var meta = MetaTable.Get(entity.GetType());
            var tracked = Find(entity);
            var row = WithConnection(() => Rows(meta, Command(null, SelectSql(meta) + " WHERE " + Quote(meta.Key.Name) + " = @p0", meta.Key.Get(entity)))).Single();
            for (int i = 0; i < meta.Columns.Count; i++)
            {
                var keep = mode == System.Data.Linq.RefreshMode.KeepCurrentValues
                    || (mode == System.Data.Linq.RefreshMode.KeepChanges && tracked != null && !Equals(tracked.Original[i], meta.Columns[i].Get(entity)));
                if (!keep)
                {
                    meta.Columns[i].Set(entity, row[i]);
                }
            }
            if (tracked != null)
            {
                tracked.Original = row;
            }
        }

        /// <summary>
        /// Closes the connection if a statement left it open. Queries built on this context can
        /// still run afterwards: they open the connection again for as long as they read.
        /// </summary>
        public void Dispose()
        {
            if (_connection.State != ConnectionState.Closed)
            {
                _connection.Close();
            }
        }

        internal void InsertOnSubmit(object entity)
        {
            if (!_deletes.Remove(entity) && !_inserts.Contains(entity))
            {
                _inserts.Add(entity);
            }
        }

        internal void DeleteOnSubmit(object entity)
        {
            if (!_inserts.Remove(entity) && !_deletes.Contains(entity))
            {
                _deletes.Add(entity);
            }
        }

        /// <summary>All rows of an entity's table, as tracked entities in a typed list.</summary>
        internal IList ReadAll(Type type)
        {
            return WithConnection(() => Read(type, Command(null, SelectSql(MetaTable.Get(type)))));
        }

        internal TResult Run<TResult>(Expression expression)
        {
            var body = new InMemoryQuery(this).Visit(expression);
            if (body.Type != typeof(TResult))
            {
                body = Expression.Convert(body, typeof(TResult));
            }
            return Expression.Lambda<Func<TResult>>(body).Compile()();
        }

        internal string Quote(string name)
        {
            return _vendor.GetSqlFieldSafeName(name);
        }

        internal string TableName(MetaTable meta)
        {
            return string.Join(".", meta.Name.Split('.').Select(Quote));
        }

        internal string SelectSql(MetaTable meta)
        {
            return "SELECT " + string.Join(", ", meta.Columns.Select(p => Quote(p.Name))) + " FROM " + TableName(meta);
        }

        private static IEnumerable<int> Changed(Tracked tracked)
        {
            var meta = MetaTable.Get(tracked.Entity.GetType());
            return Enumerable.Range(0, meta.Columns.Count).Where(p => !Equals(tracked.Original[p], meta.Columns[p].Get(tracked.Entity)));
        }

        private Dictionary<object, Tracked> Identity(Type type)
        {
            Dictionary<object, Tracked> map;
            if (!_identity.TryGetValue(type, out map))
            {
                _identity[type] = map = new Dictionary<object, Tracked>();
            }
            return map;
        }

        private Tracked Find(object entity)
        {
            var meta = MetaTable.Get(entity.GetType());
            Tracked tracked;
            return meta.Key != null && Identity(entity.GetType()).TryGetValue(meta.Key.Get(entity) ?? DBNull.Value, out tracked) && tracked.Entity == entity
                ? tracked
                : Identity(entity.GetType()).Values.FirstOrDefault(p => p.Entity == entity);
        }

        private void Track(object entity)
        {
            var meta = MetaTable.Get(entity.GetType());
            var old = Find(entity);
            if (old != null)
            {
                Identity(entity.GetType()).Remove(old.Original[meta.Columns.IndexOf(meta.Key)]);
            }
            Identity(entity.GetType())[meta.Key.Get(entity)] = new Tracked { Entity = entity, Original = meta.Snapshot(entity) };
        }

        private TResult WithConnection<TResult>(Func<TResult> work)
        {
            var opened = _connection.State == ConnectionState.Closed;
            if (opened)
            {
                _connection.Open();
            }
            try
            {
                return work();
            }
            finally
            {
                if (opened)
                {
                    _connection.Close();
                }
            }
        }

        private static string Placeholders(string sql, object[] parameters)
        {
            return parameters == null || parameters.Length == 0 ? sql : Regex.Replace(sql, @"\{(\d+)\}", "@p$1");
        }

        private IDbCommand Command(IDbTransaction transaction, string sql, params object[] values)
        {
            var command = _connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            for (int i = 0; values != null && i < values.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        private void Execute(IDbTransaction transaction, string sql, params object[] values)
        {
            using (var command = Command(transaction, sql, values))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Each row's mapped columns converted to the members' types; a column the query
        /// did not select is left at the member's default.</summary>
        private static List<object[]> Rows(MetaTable meta, IDbCommand command)
        {
            var rows = new List<object[]>();
            using (command)
            using (var reader = command.ExecuteReader())
            {
                var ordinals = meta.Columns.Select(p => Enumerable.Range(0, reader.FieldCount)
                    .Where(i => string.Equals(reader.GetName(i), p.Name, StringComparison.OrdinalIgnoreCase))
                    .DefaultIfEmpty(-1).First()).ToArray();
                while (reader.Read())
                {
                    rows.Add(meta.Columns.Select((p, i) => p.ToClr(ordinals[i] < 0 ? null : reader.GetValue(ordinals[i]))).ToArray());
                }
            }
            return rows;
        }

        private IList Read(Type type, IDbCommand command)
        {
            var meta = MetaTable.Get(type);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            var key = meta.Key == null ? -1 : meta.Columns.IndexOf(meta.Key);
            foreach (var row in Rows(meta, command))
            {
                Tracked tracked;
                if (key >= 0 && row[key] != null && Identity(type).TryGetValue(row[key], out tracked))
                {
                    list.Add(tracked.Entity);
                    continue;
                }
                var entity = Activator.CreateInstance(type, true);
                for (int i = 0; i < row.Length; i++)
                {
                    meta.Columns[i].Set(entity, row[i]);
                }
                foreach (var reference in meta.References)
                {
                    var value = reference.ThisKey == null ? null : reference.ThisKey.Get(entity);
                    if (value != null)
                    {
                        var source = typeof(DataContext).GetMethod("Related", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                            .MakeGenericMethod(reference.OtherType).Invoke(this, new[] { reference.OtherKey, value });
                        reference.Storage.SetValue(entity, Activator.CreateInstance(reference.Storage.FieldType, source));
                    }
                }
                if (key >= 0)
                {
                    Identity(type)[row[key]] = new Tracked { Entity = entity, Original = row };
                }
                list.Add(entity);
            }
            return list;
        }

        /// <summary>The rows an association points at, read when the reference is first used.</summary>
        private IEnumerable<TOther> Related<TOther>(string otherKey, object value) where TOther : class
        {
            var meta = MetaTable.Get(typeof(TOther));
            var sql = SelectSql(meta) + " WHERE " + Quote(meta.ColumnOf(otherKey).Name) + " = @p0";
            foreach (TOther entity in WithConnection(() => Read(typeof(TOther), Command(null, sql, value))))
            {
                yield return entity;
            }
        }
    }
}
