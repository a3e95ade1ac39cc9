/*
 * Maps one row of the db_member table to an object for LINQ-style data access, with one property
 * per column, change notifications and a one-to-many set of albums. Each column setter compares
 * the new value with the stored one and acts only when they differ: it raises PropertyChanging,
 * writes the backing field, then raises PropertyChanged with the property name. This order lets a
 * change tracker see the object before the write. The album set is built in the constructor with
 * attach and detach callbacks, so that adding or removing an album also updates that album's
 * DbMember back-reference.
 */
namespace PelraVio.Shop.DB {
    /// <summary>
    /// The embedded CREATE TABLE describes the expected schema: _id varchar(32) is the primary key,
    /// __deleted and __update_tick are NOT NULL, and every other column is nullable. The column
    /// attributes below repeat these names and types, so a change to one should be made in both
    /// places.
    /// </summary>
    [EntityAttribute("\r\nCREATE TABLE [db_member](\r\n[_id] varchar(32) PRIMARY KEY NOT NULL\r\n,[nickname] varchar(32)\r\n,[username] varchar(32)\r\n,[email] varchar(64)\r\n,[mobile] varchar(24)\r\n,[logo] varchar(256)  \r\n,[login_time] bigint\r\n,[__remember] bit\r\n,[__pass] varchar(32)\r\n,[__auto_login] bit\r\n,[__deleted] bit NOT NULL\r\n,[__update_tick] bigint NOT NULL\r\n,[__data_status] varchar(12)\r\n,[__sync_status] varchar(12)\r\n);")]
    [global::Mivinex.Resources.ResourceAttribute("member")]
    [global::System.Data.Linq.Mapping.TableAttribute(Name="main.db_member")]
    public class DbMember : ResourceEntity, IResourceEntity, IDBEntity, global::System.ComponentModel.INotifyPropertyChanging, global::System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// One instance is shared by every member and passed on each PropertyChanging call. This
        /// saves an allocation per change, but subscribers receive an empty property name and
        /// cannot tell which property is about to change.
        /// </summary>
        private static global::System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new global::System.ComponentModel.PropertyChangingEventArgs("");
        /// <summary>
        /// The Nullable fields back the nullable bit and bigint columns, while _deleted and
        /// _updateTick are plain value types because their columns are NOT NULL.
        /// </summary>
        private System.Nullable<bool> _autoLogin;
        private string _dataStatus;
        private bool _deleted;
        private string _email;
        private string _id;
        private System.Nullable<long> _loginTime;
        private string _logo;
        private string _mobile;
        private string _nickname;
        private string _pass;
        private System.Nullable<bool> _remember;
        private string _syncStatus;
        private long _updateTick;
        private string _userName;
        /// <summary>
        /// Backing store for the album association. It is created once in the constructor, and the
        /// DbAlbum setter can replace it as a whole.
        /// </summary>
        private DbLinq.Data.Linq.EntitySet<DbAlbum> _dbAlbum;
        public DbMember() {
            // DbLinq's EntitySet calls the first action when an album is added to the set and the
            // second when an album is removed, so both callbacks run for every membership change.
            this._dbAlbum = new DbLinq.Data.Linq.EntitySet<DbAlbum>(new System.Action<DbAlbum>(this.DbAlbum_Attach), new System.Action<DbAlbum>(this.DbAlbum_Detach));
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_autoLogin", Name="__auto_login", DbType="bit", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        public System.Nullable<bool> AutoLogin {
            get {
                return this._autoLogin;
            }
            set {
                // Both the value and HasValue are compared, so a move between null and false still
                // counts as a change. For example, stored null and new false give false for both
                // GetValueOrDefault calls, but the HasValue values differ, so the events fire.
                if (((this._autoLogin.GetValueOrDefault() != value.GetValueOrDefault()) 
                            || (this._autoLogin.HasValue != value.HasValue))) {
                    this.SendPropertyChanging();
                    this._autoLogin = value;
                    this.SendPropertyChanged("AutoLogin");
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dataStatus", Name="__data_status", DbType="varchar(12)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        public string DataStatus {
            get {
                return this._dataStatus;
            }
            set {
                // The string inequality operator compares contents ordinally. Setting the same
                // text again raises no events, while null to "" counts as a change and raises
                // both.
                if ((this._dataStatus != value)) {
                    this.SendPropertyChanging();
                    this._dataStatus = value;
                    this.SendPropertyChanged("DataStatus");
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_deleted", Name="__deleted", DbType="bit", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never, CanBeNull=false)]
        public bool Deleted {
            get {
                return this._deleted;
            }
            set {
                if ((this._deleted != value)) {
                    this.SendPropertyChanging();
                    this._deleted = value;
                    this.SendPropertyChanged("Deleted");
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_email", Name="email", DbType="varchar(64)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        public string Email {
            get {
                return this._email;
            }
            set {
                if ((this._email != value)) {
                    this.SendPropertyChanging();
                    this._email = value;
                    this.SendPropertyChanged("Email");
                }
            }
        }
        /// <summary>
        /// The primary key is also the ThisKey of the album association. Its setter only raises the
        /// change events and writes the field; it does not touch the MemberID of any album already
        /// in the set.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", Name="_id", DbType="varchar(32)", IsPrimaryKey=true, AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never, CanBeNull=false)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ID {
            get {
                return this._id;
            }
            set {
                if ((this._id != value)) {
                    this.SendPropertyChanging();
                    this._id = value;
                    this.SendPropertyChanged("ID");
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_loginTime", Name="login_time", DbType="bigint", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        public System.Nullable<long> LoginTime {
            get {
                return this._loginTime;
            }
            set {
                // As with the nullable bools, stored null and new 0 differ only in HasValue, so
                // the change is still detected and reported.
                if (((this._loginTime.GetValueOrDefault() != value.GetValueOrDefault()) 
                            || (this._loginTime.HasValue != value.HasValue))) {
                    this.SendPropertyChanging();
                    this._loginTime = value;
                    this.SendPropertyChanged("LoginTime");
                }
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_logo", Name="logo", DbType="varchar(256)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Logo {
            get {
                return this._logo;
            }
            set {
                if ((this._logo != value)) {
                    this.SendPropertyChanging();
                    this._logo = value;
                    this.SendPropertyChanged("Logo");
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_mobile", Name="mobile", DbType="varchar(24)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        public string Mobile {
            get {
                return this._mobile;
            }
            set {
                if ((this._mobile != value)) {
                    this.SendPropertyChanging();
                    this._mobile = value;
                    this.SendPropertyChanged("Mobile");
                }
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_nickname", Name="nickname", DbType="varchar(32)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Nickname {
            get {
                return this._nickname;
            }
            set {
                if ((this._nickname != value)) {
                    this.SendPropertyChanging();
                    this._nickname = value;
                    this.SendPropertyChanged("Nickname");
                }
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pass", Name="__pass", DbType="varchar(32)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Pass {
            get {
                return this._pass;
            }
            set {
                if ((this._pass != value)) {
                    this.SendPropertyChanging();
                    this._pass = value;
                    this.SendPropertyChanged("Pass");
                }
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_remember", Name="__remember", DbType="bit", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Nullable<bool> Remember {
            get {
                return this._remember;
            }
            set {
                if (((this._remember.GetValueOrDefault() != value.GetValueOrDefault()) 
                            || (this._remember.HasValue != value.HasValue))) {
                    this.SendPropertyChanging();
                    this._remember = value;
                    this.SendPropertyChanged("Remember");
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_syncStatus", Name="__sync_status", DbType="varchar(12)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        public string SyncStatus {
            get {
                return this._syncStatus;
            }
            set {
                if ((this._syncStatus != value)) {
                    this.SendPropertyChanging();
                    this._syncStatus = value;
                    this.SendPropertyChanged("SyncStatus");
                }
            }
        }
        /// <summary>
        /// A NOT NULL bigint. A new object starts at 0, and only a different value raises the
        /// change events.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_updateTick", Name="__update_tick", DbType="bigint", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never, CanBeNull=false)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public long UpdateTick {
            get {
                return this._updateTick;
            }
            set {
                if ((this._updateTick != value)) {
                    this.SendPropertyChanging();
                    this._updateTick = value;
                    this.SendPropertyChanged("UpdateTick");
                }
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_userName", Name="username", DbType="varchar(32)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
        public string UserName {
            get {
                return this._userName;
            }
            set {
                if ((this._userName != value)) {
                    this.SendPropertyChanging();
                    this._userName = value;
                    this.SendPropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// Links this member's ID to each album's MemberID under the relationship name
        /// fk_db_album_0, and stores the loaded or added albums in _dbAlbum.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_dbAlbum", OtherKey="MemberID", ThisKey="ID", Name="fk_db_album_0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public DbLinq.Data.Linq.EntitySet<DbAlbum> DbAlbum {
            get {
                return this._dbAlbum;
            }
            set {
                // Unlike the column setters, this setter swaps the collection without raising any
                // events. A replacement set carries only the callbacks it was built with, so
                // albums added to it later update their back-reference only if those callbacks do.
                this._dbAlbum = value;
            }
        }

        public event global::System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called before each field write and from the album callbacks. It sends the shared
        /// empty-name arguments rather than the property name.
        /// </summary>
        protected virtual void SendPropertyChanging() {
            // With no subscribers the event field is null and nothing is raised, so setters still
            // work on an untracked object.
            if ((this.PropertyChanging != null)) {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Unlike the changing notification, this creates new event arguments on every call so that
        /// each one carries the changed property's name.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName) {
            if ((this.PropertyChanged != null)) {
                this.PropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private void DbAlbum_Attach(DbAlbum entity) {
            // Marks this member as about to change before the added album's back-reference is set,
            // so a tracker sees the owner's state as it was before the addition.
            this.SendPropertyChanging();
            // Points the added album at this member. What DbAlbum's own setter does with the value
            // is defined in that class.
            entity.DbMember = this;
        }

        private void DbAlbum_Detach(DbAlbum entity) {
            // The same before-change notice as for an addition is raised before the album leaves
            // this member.
            this.SendPropertyChanging();
            // Clears the removed album's back-reference, leaving it with no owning member on the
            // object side.
            entity.DbMember = null;
        }
    }
}
