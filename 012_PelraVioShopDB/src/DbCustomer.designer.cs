namespace PelraVio.Shop.DB
{
    #region Created by SQLinqMetal at 2012/12/10 11:36:02 -  DO NOT EDIT 

    using System;
    using System.Data.Linq.Mapping;
    using DbLinq.Data.Linq;
    using DbLinq.Vendor;
    using System.ComponentModel;
    [Entity("\r" +
    "\nCREATE TABLE [db_customer](\r" +
    "\n[_id] varchar(32) PRIMARY KEY NOT NULL\r" +
    "\n,[type] varchar(24)\r" +
    "\n,[shoptype] varchar(500)\r" +
    "\n,[users] varchar(700)\r" +
    "\n,[source] varchar(24)\r" +
    "\n,[remark] varchar(256)\r" +
    "\n,[budget] varchar(24)\r" +
    "\n,[__avatar] varchar(256) --源文件本地储存地址,绝对路径\r" +
    "\n,[__file_path] varchar(256) --源文件本地储存地址,绝对路径\r" +
    "\n,[boy_name] varchar(24)\r" +
    "\n,[boy_email] varchar(24)\r" +
    "\n,[boy_qq] varchar(24)\r" +
    "\n,[boy_mobile] varchar(32)\r" +
    "\n,[girl_name] varchar(24)\r" +
    "\n,[girl_email] varchar(24)\r" +
    "\n,[girl_qq] varchar(24)\r" +
    "\n,[girl_mobile] varchar(32)\r" +
    "\n,[parent_name] varchar(24)\r" +
    "\n,[parent_email] varchar(24)\r" +
    "\n,[parent_qq] varchar(24)\r" +
    "\n,[parent_mobile] varchar(32)\r" +
    "\n,[baby_age] bigint\r" +
    "\n,[baby_name] varchar(24)\r" +
    "\n,[baby_birthday] varchar(24)\r" +
    "\n,[baby_sex] varchar(2)\r" +
    "\n,[name] varchar(24)\r" +
    "\n,[email] varchar(24)\r" +
    "\n,[qq] varchar(24)\r" +
    "\n,[mobile] varchar(32)\r" +
    "\n,[app_name] varchar(32)\r" +
    "\n,[app_title] varchar(32)\r" +
    "\n,[no] varchar(24)\r" +
    "\n,[photo_count] bigint\r" +
    "\n,[shop_id] varchar(32) REFERENCES [db_shop] ([_id])\r" +
    "\n,[account_id] varchar(32)\r" +
    "\n,[music_id] varchar(32)\r" +
    "\n,[is_builded] bit\r" +
    "\n,[is_auto_build] bit\r" +
    "\n,[__deleted] bit NOT NULL\r" +
    "\n,[__update_tick] bigint NOT NULL\r" +
    "\n,[__data_status] varchar(12)\r" +
    "\n,[__sync_status] varchar(12)\r" +
    "\n);\r" +
    "\n")]
    [System.Data.Linq.Mapping.Table(Name = "main.db_customer")]
    [Mivinex.Resources.Resource("customer")]
    public partial class DbCustomer : ResourceEntity, IResourceEntity, IDBEntity, INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Attach/Detach EntitySet
        private void DbAlbum_Attach(DbAlbum entity)
        {
            SendPropertyChanging();
            entity.DbCustomer = this;
        }
        private void DbAlbum_Detach(DbAlbum entity)
        {
            SendPropertyChanging();
            entity.DbCustomer = null;
        }
        private void DbApp_Attach(DbApp entity)
        {
            SendPropertyChanging();
            entity.DbCustomer = this;
        }
        private void DbApp_Detach(DbApp entity)
        {
            SendPropertyChanging();
            entity.DbCustomer = null;
        }
        private void DbPhoto_Attach(DbPhoto entity)
        {
            SendPropertyChanging();
            entity.DbCustomer = this;
        }
        private void DbPhoto_Detach(DbPhoto entity)
        {
            SendPropertyChanging();
            entity.DbCustomer = null;
        }
        #endregion


        #region Column mappings
        
        
        
        public DbCustomer()
        {
            _dbAlbum = new EntitySet<DbAlbum>(DbAlbum_Attach, DbAlbum_Detach);
            _dbApp = new EntitySet<DbApp>(DbApp_Attach, DbApp_Detach);
            _dbPhoto = new EntitySet<DbPhoto>(DbPhoto_Attach, DbPhoto_Detach);
        }
        #endregion
        
        private string _accountID;
        private string _appName;
        private string _appTitle;
        private string _avatar;
        private long? _babyAge;
        private string _babyBirthday;
        private string _babyName;
        private string _babySex;
        private string _boyEmail;
        private string _boyMobile;
        private string _boyName;
        private string _boyQq;
        private string _budget;
        private string _dataStatus;
        private bool _deleted;
        private string _email;
        private string _filePath;
        private string _girlEmail;
        private string _girlMobile;
        private string _girlName;
        private string _girlQq;
        private string _id;
        private bool? _isAutoBuild;
        private bool? _isBuildEd;
        private string _mobile;
        private string _musicID;
        private string _name;
        private string _no;
        private string _parentEmail;
        private string _parentMobile;
        private string _parentName;
        private string _parentQq;
        private long? _photoCount;
        private string _qq;
        private string _remark;
        private string _shopID;
        private string _shopType;
        private string _source;
        private string _syncStatus;
        private string _type;
        private long _updateTick;
        private string _users;
        private EntityRef<DbShop> _dbShop = new EntityRef<DbShop>();
        private EntitySet<DbAlbum> _dbAlbum;
        private EntitySet<DbApp> _dbApp;
        private EntitySet<DbPhoto> _dbPhoto;
        [System.Data.Linq.Mapping.Column(Name = "account_id", Storage = "_accountID", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string AccountID
        {
            get
            {
                return this._accountID;
            }
            set
            {
                if (this._accountID != value)
                {
                    this.SendPropertyChanging();
                    this._accountID = value;
                    this.SendPropertyChanged("AccountID");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "app_name", Storage = "_appName", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string AppName
        {
            get
            {
                return this._appName;
            }
            set
            {
                if (this._appName != value)
                {
                    this.SendPropertyChanging();
                    this._appName = value;
                    this.SendPropertyChanged("AppName");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "app_title", Storage = "_appTitle", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string AppTitle
        {
            get
            {
                return this._appTitle;
            }
            set
            {
                if (this._appTitle != value)
                {
                    this.SendPropertyChanging();
                    this._appTitle = value;
                    this.SendPropertyChanged("AppTitle");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "__avatar", Storage = "_avatar", DbType = "varchar(256)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Avatar
        {
            get
            {
                return this._avatar;
            }
            set
            {
                if (this._avatar != value)
                {
                    this.SendPropertyChanging();
                    this._avatar = value;
                    this.SendPropertyChanged("Avatar");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "baby_age", Storage = "_babyAge", DbType = "bigint", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public long? BabyAge
        {
            get
            {
                return this._babyAge;
            }
            set
            {
                if (this._babyAge != value)
                {
                    this.SendPropertyChanging();
                    this._babyAge = value;
                    this.SendPropertyChanged("BabyAge");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "baby_birthday", Storage = "_babyBirthday", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string BabyBirthday
        {
            get
            {
                return this._babyBirthday;
            }
            set
            {
                if (this._babyBirthday != value)
                {
                    this.SendPropertyChanging();
                    this._babyBirthday = value;
                    this.SendPropertyChanged("BabyBirthday");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "baby_name", Storage = "_babyName", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string BabyName
        {
            get
            {
                return this._babyName;
            }
            set
            {
                if (this._babyName != value)
                {
                    this.SendPropertyChanging();
                    this._babyName = value;
                    this.SendPropertyChanged("BabyName");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "baby_sex", Storage = "_babySex", DbType = "varchar(2)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string BabySex
        {
            get
            {
                return this._babySex;
            }
            set
            {
                if (this._babySex != value)
                {
                    this.SendPropertyChanging();
                    this._babySex = value;
                    this.SendPropertyChanged("BabySex");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "boy_email", Storage = "_boyEmail", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string BoyEmail
        {
            get
            {
                return this._boyEmail;
            }
            set
            {
                if (this._boyEmail != value)
                {
                    this.SendPropertyChanging();
                    this._boyEmail = value;
                    this.SendPropertyChanged("BoyEmail");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "boy_mobile", Storage = "_boyMobile", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string BoyMobile
        {
            get
            {
                return this._boyMobile;
            }
            set
            {
                if (this._boyMobile != value)
                {
                    this.SendPropertyChanging();
                    this._boyMobile = value;
                    this.SendPropertyChanged("BoyMobile");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "boy_name", Storage = "_boyName", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string BoyName
        {
            get
            {
                return this._boyName;
            }
            set
            {
                if (this._boyName != value)
                {
                    this.SendPropertyChanging();
                    this._boyName = value;
                    this.SendPropertyChanged("BoyName");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "boy_qq", Storage = "_boyQq", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string BoyQQ
        {
            get
            {
                return this._boyQq;
            }
            set
            {
                if (this._boyQq != value)
                {
                    this.SendPropertyChanging();
                    this._boyQq = value;
                    this.SendPropertyChanged("BoyQQ");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "budget", Storage = "_budget", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Budget
        {
            get
            {
                return this._budget;
            }
            set
            {
                if (this._budget != value)
                {
                    this.SendPropertyChanging();
                    this._budget = value;
                    this.SendPropertyChanged("Budget");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "__data_status", Storage = "_dataStatus", DbType = "varchar(12)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string DataStatus
        {
            get
            {
                return this._dataStatus;
            }
            set
            {
                if (this._dataStatus != value)
                {
                    this.SendPropertyChanging();
                    this._dataStatus = value;
                    this.SendPropertyChanged("DataStatus");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "__deleted", Storage = "_deleted", DbType = "bit", AutoSync = AutoSync.Never, CanBeNull = false)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool Deleted
        {
            get
            {
                return this._deleted;
            }
            set
            {
                if ((this._deleted != value))
                {
                    this.SendPropertyChanging();
                    this._deleted = value;
                    this.SendPropertyChanged("Deleted");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "email", Storage = "_email", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Email
        {
            get
            {
                return this._email;
            }
            set
            {
                if (this._email != value)
                {
                    this.SendPropertyChanging();
                    this._email = value;
                    this.SendPropertyChanged("Email");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "__file_path", Storage = "_filePath", DbType = "varchar(256)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string FilePath
        {
            get
            {
                return this._filePath;
            }
            set
            {
                if (this._filePath != value)
                {
                    this.SendPropertyChanging();
                    this._filePath = value;
                    this.SendPropertyChanged("FilePath");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "girl_email", Storage = "_girlEmail", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string GirlEmail
        {
            get
            {
                return this._girlEmail;
            }
            set
            {
                if (this._girlEmail != value)
                {
                    this.SendPropertyChanging();
                    this._girlEmail = value;
                    this.SendPropertyChanged("GirlEmail");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "girl_mobile", Storage = "_girlMobile", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string GirlMobile
        {
            get
            {
                return this._girlMobile;
            }
            set
            {
                if (this._girlMobile != value)
                {
                    this.SendPropertyChanging();
                    this._girlMobile = value;
                    this.SendPropertyChanged("GirlMobile");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "girl_name", Storage = "_girlName", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string GirlName
        {
            get
            {
                return this._girlName;
            }
            set
            {
                if (this._girlName != value)
                {
                    this.SendPropertyChanging();
                    this._girlName = value;
                    this.SendPropertyChanged("GirlName");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "girl_qq", Storage = "_girlQq", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string GirlQQ
        {
            get
            {
                return this._girlQq;
            }
            set
            {
                if (this._girlQq != value)
                {
                    this.SendPropertyChanging();
                    this._girlQq = value;
                    this.SendPropertyChanged("GirlQQ");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "_id", Storage = "_id", DbType = "varchar(32)", IsPrimaryKey = true, AutoSync = AutoSync.Never, CanBeNull = false)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string ID
        {
            get
            {
                return this._id;
            }
            set
            {
                if (this._id != value)
                {
                    this.SendPropertyChanging();
                    this._id = value;
                    this.SendPropertyChanged("ID");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "is_auto_build", Storage = "_isAutoBuild", DbType = "bit", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool? IsAutoBuild
        {
            get
            {
                return this._isAutoBuild;
            }
            set
            {
                if (this._isAutoBuild != value)
                {
                    this.SendPropertyChanging();
                    this._isAutoBuild = value;
                    this.SendPropertyChanged("IsAutoBuild");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "is_builded", Storage = "_isBuildEd", DbType = "bit", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool? IsBuildEd
        {
            get
            {
                return this._isBuildEd;
            }
            set
            {
                if (this._isBuildEd != value)
                {
                    this.SendPropertyChanging();
                    this._isBuildEd = value;
                    this.SendPropertyChanged("IsBuildEd");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "mobile", Storage = "_mobile", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Mobile
        {
            get
            {
                return this._mobile;
            }
            set
            {
                if (this._mobile != value)
                {
                    this.SendPropertyChanging();
                    this._mobile = value;
                    this.SendPropertyChanged("Mobile");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "music_id", Storage = "_musicID", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string MusicID
        {
            get
            {
                return this._musicID;
            }
            set
            {
                if (this._musicID != value)
                {
                    this.SendPropertyChanging();
                    this._musicID = value;
                    this.SendPropertyChanged("MusicID");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "name", Storage = "_name", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (this._name != value)
                {
                    this.SendPropertyChanging();
                    this._name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "no", Storage = "_no", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string No
        {
            get
            {
                return this._no;
            }
            set
            {
                if (this._no != value)
                {
                    this.SendPropertyChanging();
                    this._no = value;
                    this.SendPropertyChanged("No");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "parent_email", Storage = "_parentEmail", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string ParentEmail
        {
            get
            {
                return this._parentEmail;
            }
            set
            {
                if (this._parentEmail != value)
                {
                    this.SendPropertyChanging();
                    this._parentEmail = value;
                    this.SendPropertyChanged("ParentEmail");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "parent_mobile", Storage = "_parentMobile", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string ParentMobile
        {
            get
            {
                return this._parentMobile;
            }
            set
            {
                if (this._parentMobile != value)
                {
                    this.SendPropertyChanging();
                    this._parentMobile = value;
                    this.SendPropertyChanged("ParentMobile");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "parent_name", Storage = "_parentName", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string ParentName
        {
            get
            {
                return this._parentName;
            }
            set
            {
                if (this._parentName != value)
                {
                    this.SendPropertyChanging();
                    this._parentName = value;
                    this.SendPropertyChanged("ParentName");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "parent_qq", Storage = "_parentQq", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string ParentQQ
        {
            get
            {
                return this._parentQq;
            }
            set
            {
                if (this._parentQq != value)
                {
                    this.SendPropertyChanging();
                    this._parentQq = value;
                    this.SendPropertyChanged("ParentQQ");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "photo_count", Storage = "_photoCount", DbType = "bigint", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public long? PhotoCount
        {
            get
            {
                return this._photoCount;
            }
            set
            {
                if (this._photoCount != value)
                {
                    this.SendPropertyChanging();
                    this._photoCount = value;
                    this.SendPropertyChanged("PhotoCount");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "qq", Storage = "_qq", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string QQ
        {
            get
            {
                return this._qq;
            }
            set
            {
                if (this._qq != value)
                {
                    this.SendPropertyChanging();
                    this._qq = value;
                    this.SendPropertyChanged("QQ");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "remark", Storage = "_remark", DbType = "varchar(256)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Remark
        {
            get
            {
                return this._remark;
            }
            set
            {
                if (this._remark != value)
                {
                    this.SendPropertyChanging();
                    this._remark = value;
                    this.SendPropertyChanged("Remark");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "shop_id", Storage = "_shopID", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string ShopID
        {
            get
            {
                return this._shopID;
            }
            set
            {
                if (this._shopID != value)
                {
                    this.SendPropertyChanging();
                    this._shopID = value;
                    this.SendPropertyChanged("ShopID");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "shoptype", Storage = "_shopType", DbType = "varchar(500)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string ShopType
        {
            get
            {
                return this._shopType;
            }
            set
            {
                if (this._shopType != value)
                {
                    this.SendPropertyChanging();
                    this._shopType = value;
                    this.SendPropertyChanged("ShopType");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "source", Storage = "_source", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Source
        {
            get
            {
                return this._source;
            }
            set
            {
                if (this._source != value)
                {
                    this.SendPropertyChanging();
                    this._source = value;
                    this.SendPropertyChanged("Source");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "__sync_status", Storage = "_syncStatus", DbType = "varchar(12)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string SyncStatus
        {
            get
            {
                return this._syncStatus;
            }
            set
            {
                if (this._syncStatus != value)
                {
                    this.SendPropertyChanging();
                    this._syncStatus = value;
                    this.SendPropertyChanged("SyncStatus");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "type", Storage = "_type", DbType = "varchar(24)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Type
        {
            get
            {
                return this._type;
            }
            set
            {
                if (this._type != value)
                {
                    this.SendPropertyChanging();
                    this._type = value;
                    this.SendPropertyChanged("Type");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "__update_tick", Storage = "_updateTick", DbType = "bigint", AutoSync = AutoSync.Never, CanBeNull = false)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public long UpdateTick
        {
            get
            {
                return this._updateTick;
            }
            set
            {
                if ((this._updateTick != value))
                {
                    this.SendPropertyChanging();
                    this._updateTick = value;
                    this.SendPropertyChanged("UpdateTick");
                }
            }
        }

        [System.Data.Linq.Mapping.Column(Name = "users", Storage = "_users", DbType = "varchar(700)", AutoSync = AutoSync.Never)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public string Users
        {
            get
            {
                return this._users;
            }
            set
            {
                if (this._users != value)
                {
                    this.SendPropertyChanging();
                    this._users = value;
                    this.SendPropertyChanged("Users");
                }
            }
        }


        #region Children

        [System.Data.Linq.Mapping.Association(Name = "fk_db_album_1", Storage = "_dbAlbum", ThisKey = "ID", OtherKey = "CustomerID")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public EntitySet<DbAlbum> DbAlbum
        {
            get
            {
                return this._dbAlbum;
            }
            set
            {
                this._dbAlbum = value;
            }
        }

        [System.Data.Linq.Mapping.Association(Name = "fk_db_app_0", Storage = "_dbApp", ThisKey = "ID", OtherKey = "CustomerID")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public EntitySet<DbApp> DbApp
        {
            get
            {
                return this._dbApp;
            }
            set
            {
                this._dbApp = value;
            }
        }

        [System.Data.Linq.Mapping.Association(Name = "fk_db_photo_0", Storage = "_dbPhoto", ThisKey = "ID", OtherKey = "CustomerID")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public EntitySet<DbPhoto> DbPhoto
        {
            get
            {
                return this._dbPhoto;
            }
            set
            {
                this._dbPhoto = value;
            }
        }

        #endregion
        #region Parents

        [System.Data.Linq.Mapping.Association(Name = "fk_db_customer_0", Storage = "_dbShop", ThisKey = "ShopID", OtherKey = "ID", IsForeignKey = true)]
        [System.Diagnostics.DebuggerNonUserCode()]
        public DbShop DbShop
        {
            get
            {
                return this._dbShop.Entity;
            }
            set
            {
                if ((this._dbShop.Entity != value))
                {
                    if ((this._dbShop.Entity != null))
                    {
                        DbShop previousDbShop = this._dbShop.Entity;
                        this._dbShop.Entity = null;
                        previousDbShop.DbCustomer.Remove(this);
                    }
                    this._dbShop.Entity = value;
                    if ((value != null))
                    {
                        value.DbCustomer.Add(this);
                        this._shopID = value.ID;
                    }
                    else
                    {
                        this._shopID = default(string);
                    }
                }
            }
        }
        #endregion

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            PropertyChangingEventHandler h = this.PropertyChanging;
            if ((h != null))
            {
                h(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler h = this.PropertyChanged;
            if ((h != null))
            {
                h(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
    #endregion
}
