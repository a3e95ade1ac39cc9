/*
 * Maps one row of the local db_photo table to an object that DbLinq can track, and sends that
 * photo to a REST resource under its customer. Each column property stores into its own private
 * field. Only when the value actually changes does it raise PropertyChanging before the write and
 * PropertyChanged after it. The DbCustomer association keeps the customer link two-way by editing
 * the customer's DbPhoto collection and the _customerID field together. RemoteInsert and
 * RemoteUpdate build POST and PUT requests from the same state the columns hold, using
 * GetResourcePath and GetID for the target address.
 */
using System;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using System.Data.Sql;
using DbLinq.Data.Linq;
using DbLinq.Vendor;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.ComponentModel;
using System.Data.Linq.Mapping;
namespace PelraVio.Shop.DB
{
    using Mivinex.Resources;
    using Mivinex.Net.Restful;
    using PelraVio.SDK.RemoteModels;

    /// <summary>
    /// The Entity attribute carries the DDL for the table, Table names it for DbLinq, and Resource
    /// gives the REST path template, whose {customer_id} placeholder matches the customer_id
    /// column. Column types and NOT NULL flags here need to stay in step with the DbType and
    /// CanBeNull values on the properties below.
    /// </summary>
    [Entity(@"
CREATE TABLE [db_photo](
[_id] varchar(32) PRIMARY KEY NOT NULL
,[width] int NOT NULL
,[height] int NOT NULL
,[mime_type] varchar(24)
,[length] int NOT NULL
,[customer_id] varchar(32) REFERENCES [db_customer] ([_id])
,[date] datetime
,[extension] varchar(24)
,[video] bit
,[invitation] bit
,[__url_path] varchar(256)
,[__file_path] varchar(256) --源文件本地储存地址,绝对路径
,[__client_create_date] datetime NOT NULL --本地创建记录的时间
,[photo_index] int not null
,[album] varchar(1024)
,[album_id] varchar(32)
,[md5] char(24)
,[__created] bit 
,[__deleted] bit NOT NULL
,[__update_tick] bigint NOT NULL
,[__data_status] varchar(12)
,[__sync_status] varchar(12)
);
")]
    [Table(Name = "main.db_photo")]
    [Resource("/customer/{customer_id}/photo")]
    public class DbPhoto : ResourceEntity, IResourceEntity, IDBEntity, INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One args instance is shared by every setter of every DbPhoto, so raising
        /// PropertyChanging allocates nothing. It names no property, so PropertyChanging listeners
        /// cannot tell which column is about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs("");

        /// <summary>
        /// Backing fields named by each Column attribute's Storage value. The nullable ones
        /// (_created, _date, _invitation, _video) match columns without NOT NULL, and the
        /// non-nullable value types match the NOT NULL columns.
        /// </summary>
        private string _album;
        private string _albumID;
        private DateTime _clientCreateDate;
        private bool? _created;
        private string _customerID;
        private string _dataStatus;
        private DateTime? _date;
        private bool _deleted;
        private string _extension;
        private string _filePath;
        private int _height;
        private string _id;
        private bool? _invitation;
        private int _length;
        private string _md5;
        private string _mimeType;
        private int _photoIndex;
        private string _syncStatus;
        private long _updateTick;
        private string _urlpAth;
        private bool? _video;
        private int _width;

        /// <summary>
        /// Holds the customer for the DbCustomer association; as a default struct value it holds no
        /// entity until a customer is assigned or loaded.
        /// </summary>
        private EntityRef<DbCustomer> _dbCustomer = default(EntityRef<DbCustomer>);

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        public DbPhoto()
        {
        }

        /// <summary>
        /// Builds a create request in three parts. The entity's dictionary form goes in as fields,
        /// the local file at FilePath is attached as the part named file, and PhotoIndex is sent as
        /// index. The request is then POSTed to the resource path.
        /// </summary>
        public override IResult<BaseRemoteModel> RemoteInsert(SRestRequest request)
        {
            request.AddDictionary(this.ToDictionary());
            request.AddFile("file", this.FilePath);
            request.AddParameter("index", this.PhotoIndex);

            return request.POST<BaseRemoteModel>(GetResourcePath());
        }

        /// <summary>
        /// Sends a PUT to the resource path plus /{id}, filling the {id} segment from GetID().
        /// Unlike RemoteInsert, it adds neither the field dictionary nor the file here; PhotoIndex
        /// is the only state of this class it adds.
        /// </summary>
        public override IResult<BaseRemoteModel> RemoteUpdate(SRestRequest request)
        {
            // For example, if GetResourcePath() returned /customer/c1/photo and GetID() returned
            // p9, the request would go to /customer/c1/photo/p9 once the segment is filled.
            string path = GetResourcePath() + "/{id}";
            request.AddUrlSegment("id", GetID());
            request.AddParameter("index", this.PhotoIndex);
            return request.PUT<BaseRemoteModel>(path);
        }

        /// <summary>
        /// Every column property follows one pattern. The setter skips all work when the new value
        /// equals the stored one, so re-assigning the same value raises neither event. Otherwise it
        /// raises PropertyChanging, writes the field, then raises PropertyChanged with the
        /// property's name. AutoSync.Never tells the mapping not to re-read the column after an
        /// insert or update.
        /// </summary>
        [Column(Storage = "_album", Name = "album", DbType = "varchar(1024)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string Album
        {
            get { return _album; }
            set
            {
                if (_album != value)
                {
                    SendPropertyChanging();
                    _album = value;
                    SendPropertyChanged("Album");
                }
            }
        }

        [Column(Storage = "_albumID", Name = "album_id", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string AlbumID
        {
            get { return _albumID; }
            set
            {
                if (_albumID != value)
                {
                    SendPropertyChanging();
                    _albumID = value;
                    SendPropertyChanged("AlbumID");
                }
            }
        }

        /// <summary>
        /// Non-nullable to match the NOT NULL column; a new instance holds default(DateTime), that
        /// is DateTime.MinValue, until it is set.
        /// </summary>
        [Column(Storage = "_clientCreateDate", Name = "__client_create_date", DbType = "datetime", AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public DateTime ClientCreateDate
        {
            get { return _clientCreateDate; }
            set
            {
                if (_clientCreateDate != value)
                {
                    SendPropertyChanging();
                    _clientCreateDate = value;
                    SendPropertyChanged("ClientCreateDate");
                }
            }
        }

        /// <summary>
        /// Nullable bool, so the change check treats null, false and true as three distinct states;
        /// going from null to false raises both events.
        /// </summary>
        [Column(Storage = "_created", Name = "__created", DbType = "bit", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public bool? Created
        {
            get { return _created; }
            set
            {
                if (_created != value)
                {
                    SendPropertyChanging();
                    _created = value;
                    SendPropertyChanged("Created");
                }
            }
        }

        /// <summary>
        /// Setting this changes only the key and raises its events; it leaves _dbCustomer and both
        /// customers' DbPhoto collections untouched. The DbCustomer setter writes _customerID
        /// directly rather than going through here.
        /// </summary>
        [Column(Storage = "_customerID", Name = "customer_id", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string CustomerID
        {
            get { return _customerID; }
            set
            {
                if (_customerID != value)
                {
                    SendPropertyChanging();
                    _customerID = value;
                    SendPropertyChanged("CustomerID");
                }
            }
        }

        [Column(Storage = "_dataStatus", Name = "__data_status", DbType = "varchar(12)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string DataStatus
        {
            get { return _dataStatus; }
            set
            {
                if (_dataStatus != value)
                {
                    SendPropertyChanging();
                    _dataStatus = value;
                    SendPropertyChanged("DataStatus");
                }
            }
        }

        /// <summary>
        /// Nullable, unlike ClientCreateDate, matching the date column that has no NOT NULL.
        /// </summary>
        [Column(Storage = "_date", Name = "date", DbType = "datetime", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public DateTime? Date
        {
            get { return _date; }
            set
            {
                if (_date != value)
                {
                    SendPropertyChanging();
                    _date = value;
                    SendPropertyChanged("Date");
                }
            }
        }

        /// <summary>
        /// Backs the NOT NULL __deleted bit; a new DbPhoto starts as false.
        /// </summary>
        [Column(Storage = "_deleted", Name = "__deleted", DbType = "bit", AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public bool Deleted
        {
            get { return _deleted; }
            set
            {
                if (_deleted != value)
                {
                    SendPropertyChanging();
                    _deleted = value;
                    SendPropertyChanged("Deleted");
                }
            }
        }

        [Column(Storage = "_extension", Name = "extension", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string Extension
        {
            get { return _extension; }
            set
            {
                if (_extension != value)
                {
                    SendPropertyChanging();
                    _extension = value;
                    SendPropertyChanged("Extension");
                }
            }
        }

        /// <summary>
        /// RemoteInsert reads this path to attach the file, so it needs a value before an insert
        /// request is built.
        /// </summary>
        [Column(Storage = "_filePath", Name = "__file_path", DbType = "varchar(256)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath != value)
                {
                    SendPropertyChanging();
                    _filePath = value;
                    SendPropertyChanged("FilePath");
                }
            }
        }

        /// <summary>
        /// Width, Height and Length are plain ints for NOT NULL columns, so each holds 0 in a new
        /// instance until assigned.
        /// </summary>
        [Column(Storage = "_height", Name = "height", DbType = "int", AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public int Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    SendPropertyChanging();
                    _height = value;
                    SendPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Primary key column declared CanBeNull = false to match the table; the string field
        /// itself is null in a new instance until assigned.
        /// </summary>
        [Column(Storage = "_id", Name = "_id", DbType = "varchar(32)", IsPrimaryKey = true, AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public string ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    SendPropertyChanging();
                    _id = value;
                    SendPropertyChanged("ID");
                }
            }
        }

        [Column(Storage = "_invitation", Name = "invitation", DbType = "bit", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public bool? Invitation
        {
            get { return _invitation; }
            set
            {
                if (_invitation != value)
                {
                    SendPropertyChanging();
                    _invitation = value;
                    SendPropertyChanged("Invitation");
                }
            }
        }

        [Column(Storage = "_length", Name = "length", DbType = "int", AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public int Length
        {
            get { return _length; }
            set
            {
                if (_length != value)
                {
                    SendPropertyChanging();
                    _length = value;
                    SendPropertyChanged("Length");
                }
            }
        }

        [Column(Storage = "_md5", Name = "md5", DbType = "char(24)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string MD5
        {
            get { return _md5; }
            set
            {
                if (_md5 != value)
                {
                    SendPropertyChanging();
                    _md5 = value;
                    SendPropertyChanged("MD5");
                }
            }
        }

        [Column(Storage = "_mimeType", Name = "mime_type", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string MimeType
        {
            get { return _mimeType; }
            set
            {
                if (_mimeType != value)
                {
                    SendPropertyChanging();
                    _mimeType = value;
                    SendPropertyChanged("MimeType");
                }
            }
        }

        /// <summary>
        /// Besides being stored in photo_index, this value is sent as the index parameter by both
        /// RemoteInsert and RemoteUpdate.
        /// </summary>
        [Column(Storage = "_photoIndex", Name = "photo_index", DbType = "int", AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public int PhotoIndex
        {
            get { return _photoIndex; }
            set
            {
                if (_photoIndex != value)
                {
                    SendPropertyChanging();
                    _photoIndex = value;
                    SendPropertyChanged("PhotoIndex");
                }
            }
        }

        [Column(Storage = "_syncStatus", Name = "__sync_status", DbType = "varchar(12)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string SyncStatus
        {
            get { return _syncStatus; }
            set
            {
                if (_syncStatus != value)
                {
                    SendPropertyChanging();
                    _syncStatus = value;
                    SendPropertyChanged("SyncStatus");
                }
            }
        }

        /// <summary>
        /// Uses long to match the bigint __update_tick column, which is NOT NULL, so it starts at
        /// 0.
        /// </summary>
        [Column(Storage = "_updateTick", Name = "__update_tick", DbType = "bigint", AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public long UpdateTick
        {
            get { return _updateTick; }
            set
            {
                if (_updateTick != value)
                {
                    SendPropertyChanging();
                    _updateTick = value;
                    SendPropertyChanged("UpdateTick");
                }
            }
        }

        /// <summary>
        /// Stores into _urlpAth; the event raised carries the property name URLPath.
        /// </summary>
        [Column(Storage = "_urlpAth", Name = "__url_path", DbType = "varchar(256)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string URLPath
        {
            get { return _urlpAth; }
            set
            {
                if (_urlpAth != value)
                {
                    SendPropertyChanging();
                    _urlpAth = value;
                    SendPropertyChanged("URLPath");
                }
            }
        }

        [Column(Storage = "_video", Name = "video", DbType = "bit", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public bool? Video
        {
            get { return _video; }
            set
            {
                if (_video != value)
                {
                    SendPropertyChanging();
                    _video = value;
                    SendPropertyChanged("Video");
                }
            }
        }

        [Column(Storage = "_width", Name = "width", DbType = "int", AutoSync = AutoSync.Never, CanBeNull = false)]
        [DebuggerNonUserCode]
        public int Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    SendPropertyChanging();
                    _width = value;
                    SendPropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// Keeps both sides of the photo–customer link consistent, and assigning the same customer
        /// again does nothing. For example, moving a photo from customer A to customer B removes it
        /// from A.DbPhoto, adds it to B.DbPhoto and sets _customerID to B.ID. Assigning null
        /// removes it from A.DbPhoto and sets _customerID to null. This setter raises no change
        /// events of its own.
        /// </summary>
        [Association(Storage = "_dbCustomer", OtherKey = "ID", ThisKey = "CustomerID", Name = "fk_db_photo_0", IsForeignKey = true)]
        [DebuggerNonUserCode]
        public DbCustomer DbCustomer
        {
            get { return _dbCustomer.Entity; }
            set
            {
                // Compares references through object, so an overloaded == on DbCustomer, if any,
                // cannot make two distinct instances look equal.
                if ((object)_dbCustomer.Entity != (object)value)
                {
                    if (_dbCustomer.Entity != null)
                    {
                        DbCustomer previousCustomer = _dbCustomer.Entity;
                        // Clearing the reference before Remove means that if Remove re-enters this
                        // setter with null, the equality check already sees null and stops, so the
                        // removal cannot recurse.
                        _dbCustomer.Entity = null;
                        previousCustomer.DbPhoto.Remove(this);
                    }
                    _dbCustomer.Entity = value;
                    if (value != null)
                    {
                        value.DbPhoto.Add(this);
                        // Writes the field instead of CustomerID, so no PropertyChanging or
                        // PropertyChanged is raised for the key during an association change.
                        _customerID = value.ID;
                    }
                    else
                    {
                        _customerID = null;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so a listener unsubscribing
        /// between the check and the call cannot leave a null to invoke. Virtual, so a subclass can
        /// add to or replace the notification.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Same local-copy pattern as SendPropertyChanging, but allocates fresh args per call that
        /// carry the changed property's name.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
