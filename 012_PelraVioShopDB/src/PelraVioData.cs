/*
 * Wraps a DbLinq DataContext over a local SQLite file, and turns marked submits into rows of a
 * dirty-data table that record which resource entity changed and how, so other code can sync them.
 * Physical deletes are refused on marked submits; entities queued through DeleteOnSubmit are
 * soft-deleted by setting their Deleted flag at submit time instead. A static registry, built once
 * under a lock, maps table names to entity types. It is used both to create the schema from each
 * entity's DDL and to resolve a dirty row back into its entity. Static helpers open a short-lived
 * context per call for config values, lookups, inserts, updates and soft deletes, and report
 * outcomes as result objects. Other static methods drive a REST service: they create or reuse an
 * album, attach photos, request an application build, record it locally and text its download
 * link.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using PelraVio.SDK;
using System.Data.Linq;
using DbLinq.Data.Linq;
using PelraVio.SDK.RemoteModels;
using Mivinex.Resources;
using System.Collections.Generic;
using PelraVio.SDK.Models;
using Mivinex.Models.GeneralArguments;
using System.Linq.Expressions;
using System.Data;
using DbLinq.Data;
using Mivinex.Serializable;
using System.IO;

namespace PelraVio.Shop.DB
{    

    public class PelraVioData : DbLinq.Data.Linq.DataContext
    {
        /// <summary>
        /// Signature for listeners told about each new dirty row, receiving the changed entity and
        /// the row that describes the change.
        /// </summary>
        public delegate void DataChangedHandler(IResourceEntity entity, DbSysDirtyData dirtyData);
        /// <summary>
        /// Static, so one subscription hears changes from every context instance. markDirtyData
        /// raises it before base.SubmitChanges runs, so a handler can see a dirty row that is not
        /// yet saved and that a failed submit never saves.
        /// </summary>
        public static event DataChangedHandler DataChanged;
        /// <summary>
        /// Lets other code in the assembly raise DataChanged; the null check keeps a raise with no
        /// subscribers from throwing.
        /// </summary>
        internal static void RaiseDataChanged(IResourceEntity entity, DbSysDirtyData dirtyData)
        {
            if (DataChanged != null)
            {
                DataChanged(entity, dirtyData);
            }
        }
        /// <summary>
        /// Guards only the first creation of the soft-delete queue, not later adds or reads.
        /// </summary>
        private readonly object _Deletes_lock = new object();
        /// <summary>
        /// Entities queued for soft delete in this context, created lazily and emptied after a
        /// successful submit.
        /// </summary>
        private volatile IList<IDBEntity> _Deletes = null;

        /// <summary>
        /// Double-checked creation: the unlocked null test skips the lock once the list exists, and
        /// the second test inside the lock stops two threads from each creating a list.
        /// </summary>
        private IList<IDBEntity> Deletes
        {
            get
            {
                if (_Deletes == null)
                {
                    lock (_Deletes_lock)
                    {
                        if (_Deletes == null)
                        {
                            _Deletes = new List<IDBEntity>();
                        }
                    }
                }
                return _Deletes;
            }
        }

        /// <summary>
        /// Queues a soft delete: the row stays in the database, and the next SubmitChanges sets its
        /// Deleted flag and, when marked, records a DeletedNormal dirty row.
        /// </summary>
        public void DeleteOnSubmit(IDBEntity entity)
        {
            Deletes.Add(entity);
        }

        /// <summary>
        /// Each table property returns this context's table for one entity type; queries through
        /// these see soft-deleted rows too, unlike GetQuery.
        /// </summary>
        public global::DbLinq.Data.Linq.Table<DbsYsConfig> DbsYsConfig
        {
            get
            {
                return this.GetTable<DbsYsConfig>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbSysDirtyData> DbSysDirtyData
        {
            get
            {
                return this.GetTable<DbSysDirtyData>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbCustomer> DbCustomer
        {
            get
            {
                return this.GetTable<DbCustomer>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbApp> DbApp
        {
            get
            {
                return this.GetTable<DbApp>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbPhoto> DbPhoto
        {
            get
            {
                return this.GetTable<DbPhoto>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbShop> DbShop
        {
            get
            {
                return this.GetTable<DbShop>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbShopAlbum> DbShopAlbum
        {
            get
            {
                return this.GetTable<DbShopAlbum>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbShopPhoto> DbShopPhoto
        {
            get
            {
                return this.GetTable<DbShopPhoto>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbShopSeries> DbShopSeries
        {
            get
            {
                return this.GetTable<DbShopSeries>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbShopActivity> DbShopActivity
        {
            get
            {
                return this.GetTable<DbShopActivity>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbAlbum> DbAlbum
        {
            get
            {
                return this.GetTable<DbAlbum>();
            }
        }

        public global::DbLinq.Data.Linq.Table<DbShopMusic> DbShopMusic
        {
            get
            {
                return this.GetTable<DbShopMusic>();
            }
        }

        #region 重写数据窗体初始化

        public PelraVioData(string connectionString)
            : base(connectionString)
        { }

        public PelraVioData(string connection, System.Data.Linq.Mapping.MappingSource mappingSource)
            : base(connection, mappingSource)
        { }

        public PelraVioData(IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource)
            : base(connection, mappingSource)
        { }

        /// <summary>
        /// With only a connection, the SQLite vendor is chosen as the SQL dialect, which is the
        /// path CreateDB takes.
        /// </summary>
        public PelraVioData(IDbConnection connection)
            : base(connection, new DbLinq.Sqlite.SqliteVendor())
        { }

        public PelraVioData(IDbConnection connection, DbLinq.Vendor.IVendor sqlDialect)
            : base(connection, sqlDialect)
        { }

        public PelraVioData(IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource, DbLinq.Vendor.IVendor sqlDialect)
            : base(connection, mappingSource, sqlDialect)
        { }

        /// <summary>
        /// Every call opens a new connection from the shared connection string, and the caller owns
        /// disposal of the returned context.
        /// </summary>
        public static PelraVioData CreateDB()
        {
            return new PelraVioData(new SQLiteConnection(_connectionString));
        }
        #endregion

        /// <summary>
        /// Upserts one config row by key. A passed-in context is left open for the caller; one
        /// created here is disposed after the submit.
        /// </summary>
        public static void SaveConfig(string key, object value, PelraVioData db = null)
        {
            bool isNeedDispose = db == null;
            if (isNeedDispose)
            {
                db = CreateDB();
            }
            // SingleOrDefault throws if two rows share the key, so keys are expected to be unique.
            var config = db.DbsYsConfig.SingleOrDefault(p => p.Key == key);
            if (config == null)
            {
                config = new DbsYsConfig() { Key = key };
                db.DbsYsConfig.InsertOnSubmit(config);
            }
            // The value is stored as its ToString text, so a null value throws here before
            // anything is submitted.
            config.Value = value.ToString();
            // Unmarked submit, so config writes never produce dirty rows.
            db.SubmitChanges(false);
            if (isNeedDispose)
            {
                db.Dispose();
            }
        }

        /// <summary>
        /// Reads the text stored for key and converts it: a stored "42" read as int returns 42, a
        /// missing key returns default(T), and text that cannot convert makes ChangeType throw.
        /// </summary>
        public static T GetConfigValue<T>(string key)
        {
            using (var db = CreateDB())
            {
                var value = db.DbsYsConfig.Where(p => p.Key == key).Select(p => p.Value).SingleOrDefault();
                if (value != null)
                {
                    return (T)Convert.ChangeType(value, typeof(T));
                }
                return default(T);
            }
        }

        /// <summary>
        /// Resolves a dirty row to its entity. The row's Table name selects the entity type from
        /// the registry, a Where query on the ID is built for that type, translated to SQL text and
        /// run, and the single match is returned, or null when none is found.
        /// </summary>
        public static IResourceEntity GetEntity(PelraVioData db, DbSysDirtyData dirtyData)
        {
            // The indexer throws if the dirty row names a table that was never registered.
            var type = DBTables[dirtyData.Table];
            var table = db.GetTable(type);
            Expression<Func<IResourceEntity, string>> idPredicate = p => p.ID;
            ParameterExpression pe = Expression.Parameter(type, "p");
            var dataID = Expression.Constant(dirtyData.DataID);
            //{ p=>p.ID == dirtyData.DataID}
            var equalExp = Expression.Equal(idPredicate.Body, dataID);
            Expression lambdaExp = Expression.Lambda(equalExp, pe);
            // Builds a call to Queryable.Where for the runtime type, because the generic Where
            // cannot be called when the type is only known as a Type value.
            MethodCallExpression result = Expression.Call(typeof(Queryable), "Where", new Type[] { type }, Expression.Constant(table), lambdaExp);
            IQueryable queryable = table.AsQueryable().Provider.CreateQuery(result);
            // The query is used only to obtain its SQL text, which ExecuteQuery then runs to
            // materialize objects of the runtime type.
            var command = db.GetIDbCommand(queryable);
            var list = db.ExecuteQuery(type, command.CommandText, null);
            return list.OfType<IResourceEntity>().SingleOrDefault();
        }

        /// <summary>
        /// Default submit is marked, so ordinary saves always go through dirty-row bookkeeping.
        /// </summary>
        public void SubmitChanges()
        {
            SubmitChanges(true);
        }
        /// <summary>
        /// 可以标记为0 在导入远程数据的时候使用,防止又被同步回去了
        /// </summary>
        /// <param name="mark"></param>
        public void SubmitChanges(bool mark)
        {
            // Held outside the try so the catch block can log the pending change set.
            DbLinq.Data.Linq.ChangeSet changes = null;
            try
            {
                if (mark)
                {
                    // Read before markDirtyData runs, so a dirty-row delete queued by
                    // markDirtyData is not part of this check.
                    changes = this.GetChangeSet();
                    if (changes.Deletes.Count > 0)
                    {
                        throw new Exception("业务模式下不允许物理删除");
                    }
                    if (changes.Inserts.Count > 0)
                    {
                        // Only entities implementing IResourceEntity are tracked; other inserted
                        // objects are saved without dirty rows.
                        this.markDirtyData(changes.Inserts.Where(p => p is IResourceEntity).Select(p => p as IResourceEntity).ToList(), DataStatus.InsertNormal);
                    }
                    if (changes.Updates.Count > 0)
                    {
                        this.markDirtyData(changes.Updates.Where(p => p is IResourceEntity).Select(p => p as IResourceEntity).ToList(), DataStatus.UpdateNormal);
                    }
                    if (Deletes.Count > 0)
                    {
                        // Soft deletes come from this context's queue, not the change set, because
                        // the change set holds only physical deletes.
                        this.markDirtyData(Deletes.Where(p => p is IResourceEntity).Select(p => p as IResourceEntity).ToList(), DataStatus.DeletedNormal);
                    }
                }
                // Runs on both marked and unmarked submits, so soft deletes always take effect
                // even when no dirty row is written.
                foreach (IDBEntity entity in this.Deletes)
                {
                    entity.Deleted = true;
                }
                // Flag changes made above and in markDirtyData are persisted in this one submit
                // together with the new dirty rows.
                base.SubmitChanges();
                // Cleared only after the base submit succeeds; on failure the queue is kept and a
                // later submit retries it.
                this.Deletes.Clear();
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Fatal(ex);
                if (changes != null)
                {
                    try
                    {
                        // Serializing the change set can itself fail, so that failure is logged
                        // separately and does not hide the original one.
                        SoftEnv.Logger.Fatal(JsonHelper.Serialize(changes));
                    }
                    catch (Exception ex2)
                    {
                        SoftEnv.Logger.Error(ex2);
                    }
                }
                // A marked submit reports the failure to its caller, which turns it into a failed
                // result or logs it. An unmarked one stores data taken from the server, mostly on
                // the sync workers, which have no handler, so it is only logged.
                if (mark)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Dirty-row state rules. Rows in sys tables are never logged, so dirty rows do not log
        /// themselves. Once an entity is DeletedNormal, any further mark throws. Deleting an entity
        /// that is still InsertNormal drops its pending dirty row, because it never reached the
        /// server. An insert is accepted for a new entity (no status yet) or one already InsertNormal.
        /// Updating an inserted or updated entity adds no new row. A throw here aborts the whole
        /// submit, because base.SubmitChanges is never reached.
        /// </summary>
        private void markDirtyData(IList<IResourceEntity> list, DataStatus dataStatus)
        {
            foreach (var entityItem in list)
            {
                // Copied into a local so the query lambda below captures this item instead of the
                // loop variable.
                var entity = entityItem;
                var dirtyData =
                    this.DbSysDirtyData.SingleOrDefault(p => p.DataID == entity.ID);
                // Table name is looked up before the sys-table test; an unregistered entity type
                // makes that lookup throw.
                var tableName = this._getTableName(entity);
                if (!this._isSysTable(tableName))
                {
                    #region 条件判断
                    // An upload already running for this entity is cancelled, then the usual state
                    // checks below still apply.
                    if (entity._SyncStatus == SyncStatus.Doing)
                    {
                        PelraVioSync.CancelUploadDirtyData(entity);
                        SoftEnv.Logger.Info(string.Format("想要更新的数据正在同步中,来自表：{0},ID:{1},操作:{2}", tableName, entity.ID, dataStatus));
                    }
                    if (entity._DataStatus == DataStatus.DeletedNormal)
                    {
                        var ex = new Exception(string.Format("数据不能在删除后再次标记其他状态,来自表：{0},ID:{1},操作:{2}", tableName, entity.ID, dataStatus));
                        SoftEnv.Logger.Fatal(ex);
                        throw ex;
                    }
                    if (dataStatus == DataStatus.DeletedNormal)
                    {
                        if (entity._DataStatus == DataStatus.InsertNormal)
                        {
                            SoftEnv.Logger.Info(string.Format("新数据删除后不需要标识为脏数据并进行同步,来自表：{0},ID:{1},操作:{2}", tableName, entity.ID, dataStatus));
                            // The entity is flagged locally as deleted with no sync pending, and
                            // the loop moves on without adding a dirty row.
                            entity._DataStatus = DataStatus.DeletedNormal;
                            entity._SyncStatus = SyncStatus.Default;
                            if (dirtyData != null)
                            {
                                // This queues a physical delete of the dirty row on the table,
                                // which the change-set check in SubmitChanges does not see because
                                // that set was read earlier.
                                this.DbSysDirtyData.DeleteOnSubmit(dirtyData);
                            }
                            continue;
                        }
                    }
                    else if (dataStatus == DataStatus.InsertNormal)
                    {
                        // Invalid is the status this check accepts as not yet set; any other
                        // status except InsertNormal means the row already exists and the insert
                        // is rejected.
                        if (entity._DataStatus != DataStatus.InsertNormal && entity._DataStatus != DataStatus.Invalid)
                        {
                            var ex = new Exception(string.Format("已存在的数据不能设置为新数据,来自表：{0},ID:{1},操作:{2}", tableName, entity.ID, dataStatus));
                            SoftEnv.Logger.Fatal(ex);
                            throw ex;
                        }
                    }
                    else if (dataStatus == DataStatus.UpdateNormal)
                    {
                        // Example: an entity inserted and then edited before upload stays
                        // InsertNormal, so the server still receives one insert carrying the
                        // latest values.
                        if (entity._DataStatus == DataStatus.UpdateNormal || entity._DataStatus == DataStatus.InsertNormal)
                        {
                            //更新状态下,新数据或更新过的数据不必修改标识
                            SoftEnv.Logger.Info(string.Format("更新状态下,新数据或更新过的数据不必修改标识,来自表：{0},ID:{1},操作:{2}", tableName, entity.ID, dataStatus));
                            if (dirtyData != null)
                            {
                                // Resetting TryCount to zero restarts the retry count for the
                                // pending dirty row.
                                dirtyData.TryCount = 0;
                            }
                            continue;
                        }
                    }
                    #endregion
                    // Reached for a first insert, an update of a synced entity, or a delete of a
                    // non-new entity; status and sync flag are set on the entity itself.
                    entity._DataStatus = dataStatus;
                    entity._SyncStatus = SyncStatus.UnSync;
                    // Each accepted change gets its own dirty row with a fresh ID and a timestamp
                    // from local time.
                    var newDirtyData = new DbSysDirtyData()
                    {
                        ID = PelraVioData.GenerateNewId(),
                        DataID = entity.ID,
                        Table = tableName,
                        TryCount = 0,
                        TimeTick = DateTime.Now
                    };
                    SoftEnv.Logger.Debug(string.Format("添加脏数据,来自表：{0},ID:{1},操作:{2}", tableName, entity.ID, dataStatus));
                    this.DbSysDirtyData.InsertOnSubmit(newDirtyData);
                    if (DataChanged != null)
                    {
                        DataChanged(entity, newDirtyData);
                    }
                }
            }
        }
        /// <summary>
        /// Takes the part after the last dot, lowercased, and tests for the prefix; "x.DbSysFoo"
        /// gives "dbsysfoo" and counts as a sys table.
        /// </summary>
        private bool _isSysTable(string tableName)
        {
            var name = tableName.ToLower().Split('.').Last();
            return name.StartsWith("dbsys");
        }
        /// <summary>
        /// Reverse lookup by the entity's exact runtime type; Single throws if that type is not
        /// registered, for example a subclass of a registered type.
        /// </summary>
        private string _getTableName(IDBEntity entity)
        {
            return DBTables.Select(p => p).Where(p => p.Value == entity.GetType()).Select(p => p.Key).Single();
        }
        /// <summary>
        /// Lazily builds the registry on first read; the table name key is the Name from the type's
        /// TableAttribute.
        /// </summary>
        private static Dictionary<string, Type> DBTables
        {
            get
            {
                if (_dbTables == null)
                {
                    _loadTables();
                }
                return _dbTables;
            }
        }
        /// <summary>
        /// Same lazy build as DBTables; both dictionaries are filled together by _loadTables.
        /// </summary>
        private static Dictionary<Type, EntityAttribute> DBEntitys
        {
            get
            {
                if (_dbEntitys == null)
                {
                    _loadTables();
                }
                return _dbEntitys;
            }
        }
        private static volatile Dictionary<string, Type> _dbTables = null;
        private static volatile Dictionary<Type, EntityAttribute> _dbEntitys = null;
        /// <summary>
        /// Each type must carry exactly one EntityAttribute and one TableAttribute, or Single
        /// throws; a repeated type or table name makes Add throw.
        /// </summary>
        private static void _addDBTable<T>()
        {
            var type = typeof(T);
            EntityAttribute attr = (EntityAttribute)type.GetCustomAttributes(typeof(EntityAttribute), false).Single();
            // Goes through the properties, which is safe here because _loadTables assigns both
            // fields before calling this, so no second load starts.
            DBEntitys.Add(type, attr);
            System.Data.Linq.Mapping.TableAttribute tableAttr = (System.Data.Linq.Mapping.TableAttribute)type.GetCustomAttributes(typeof(System.Data.Linq.Mapping.TableAttribute), false).Single();
            DBTables.Add(tableAttr.Name, type);
        }
        private static readonly object lockObj = new object();
        /// <summary>
        /// Rechecks inside the lock so concurrent first readers build the registry once; the lock
        /// is re-entrant, so nested property reads on the same thread cannot deadlock.
        /// </summary>
        private static void _loadTables()
        {
            lock (lockObj)
            {
                if (_dbTables == null || _dbEntitys == null)
                {
                    _dbTables = new Dictionary<string, Type>();
                    _dbEntitys = new Dictionary<Type, EntityAttribute>();
                    //==============system
                    _addDBTable<DbsYsConfig>();
                    _addDBTable<DbSysDirtyData>();
                    //==============基础信息
                    _addDBTable<DbCustomer>();
                    _addDBTable<DbApp>();
                    _addDBTable<DbPhoto>();
                    //==============商城信息
                    _addDBTable<DbShop>();
                    _addDBTable<DbShopAlbum>();
                    _addDBTable<DbShopPhoto>();
                    _addDBTable<DbShopSeries>();
                    _addDBTable<DbShopActivity>();
                    _addDBTable<DbAlbum>();
                    _addDBTable<DbShopMusic>();
                }
            }
        }
        /// <summary>
        /// Creates the schema only when the database file is absent; an existing file is left
        /// untouched.
        /// </summary>
        public void EnsureDatabase()
        {
            // Same path pieces as the connection string, joined by plain concatenation, so
            // BaseDirectory must end with a separator.
            var file = SoftEnv.BaseDirectory + SoftEnv.DBFile;
            if (!File.Exists(file))
            {
                _createDatabase();
            }
        }
        #region SQLite3数据库专属方法
        #region Static
        /// <summary>
        /// Initialized when the type is first used, so SoftEnv's directory and file must be set
        /// before that. FailIfMissing=false lets the first open create the file, and foreign keys
        /// are switched off.
        /// </summary>
        private static string _connectionString = string.Format("data source={0}{1};Pooling=true;FailIfMissing=false;Foreign Keys=False;", SoftEnv.BaseDirectory, SoftEnv.DBFile);

        #endregion
        /// <summary>
        /// Runs every registered entity's DDL and then every entity's initial data as one batch in
        /// one transaction.
        /// </summary>
        public void _createDatabase()
        {
            var dropSql = new System.Text.StringBuilder();
            var insertDataSql = new System.Text.StringBuilder();
            foreach(var item in DBEntitys)
            {
                dropSql.Append(item.Value.DDL);
                // A semicolon follows every piece, even an empty one, so statements stay separated
                // in the combined batch.
                dropSql.AppendLine(";");
                insertDataSql.Append(item.Value.InitData);
                insertDataSql.AppendLine(";");
            }
            //写入数据
            dropSql.AppendLine(insertDataSql.ToString());
            using (var connection = new SQLiteConnection(_connectionString))
            {
                connection.Open();
                var tran = connection.BeginTransaction();
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = dropSql.ToString();//执行语句
                        command.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // On any failure the whole batch is rolled back and reported through
                    // SoftEnv.Error; the exception does not reach the caller, so the database file
                    // can remain with no tables.
                    tran.Rollback();
                   SoftEnv.Error(ex);// 异常处理
                }
                finally
                {
                    connection.Close();                    
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads through GetTable rather than GetQuery, so soft-deleted rows are returned too;
        /// Single throws if the ID is absent.
        /// </summary>
        public static IResult<T> SelectByID<T>(string id) where T : class, IDBEntity
        {
            using (PelraVioData db = PelraVioData.CreateDB())
            {
                var dbData = db.GetTable<T>().Single(p => p.ID == id);
                if (dbData == null)
                {
                    return Result<T>.CreateFailedResult("获取数据失败,数据库中不存在此数据");
                }
                return new Result<T>() { success = true, data = dbData };
            }
        }
        /// <summary>
        /// Base query for most reads: soft-deleted rows are filtered out in SQL.
        /// </summary>
        public IQueryable<T> GetQuery<T>() where T : class, IDBEntity
        {
            return this.GetTable<T>().Where(p => !p.Deleted);
        }
        /// <summary>
        /// Non-generic form of GetQuery for a type known only at runtime; entities implementing
        /// IDBEntity get the Deleted filter, other types get the bare table.
        /// </summary>
        public IQueryable GetQuery(Type entityType)
        {
            var table = this.GetTable(entityType);
            if (entityType.GetInterfaces().Where(p => p == typeof(IDBEntity)).Count() > 0)
            {
                Expression<Func<IDBEntity, bool>> idPredicate = p => p.Deleted;
                ParameterExpression pe = Expression.Parameter(entityType, "p");
                var boolValue = Expression.Constant(false);
                //{ p=>p.Deleted == false}
                var equalExp = Expression.Equal(idPredicate.Body, boolValue);
                Expression lambdaExp = Expression.Lambda(equalExp, pe);
                MethodCallExpression result = Expression.Call(typeof(Queryable), "Where", new Type[] { entityType }, Expression.Constant(table), lambdaExp);
                IQueryable queryable = table.AsQueryable().Provider.CreateQuery(result);
                var command = this.GetIDbCommand(queryable);
                // Rows are loaded immediately; the returned queryable wraps that list in memory,
                // so further operators on it run in memory, not as SQL.
                var list = this.ExecuteQuery(entityType, command.CommandText, null);
                return list.AsQueryable();
            }
            else
            {
                return this.GetTable(entityType);
            }
        }
        /// <summary>
        /// Materializes inside the using block so the result stays usable after the context is
        /// disposed.
        /// </summary>
        public static IQueryable<T> SelectAll<T>(APager pager = null, Func<IQueryable<T>, IQueryable<T>> func = null) where T : class, IDBEntity
        {
            using (PelraVioData db = PelraVioData.CreateDB())
            {
                return SelectAll(db, pager, func).ToList().AsQueryable();
            }
        }

        /// <summary>
        /// func runs before paging, so its filters and ordering decide the page. For example, skip
        /// 20 and limit 10 after ordering returns rows 21 to 30.
        /// </summary>
        public static IQueryable<T> SelectAll<T>(PelraVioData db, APager pager = null, Func<IQueryable<T>, IQueryable<T>> func = null) where T : class, IDBEntity
        {
            var query = db.GetQuery<T>();
            if (func != null)
            {
                query = func(query);
            }
            if (pager != null)
            {
                query = query.Skip(pager.skip).Take(pager.limit);
            }
            return query;
        }

        /// <summary>
        /// Soft-deletes one row and returns a success result; any failure, including an ID that is
        /// absent or already deleted, is logged and returns a failed result.
        /// </summary>
        public static IResult<bool> DeleteByID<T>(string id) where T : class, IDBEntity
        {
            using (PelraVioData db = PelraVioData.CreateDB())
            {
                try
                {
                    // 切记： Deleted需要置为True 操作才是正常的
                    var entity = db.GetQuery<T>().Single(p => p.ID == id);
                    if (entity != null)
                    {
                        // Uses this context's soft-delete queue, not the table's physical delete,
                        // which a marked submit would reject.
                        db.DeleteOnSubmit(entity);
                        db.SubmitChanges();
                    }
                    return Result<bool>.CreateSuccessResult(true);
                }
                catch (Exception ex)
                {
                    SoftEnv.Error(ex);
                    return Result<bool>.CreateFailedResult(false);
                }
            }
        }

        /// <summary>
        /// ID is set before func runs, so func can read or replace it. Only IResourceEntity types
        /// get a dirty row.
        /// </summary>
        public static IResult<T> Insert<T>(Action<T> func) where T : class, IDBEntity, new()
        {
            if (func == null)
            {
                return Result<T>.CreateFailedResult("func不能为空");
            }
            // Requires a parameterless constructor; func runs outside the try, so an exception it
            // throws reaches the caller.
            T entity = new T();
            entity.ID = GenerateNewId();
            func(entity);
            using (var db = PelraVioData.CreateDB())
            {
                try
                {
                    db.GetTable<T>().InsertOnSubmit(entity);
                    // Marked submit: a resource entity gets an InsertNormal dirty row in the same
                    // transaction as its insert.
                    db.SubmitChanges();
                    return Result<T>.CreateSuccessResult(entity);
                }
                catch (Exception ex)
                {
                    SoftEnv.Error(ex);
                    return Result<T>.CreateFailedResult("数据库错误,插入失败");
                }
            }
        }

        /// <summary>
        /// A MongoDB ObjectId rendered as its 24-character hexadecimal string, used as the key for
        /// entities and dirty rows.
        /// </summary>
        public static string GenerateNewId()
        {
            return MongoDB.Bson.BsonObjectId.GenerateNewId().ToString();
        }

        /// <summary>
        /// Loads the row by ID, lets func change it, and saves with a marked submit so the change
        /// tracker yields an UpdateNormal dirty row; a missing ID or a throwing func fails before
        /// the try and reaches the caller.
        /// </summary>
        public static IResult<T> Update<T>(string id, Action<T> func) where T : class, IDBEntity
        {
            if (func == null)
            {
                return Result<T>.CreateFailedResult("func不能为空");
            }
            using (var db = PelraVioData.CreateDB())
            {
                var table = db.GetTable<T>();
                // Reads the raw table, so a soft-deleted row can still be changed here;
                // markDirtyData then throws, and the catch turns it into a failed result.
                var dbData = table.Single(p => p.ID == id);
                func(dbData);
                try
                {
                    db.SubmitChanges();
                    return Result<T>.CreateSuccessResult(dbData);
                }
                catch (Exception ex)
                {
                    SoftEnv.Error(ex);
                    return Result<T>.CreateFailedResult("数据库错误,修改失败");
                }
            }
        }


        /// <summary>
        /// Queues the object for insertion into its own table again.
        /// </summary>
        private void CancelDelete(object entity)
        {
            this.GetTable(entity.GetType()).InsertOnSubmit(entity);
        }
        private void CancelInsert(object entity)
        {
            // Queues a physical delete on the table; a marked submit refuses any change set
            // containing one, so only an unmarked submit carries it.
            this.GetTable(entity.GetType()).DeleteOnSubmit(entity);
        }
        private void CancelUpdate(object entity)
        {
            // Reloads the object from the database, overwriting its in-memory values.
            this.Refresh(System.Data.Linq.RefreshMode.OverwriteCurrentValues, entity);
        }

        /// <summary>
        /// Builds a phone application for a customer's photos: finds or creates the customer's
        /// non-video album locally and remotely, links the chosen photos to it, asks the server to
        /// build the application, then records it locally. Every failure is returned as a failed
        /// result rather than thrown.
        /// </summary>
        public static Result<MAPP> BuildAppAndSendToMobile(PelraVioData db, RCustomerAlbum model, string[] photoIDArr, bool isAutoSend)
        {
            SoftEnv.Logger.Debug("创建APP开始>>>>>");
            try
            {
                DbAlbum NewSystemPhotoAlbum = null;
                IResult localResult = null;
                var request = Remote.PelraVioRemote.GetShopClientRestRequest();

                request.AddUrlSegment("customer_id", model.customer_id);
                // The query asks the server only for albums whose video field is not true.
                request.AddParameter("query", "{\"video\": {\"$ne\": true}}");
                var responseModel = request.GET<MAlbum[]>("/customer/{customer_id}/album");

                // Sorting does not stop SingleOrDefault from throwing when the customer has more
                // than one local non-video album; the catch then returns the second error result.
                NewSystemPhotoAlbum = db.DbAlbum.Where(p => p.CustomerID == model.customer_id && p.Video == false).OrderBy(p => p.ID).SingleOrDefault();

                if (!responseModel.success)
                {
                    SoftEnv.Logger.Error(responseModel.msg);
                    return Result<MAPP>.CreateFailedResult(responseModel.msg);
                }
                else if (responseModel.data != null && responseModel.data.Count() > 0)
                {
                    //判断相册名称是否修改 如果修改了 就服务器相册的名字
                    if (!String.IsNullOrEmpty(model.name) && !model.name.Equals(responseModel.data[0].name))
                    {
                        request = Remote.PelraVioRemote.GetShopClientRestRequest();
                        request.AddUrlSegment("customer_id", model.customer_id);
                        request.AddUrlSegment("album_id", responseModel.data[0]._id);
                        request.AddParameter("name", string.IsNullOrEmpty(model.name) ? "微相本" : model.name);
                        // The result of the rename request is not checked, so a failed rename does
                        // not stop the build.
                        var updateAlbum = request.PUT("/customer/{customer_id}/album/{album_id}");
                    }
                    if (NewSystemPhotoAlbum == null)
                    {
                        // This album object is only used for its ID and is not inserted locally.
                        // When a local album already exists, its own ID is used for the later
                        // requests instead of the server's.
                        NewSystemPhotoAlbum = new DbAlbum();
                        NewSystemPhotoAlbum.ID = responseModel.data[0]._id;
                        SoftEnv.Logger.Debug("1,服务器已经存在相册跳过创建本地相册的步骤");
                    }
                    localResult = new Result() { success = true };//服务器上面有数据，不需要向服务器发送创建相册请求和更改相册请求
                }
                else
                {
                    if (NewSystemPhotoAlbum == null)
                    {
                        NewSystemPhotoAlbum = new DbAlbum();
                        NewSystemPhotoAlbum.ID = PelraVioData.GenerateNewId();
                        // Regenerates the ID once if a local album already has it; the second
                        // value is not checked again.
                        if (db.DbAlbum.Where(p => p.ID == NewSystemPhotoAlbum.ID).ToArray().Length > 0)
                        {
                            NewSystemPhotoAlbum.ID = PelraVioData.GenerateNewId();
                        }
                        NewSystemPhotoAlbum.Name = model.name;
                        NewSystemPhotoAlbum.Description = model.description;
                        NewSystemPhotoAlbum.Size = model.size;
                        NewSystemPhotoAlbum.Total = model.total;
                        NewSystemPhotoAlbum.CustomerID = model.customer_id;
                        db.DbAlbum.InsertOnSubmit(NewSystemPhotoAlbum);
                        SoftEnv.Logger.Debug("为本地创建相册2");
                    }
                    SoftEnv.Logger.Debug("远程请求创建客相册");
                    // The server is asked to create the album only when it reported none, and its
                    // success decides whether the photo step runs.
                    localResult = NewSystemPhotoAlbum.RemoteInsert(request);
                }
                if (localResult.success)
                {
                    SoftEnv.Logger.Debug("修改照片的album属性");
                    //修改本地相册文字 没有添加同步
                    var listPhoto = db.DbPhoto.Where(p => photoIDArr.Contains(p.ID) && p.Video == false && p.Deleted == false);
                    foreach (var photo in listPhoto)
                    {
                        // A null field or the literal text "null" is reset to an empty string
                        // before the album ID is appended to the JSON array text.
                        if (photo.Album == null || photo.Album.Equals("null"))
                        {
                            photo.Album = "";
                        }
                        photo.Album = JsonHelper.AppendValueToJSONArrStr(photo.Album, NewSystemPhotoAlbum.ID);
                    }
                    // Unmarked, so these photo changes create no dirty rows; the server learns of
                    // them through the POST below.
                    db.SubmitChanges(false);

                    SoftEnv.Logger.Debug("远程请求修改照片");
                    request = Remote.PelraVioRemote.GetShopClientRestRequest();
                    request.AddUrlSegment("customer_id", model.customer_id);
                    request.AddUrlSegment("album_id", NewSystemPhotoAlbum.ID);
                    request.AddArray("photo", photoIDArr);
                    // The outcome of this request replaces localResult and gates the build request
                    // below.
                    localResult = request.POST("/customer/{customer_id}/album/{album_id}/photo");
                    if (SoftEnv.DebugModel == SoftEnv.EDebugModel.Debug)
                    {
                        if (localResult != null && localResult.content != null)
                        {
                            SoftEnv.Logger.Debug(localResult.content);
                        }
                    }
                }
                else
                {
                    return Result<MAPP>.CreateFailedResult("创建相册失败");
                }

                // Stays null when the photo request fails or the build request throws, which leads
                // to the first error result below.
                var appResult = (IResult<RCustomerAPP>)null;
                if (localResult.success)
                {
                    SoftEnv.Logger.Debug("提交生成应用请求");
                    request = Remote.PelraVioRemote.GetShopClientRestRequest();
                    request.AddUrlSegment("customer_id", model.customer_id);
                    request.AddUrlSegment("album_id", NewSystemPhotoAlbum.ID);
                    try
                    {
                        // With a music ID the build request goes to the music-specific application
                        // path; otherwise to the plain one.
                        if (model != null && String.IsNullOrEmpty(model.music_id) == false)
                        {
                            request.AddUrlSegment("music_id", model.music_id);
                            appResult = request.POST<RCustomerAPP>("/customer/{customer_id}/album/{album_id}/music/{music_id}/application");
                        }
                        else
                        {
                            appResult = request.POST<RCustomerAPP>("/customer/{customer_id}/album/{album_id}/application");
                        }
                        if (SoftEnv.DebugModel == SoftEnv.EDebugModel.Debug)
                        {
                            if (appResult != null && appResult.content != null)
                            {
                                SoftEnv.Logger.Debug(appResult.content);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Fatal("提交生成应用请求出错", ex);
                    }
                }
                if (appResult != null && appResult.success && appResult.data != null)
                {
                    //=======建立应用数据库表项
                    var newApp = new DbApp()
                    {
                        ID = GenerateNewId(),
                        Name = appResult.data.name,
                        CustomerID = model.customer_id
                    };
                    db.DbApp.InsertOnSubmit(newApp);

                    //=======建立用户应用表项 设置为已经建立
                    var customer = db.DbCustomer.Single(p => p.ID == model.customer_id);
                    customer.IsAutoBuild = false;
                    customer.IsBuildEd = true;
                    // Unmarked submit, so the new app row and customer flags are not queued for
                    // upload.
                    db.SubmitChanges(false);

                    //=======返回结果
                    var result = new MAPP()
                    {
                        _id = appResult.data.application,
                        name = newApp.Name,
                        download_sum = newApp.DownloadSum,
                        download_not = newApp.DownloadNot,
                        customer_id = newApp.CustomerID
                    };
                    return Result<MAPP>.CreateSuccessResult(result);
                }
                else
                {
                    SoftEnv.Logger.Error("生成应用错误1," +
                        "错误信息：" + (appResult != null ? appResult.msg : "无msg信息") +
                        "/" + (appResult != null ? appResult.errmsg : "无errmsg信息"));
                    return Result<MAPP>.CreateFailedResult("生成应用错误1");
                }
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Fatal("生成应用错误2,错误信息：", ex);
                return Result<MAPP>.CreateFailedResult("生成应用错误2");
            }
        }
        /// <summary>
        /// Same build flow as BuildAppAndSendToMobile, for the customer's video photos in an
        /// existing album identified by model._id; no album is created here.
        /// </summary>
        public static IResult<bool> BuildVMovie(PelraVioData db, RCustomerAlbum model, bool isAutoSend)
        {
            SoftEnv.Logger.Debug("创建微动像开始>>>>>");
            try
            {
                IResult localResult = null;
                var request = Remote.PelraVioRemote.GetShopClientRestRequest();

                SoftEnv.Logger.Debug("修改照片的album属性");
                //修改本地相册文字 没有添加同步
                var listPhoto = db.DbPhoto.Where(p => (p.Album.Contains(model._id) || p.AlbumID == model._id) && p.Deleted == false && p.Video.Value);
                foreach (var photo in listPhoto)
                {
                    photo.Album = JsonHelper.AppendValueToJSONArrStr(photo.Album, model._id);
                }
                // Unmarked, so the Album text change is saved locally without dirty rows.
                db.SubmitChanges(false);

                SoftEnv.Logger.Debug("远程请求修改照片");
                request = Remote.PelraVioRemote.GetShopClientRestRequest();
                request.AddUrlSegment("customer_id", model.customer_id);
                request.AddUrlSegment("album_id", model._id);
                request.AddArray("photo", listPhoto.Select(p => p.ID).ToArray());
                localResult = request.POST("/customer/{customer_id}/album/{album_id}/photo");
                if (SoftEnv.DebugModel == SoftEnv.EDebugModel.Debug)
                {
                    if (localResult != null && localResult.content != null)
                    {
                        SoftEnv.Logger.Debug(localResult.content);
                    }
                }

                var appResult = (IResult<RCustomerAPP>)null;
                if (localResult.success)
                {
                    SoftEnv.Logger.Debug("提交生成应用请求");
                    request = Remote.PelraVioRemote.GetShopClientRestRequest();
                    request.AddUrlSegment("customer_id", model.customer_id);
                    request.AddUrlSegment("album_id", model._id);
                    try
                    {
                        if (model != null && String.IsNullOrEmpty(model.music_id) == false)
                        {
                            request.AddUrlSegment("music_id", model.music_id);
                            appResult = request.POST<RCustomerAPP>("/customer/{customer_id}/album/{album_id}/music/{music_id}/application");
                        }
                        else
                        {
                            appResult = request.POST<RCustomerAPP>("/customer/{customer_id}/album/{album_id}/application");
                        }
                        if (SoftEnv.DebugModel == SoftEnv.EDebugModel.Debug)
                        {
                            if (appResult != null && appResult.content != null)
                            {
                                SoftEnv.Logger.Debug(appResult.content);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        SoftEnv.Logger.Fatal("提交生成应用请求出错");
                    }
                }
                else
                {
                    // Unlike BuildAppAndSendToMobile, a failed photo request returns immediately,
                    // before any build request.
                    return Result<bool>.CreateFailedResult("提交修改照片请求出错");
                }
                if (appResult != null && appResult.success && appResult.data != null)
                {
                    //=======建立应用数据库表项
                    var newApp = new DbApp()
                    {
                        ID = GenerateNewId(),
                        Name = appResult.data.name,
                        CustomerID = model.customer_id
                    };
                    db.DbApp.InsertOnSubmit(newApp);
                    // The album must exist locally, or Single throws and the second error result
                    // is returned.
                    var album = db.DbAlbum.Single(p => p.ID == model._id);
                    album.IsAutoBuild = false;
                    db.SubmitChanges(false);

                    //=======返回结果
                    return Result<bool>.CreateSuccessResult(true);
                }
                else
                {
                    SoftEnv.Logger.Error("生成应用错误1," +
                        "错误信息：" + (appResult != null ? appResult.msg : "无msg信息") +
                        "/" + (appResult != null ? appResult.errmsg : "无errmsg信息"));
                    return Result<bool>.CreateFailedResult("生成应用错误1");
                }
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Fatal("生成应用错误2,错误信息：" + ex.Message);
                return Result<bool>.CreateFailedResult("生成应用错误2");
            }
        }
        /// <summary>
        /// Chooses the message by customer type: Default sends two messages, one to each partner,
        /// and succeeds only if both do; Parent and Custom send one; any other type fails without
        /// sending.
        /// </summary>
        public static IResult<bool> SendMessage(MAPP app, MCustomer customer)
        {
            switch (customer.ctype)
            {
                case CUSTOMER_TYPE.Default:
                    // Both sends run even when the first fails, so one partner can receive a
                    // message while the call still reports failure.
                    var bR = SendAPPToBoyCustomer(app, customer);
                    var gR = SendAPPToGirlCustomer(app, customer);
                    if (bR.success && gR.success)
                    {
                        SoftEnv.Logger.Debug("应用发送成功");
                        return Result<bool>.CreateSuccessResult(true);
                    }
                    else
                    {
                        SoftEnv.Logger.Error("应用发送失败" + bR.msg + "|" + gR.msg);
                        return Result<bool>.CreateFailedResult("应用发送失败" + bR.msg + "|" + gR.msg);
                    }
                case CUSTOMER_TYPE.Parent:
                    {
                        var pR = SendAPPToParentCustomer(app, customer);
                        if (pR.success)
                        {
                            SoftEnv.Logger.Debug("应用发送成功");
                            return Result<bool>.CreateSuccessResult(true);
                        }
                        else
                        {
                            SoftEnv.Logger.Error("应用发送失败" + pR.msg);
                            return Result<bool>.CreateFailedResult("应用发送失败" + pR.msg);
                        }
                    }
                case CUSTOMER_TYPE.Custom:
                    var r = SendAPPToCustomer(app, customer);
                    if (r.success)
                    {
                        SoftEnv.Logger.Debug("应用发送成功");
                        return Result<bool>.CreateSuccessResult(true);
                    }
                    else
                    {
                        SoftEnv.Logger.Error("应用发送失败" + r.msg);
                        return Result<bool>.CreateFailedResult("应用发送失败" + r.msg);
                    }
                default:
                    return Result<bool>.CreateFailedResult("应用发送失败客户类型不符合");
            }
        }
        private static IResult<MSMS> SendAPPToCustomer(MAPP mAPP, MCustomer Customer)
        {
            // With album data the link is the download URL plus the album application's private
            // value; otherwise the resource URL plus "app/" and the application ID. The link is
            // shortened before it goes into the message.
            var linkUrl = mAPP.album != null ? SoftEnv.APPDownloadURL + mAPP.album.application.@private : SoftEnv.APPResourceURL + "app/" + mAPP._id;
            #region 发送手机短信
            var sms = new MSMS
            {
                action = "sendapp",
                mobile = new string[] { Customer.mobile },
                message = Customer.name + "：你好,这是你的专属写真微相本app,下载地址："
                    + URLHelper.GetShortUrl(linkUrl)
            };
            return SendMessageServices(sms);
            #endregion
        }
        private static IResult<MSMS> SendAPPToBoyCustomer(MAPP mAPP, MCustomer Customer)
        {
            var linkUrl = mAPP.album != null ? SoftEnv.APPDownloadURL + mAPP.album.application.@private : SoftEnv.APPResourceURL + "app/" + mAPP._id;
            #region 发送手机短信
            // Only one of the two numbers read here goes into this message.
            var bMobile = Customer.boy_mobile;
            var gMobile = Customer.girl_mobile;
            var bmsg = new MSMS
            {
                action = "sendapp",
                mobile = new string[] { bMobile },
                message = Customer.boy_name + "先生：你好,这是你与" + Customer.girl_name
                    + "女士的专属结婚微相本app--见证你们的爱情,下载地址："
                    + URLHelper.GetShortUrl(linkUrl)
            };
            return SendMessageServices(bmsg);
            #endregion
        }
        private static IResult<MSMS> SendAPPToGirlCustomer(MAPP mAPP, MCustomer Customer)
        {
            var linkUrl = mAPP.album != null ? SoftEnv.APPDownloadURL + mAPP.album.application.@private : SoftEnv.APPResourceURL + "app/" + mAPP._id;
            #region 发送手机短信
            var bMobile = Customer.boy_mobile;
            var gMobile = Customer.girl_mobile;
            var gmsg = new MSMS
            {
                action = "sendapp",
                mobile = new string[] { gMobile },
                message = Customer.girl_name + "女士：你好,这是你与" + Customer.boy_name
                    + "先生的专属结婚微相本app--见证你们的爱情,下载地址："
                    + URLHelper.GetShortUrl(linkUrl)
            };
            return SendMessageServices(gmsg);
            #endregion
        }
        private static IResult<MSMS> SendAPPToParentCustomer(MAPP mAPP, MCustomer Customer)
        {
            var linkUrl = mAPP.album != null ? SoftEnv.APPDownloadURL + mAPP.album.application.@private : SoftEnv.APPResourceURL + "app/" + mAPP._id;
            #region 发送手机短信
            // Text names the parent and the child and goes to the parent's number.
            var parent_name = Customer.parent_name;
            var parent_mobile = Customer.parent_mobile;
            var baby_name = Customer.baby_name;
            var gmsg = new MSMS
            {
                action = "sendapp",
                mobile = new string[] { parent_mobile },
                message = parent_name + "您好,这是你家宝贝"
                 + baby_name
                    + "的专属微相本手机app,下载地址："
                    + URLHelper.GetShortUrl(linkUrl)
            };
            return SendMessageServices(gmsg);
            #endregion
        }
        /// <summary>
        /// Posts one SMS request to the service. On success it returns the passed object, not data
        /// from the server; failures and exceptions come back as failed results that carry the
        /// message.
        /// </summary>
        public static IResult<MSMS> SendMessageServices(MSMS msms)
        {
            // The caller's object is changed: it gets a fresh ID before sending, whether or not
            // the send succeeds.
            msms._id = GenerateNewId();
            SoftEnv.Logger.Debug("短信发送开始>>>>>");
            try
            {
                IResult result = null;
                var request = Remote.PelraVioRemote.GetShopClientRestRequest();
                SoftEnv.Logger.Debug("远程请求发送短信");
                request.AddParameter("action", msms.action);
                request.AddArray("mobile", msms.mobile);
                request.AddParameter("message", msms.message);
                result = request.POST<MSMS>("/sms");
                if (result.success)
                {
                    SoftEnv.Logger.Debug("短信发送成功");
                    return Result<MSMS>.CreateSuccessResult(msms);
                }
                else
                {
                    SoftEnv.Logger.Error("短信发送失败" + result.msg);
                    return Result<MSMS>.CreateFailedResult("短信发送失败:" + result.msg);
                }
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Fatal("短信发送异常" + ex.Message);
                return Result<MSMS>.CreateFailedResult("短信发送出现异常：" + ex.Message);
            }
        }
    }
}
