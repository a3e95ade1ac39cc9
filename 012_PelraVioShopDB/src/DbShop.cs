/*
 * Maps one row of the main.db_shop table to a DbLinq entity that tracks its own changes. Each of
 * the 20 scalar columns is stored in a private field. Each setter does nothing when the value is
 * unchanged; otherwise it raises PropertyChanging, writes the field, then raises PropertyChanged
 * with the property's own name. Six EntitySet collections hold related rows whose ShopID equals
 * this row's ID. The constructor wires attach and detach callbacks into them, so adding or
 * removing a child sets or clears that child's DbShop back-reference.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Diagnostics;
using System.Linq.Expressions;
using DbLinq.Data.Linq;
using DbLinq.Vendor;
using Mivinex.Resources;

namespace PelraVio.Shop.DB
{
	/// <summary>
	/// The Entity text is a CREATE TABLE statement with the same 20 columns, names and SQL types as
	/// the Column attributes below. Besides the _id key, only __deleted and __update_tick are NOT
	/// NULL, which matches their non-nullable bool and long properties; every other bit or bigint
	/// column maps to a Nullable type.
	/// </summary>
	[Resource ("shop")]
	[Table(Name="main.db_shop")]
	[Entity ("\r\n" +
"CREATE TABLE [db_shop](\r\n" +
"[_id] varchar(32) PRIMARY KEY NOT NULL\r\n" +
",[name] varchar(32)\r\n" +
",[type] varchar(24)\r\n" +
",[email] varchar(64)\r\n" +
",[password] varchar(32)\r\n" +
",[web_site] varchar(256)\r\n" +
",[contact_person] varchar(32)\r\n" +
",[area] varchar(24)\r\n" +
",[phone] varchar(24)\r\n" +
",[mobile] varchar(24)\r\n" +
",[logo] varchar(256)               \r\n" +
",[description] varchar(256)\r\n" +
",[login_time] bigint\r\n" +
",[__remember] bit\r\n" +
",[__pass] varchar(32)\r\n" +
",[__auto_login] bit\r\n" +
",[__deleted] bit NOT NULL\r\n" +
",[__update_tick] bigint NOT NULL\r\n" +
",[__data_status] varchar(12)\r\n" +
",[__sync_status] varchar(12)\r\n" +
");\r\n")]
	public class DbShop : ResourceEntity, IResourceEntity, IDBEntity, INotifyPropertyChanged, INotifyPropertyChanging
	{
		
		/// <summary>
		/// One shared instance with an empty property name is passed on every PropertyChanging
		/// raise, so no allocation is made per change. As a result, listeners are never told which
		/// property is about to change, only that one is.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		#region Model Properties
		
		/// <summary>
		/// Primary key value; the six associations match it against each child's ShopID.
		/// </summary>
		private string _id;
		
		private string _name;
		
		private string _type;
		
		private string _email;
		
		private string _password;
		
		private string _webSite;
		
		private string _contactPerson;
		
		private string _area;
		
		private string _phone;
		
		private string _mobile;
		
		private string _logo;
		
		private string _description;
		
		/// <summary>
		/// Nullable so a NULL in login_time reads back as null rather than 0.
		/// </summary>
		private System.Nullable<long> _loginTime;
		
		/// <summary>
		/// The bit columns that allow NULL map to Nullable&lt;bool&gt;, so null, false and true are
		/// three distinct states.
		/// </summary>
		private System.Nullable<bool> _remember;
		
		private string _pass;
		
		private System.Nullable<bool> _autoLogin;
		
		/// <summary>
		/// Plain bool because __deleted is declared NOT NULL; a freshly constructed entity holds
		/// false.
		/// </summary>
		private bool _deleted;
		
		/// <summary>
		/// Plain long because __update_tick is NOT NULL; a new entity starts at 0 until a caller
		/// assigns it.
		/// </summary>
		private long _updateTick;
		
		private string _dataStatus;
		
		private string _syncStatus;
		
		/// <summary>
		/// The six EntitySet fields are all created in the constructor, so they are non-null unless
		/// a caller assigns null through a property setter.
		/// </summary>
		private EntitySet<DbAlbum> _dbAlbum;
		
		private EntitySet<DbCustomer> _dbCustomer;
		
		private EntitySet<DbShopActivity> _dbShopActivity;
		
		private EntitySet<DbShopAlbum> _dbShopAlbum;
		
		private EntitySet<DbShopMusic> _dbShopMusic;
		
		private EntitySet<DbShopSeries> _dbShopSeries;

		/// <summary>
		/// CanBeNull=false and IsPrimaryKey mark the key column; AutoSync.Never, used on every
		/// column here, means the value is not re-read from the database after insert or update.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_id", Name="_id", DbType="varchar(32)", IsPrimaryKey=true, AutoSync=AutoSync.Never, CanBeNull=false)]
		public string ID
		{
			get
			{
				return this._id;
			}
			set
			{
				// String != compares contents, so assigning an equal string (or null over null)
				// raises no events and leaves the field as is.
				if ((this._id != value))
				{
					// Changing is raised before the write and Changed after it, so a change
					// tracker subscribed to PropertyChanging still sees the old value when it is
					// notified.
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_name", Name="name", DbType="varchar(32)", AutoSync=AutoSync.Never)]
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if ((this._name != value))
				{
					this.SendPropertyChanging();
					this._name = value;
					// The name passed is the property name, not the column name; for example, the
					// web_site column reports "WebSite".
					this.SendPropertyChanged("Name");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_type", Name="type", DbType="varchar(24)", AutoSync=AutoSync.Never)]
		public string Type
		{
			get
			{
				return this._type;
			}
			set
			{
				if ((this._type != value))
				{
					this.SendPropertyChanging();
					this._type = value;
					this.SendPropertyChanged("Type");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_email", Name="email", DbType="varchar(64)", AutoSync=AutoSync.Never)]
		public string Email
		{
			get
			{
				return this._email;
			}
			set
			{
				if ((this._email != value))
				{
					this.SendPropertyChanging();
					this._email = value;
					this.SendPropertyChanged("Email");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_password", Name="password", DbType="varchar(32)", AutoSync=AutoSync.Never)]
		public string Password
		{
			get
			{
				return this._password;
			}
			set
			{
				if ((this._password != value))
				{
					this.SendPropertyChanging();
					this._password = value;
					this.SendPropertyChanged("Password");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_webSite", Name="web_site", DbType="varchar(256)", AutoSync=AutoSync.Never)]
		public string WebSite
		{
			get
			{
				return this._webSite;
			}
			set
			{
				if ((this._webSite != value))
				{
					this.SendPropertyChanging();
					this._webSite = value;
					this.SendPropertyChanged("WebSite");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_contactPerson", Name="contact_person", DbType="varchar(32)", AutoSync=AutoSync.Never)]
		public string ContactPerson
		{
			get
			{
				return this._contactPerson;
			}
			set
			{
				if ((this._contactPerson != value))
				{
					this.SendPropertyChanging();
					this._contactPerson = value;
					this.SendPropertyChanged("ContactPerson");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_area", Name="area", DbType="varchar(24)", AutoSync=AutoSync.Never)]
		public string Area
		{
			get
			{
				return this._area;
			}
			set
			{
				if ((this._area != value))
				{
					this.SendPropertyChanging();
					this._area = value;
					this.SendPropertyChanged("Area");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_phone", Name="phone", DbType="varchar(24)", AutoSync=AutoSync.Never)]
		public string Phone
		{
			get
			{
				return this._phone;
			}
			set
			{
				if ((this._phone != value))
				{
					this.SendPropertyChanging();
					this._phone = value;
					this.SendPropertyChanged("Phone");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_mobile", Name="mobile", DbType="varchar(24)", AutoSync=AutoSync.Never)]
		public string Mobile
		{
			get
			{
				return this._mobile;
			}
			set
			{
				if ((this._mobile != value))
				{
					this.SendPropertyChanging();
					this._mobile = value;
					this.SendPropertyChanged("Mobile");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_logo", Name="logo", DbType="varchar(256)", AutoSync=AutoSync.Never)]
		public string Logo
		{
			get
			{
				return this._logo;
			}
			set
			{
				if ((this._logo != value))
				{
					this.SendPropertyChanging();
					this._logo = value;
					this.SendPropertyChanged("Logo");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_description", Name="description", DbType="varchar(256)", AutoSync=AutoSync.Never)]
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				if ((this._description != value))
				{
					this.SendPropertyChanging();
					this._description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_loginTime", Name="login_time", DbType="bigint", AutoSync=AutoSync.Never)]
		public System.Nullable<long> LoginTime
		{
			get
			{
				return this._loginTime;
			}
			set
			{
				// Lifted != on Nullable<long>: null vs null is equal and raises nothing, while
				// null vs 0 is unequal, so setting 0 over null raises both events.
				if ((this._loginTime != value))
				{
					this.SendPropertyChanging();
					this._loginTime = value;
					this.SendPropertyChanged("LoginTime");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_remember", Name="__remember", DbType="bit", AutoSync=AutoSync.Never)]
		public System.Nullable<bool> Remember
		{
			get
			{
				return this._remember;
			}
			set
			{
				// Same lifted comparison for bool?: changing null to false counts as a change.
				if ((this._remember != value))
				{
					this.SendPropertyChanging();
					this._remember = value;
					this.SendPropertyChanged("Remember");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_pass", Name="__pass", DbType="varchar(32)", AutoSync=AutoSync.Never)]
		public string Pass
		{
			get
			{
				return this._pass;
			}
			set
			{
				if ((this._pass != value))
				{
					this.SendPropertyChanging();
					this._pass = value;
					this.SendPropertyChanged("Pass");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_autoLogin", Name="__auto_login", DbType="bit", AutoSync=AutoSync.Never)]
		public System.Nullable<bool> AutoLogin
		{
			get
			{
				return this._autoLogin;
			}
			set
			{
				if ((this._autoLogin != value))
				{
					this.SendPropertyChanging();
					this._autoLogin = value;
					this.SendPropertyChanged("AutoLogin");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_deleted", Name="__deleted", DbType="bit", AutoSync=AutoSync.Never, CanBeNull=false)]
		public bool Deleted
		{
			get
			{
				return this._deleted;
			}
			set
			{
				// Deleted is a plain column flag here; setting it only raises the change events
				// and does not remove any row or detach any children.
				if ((this._deleted != value))
				{
					this.SendPropertyChanging();
					this._deleted = value;
					this.SendPropertyChanged("Deleted");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_updateTick", Name="__update_tick", DbType="bigint", AutoSync=AutoSync.Never, CanBeNull=false)]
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
					// UpdateTick is only stored; no code in this class advances it on its own when
					// other properties change.
					this._updateTick = value;
					this.SendPropertyChanged("UpdateTick");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_dataStatus", Name="__data_status", DbType="varchar(12)", AutoSync=AutoSync.Never)]
		public string DataStatus
		{
			get
			{
				return this._dataStatus;
			}
			set
			{
				if ((this._dataStatus != value))
				{
					this.SendPropertyChanging();
					this._dataStatus = value;
					this.SendPropertyChanged("DataStatus");
				}
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage="_syncStatus", Name="__sync_status", DbType="varchar(12)", AutoSync=AutoSync.Never)]
		public string SyncStatus
		{
			get
			{
				return this._syncStatus;
			}
			set
			{
				if ((this._syncStatus != value))
				{
					this.SendPropertyChanging();
					this._syncStatus = value;
					this.SendPropertyChanged("SyncStatus");
				}
			}
		}

		/// <summary>
		/// Rows of the child table whose ShopID equals this ID. The setter swaps the collection
		/// without raising any property events; the replacement keeps whatever callbacks it was
		/// built with, not the ones wired in the constructor.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Association(Storage="_dbAlbum", OtherKey="ShopID", ThisKey="ID", Name="fk_db_album_0")]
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

		/// <summary>
		/// Customers are linked by their ShopID in the same way as albums.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Association(Storage="_dbCustomer", OtherKey="ShopID", ThisKey="ID", Name="fk_db_customer_0")]
		public EntitySet<DbCustomer> DbCustomer
		{
			get
			{
				return this._dbCustomer;
			}
			set
			{
				this._dbCustomer = value;
			}
		}

		/// <summary>
		/// Same ID-to-ShopID link for shop activity rows.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Association(Storage="_dbShopActivity", OtherKey="ShopID", ThisKey="ID", Name="fk_db_shop_activity_1")]
		public EntitySet<DbShopActivity> DbShopActivity
		{
			get
			{
				return this._dbShopActivity;
			}
			set
			{
				this._dbShopActivity = value;
			}
		}

		/// <summary>
		/// Same ID-to-ShopID link for shop album rows; this association is separate from DbAlbum.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Association(Storage="_dbShopAlbum", OtherKey="ShopID", ThisKey="ID", Name="fk_db_shop_album_0")]
		public EntitySet<DbShopAlbum> DbShopAlbum
		{
			get
			{
				return this._dbShopAlbum;
			}
			set
			{
				this._dbShopAlbum = value;
			}
		}

		/// <summary>
		/// Same ID-to-ShopID link for shop music rows.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Association(Storage="_dbShopMusic", OtherKey="ShopID", ThisKey="ID", Name="fk_db_shop_music_0")]
		public EntitySet<DbShopMusic> DbShopMusic
		{
			get
			{
				return this._dbShopMusic;
			}
			set
			{
				this._dbShopMusic = value;
			}
		}

		/// <summary>
		/// Same ID-to-ShopID link for shop series rows.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Association(Storage="_dbShopSeries", OtherKey="ShopID", ThisKey="ID", Name="fk_db_shop_series_1")]
		public EntitySet<DbShopSeries> DbShopSeries
		{
			get
			{
				return this._dbShopSeries;
			}
			set
			{
				this._dbShopSeries = value;
			}
		}
		#endregion	
		
		/// <summary>
		/// Each EntitySet gets an attach action, called when an entity is added, and a detach
		/// action, called when one is removed. This keeps the child's DbShop reference in step with
		/// the collection it sits in.
		/// </summary>
		public DbShop()
		{
			// Without these callbacks, adding an album to DbAlbum would leave the album's own
			// DbShop reference unset.
			this._dbAlbum = new EntitySet<DbAlbum>(new Action<DbAlbum>(this.DbAlbum_Attach), new Action<DbAlbum>(this.DbAlbum_Detach));
			this._dbCustomer = new EntitySet<DbCustomer>(new Action<DbCustomer>(this.DbCustomer_Attach), new Action<DbCustomer>(this.DbCustomer_Detach));
			this._dbShopActivity = new EntitySet<DbShopActivity>(new Action<DbShopActivity>(this.DbShopActivity_Attach), new Action<DbShopActivity>(this.DbShopActivity_Detach));
			this._dbShopAlbum = new EntitySet<DbShopAlbum>(new Action<DbShopAlbum>(this.DbShopAlbum_Attach), new Action<DbShopAlbum>(this.DbShopAlbum_Detach));
			this._dbShopMusic = new EntitySet<DbShopMusic>(new Action<DbShopMusic>(this.DbShopMusic_Attach), new Action<DbShopMusic>(this.DbShopMusic_Detach));
			this._dbShopSeries = new EntitySet<DbShopSeries>(new Action<DbShopSeries>(this.DbShopSeries_Attach), new Action<DbShopSeries>(this.DbShopSeries_Detach));
		}

		#region Attachment handlers

		/// <summary>
		/// Raises this shop's PropertyChanging first, so a tracker records the shop as modified,
		/// then points the added album back at this shop.
		/// </summary>
		private void DbAlbum_Attach(DbAlbum entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = this;
		}
		
		/// <summary>
		/// Clears the removed album's back-reference after raising PropertyChanging on this shop.
		/// </summary>
		private void DbAlbum_Detach(DbAlbum entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = null;
		}
		
		/// <summary>
		/// Same attach pattern as for albums, for a customer added to DbCustomer.
		/// </summary>
		private void DbCustomer_Attach(DbCustomer entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = this;
		}
		
		/// <summary>
		/// Same detach pattern as for albums, for a customer removed from DbCustomer.
		/// </summary>
		private void DbCustomer_Detach(DbCustomer entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = null;
		}
		
		/// <summary>
		/// Attach pattern for a shop activity added to DbShopActivity.
		/// </summary>
		private void DbShopActivity_Attach(DbShopActivity entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = this;
		}
		
		/// <summary>
		/// Detach pattern for a shop activity removed from DbShopActivity.
		/// </summary>
		private void DbShopActivity_Detach(DbShopActivity entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = null;
		}
		
		/// <summary>
		/// Attach pattern for a shop album added to DbShopAlbum.
		/// </summary>
		private void DbShopAlbum_Attach(DbShopAlbum entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = this;
		}
		
		/// <summary>
		/// Detach pattern for a shop album removed from DbShopAlbum.
		/// </summary>
		private void DbShopAlbum_Detach(DbShopAlbum entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = null;
		}
		
		/// <summary>
		/// Attach pattern for a shop music row added to DbShopMusic.
		/// </summary>
		private void DbShopMusic_Attach(DbShopMusic entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = this;
		}
		
		/// <summary>
		/// Detach pattern for a shop music row removed from DbShopMusic.
		/// </summary>
		private void DbShopMusic_Detach(DbShopMusic entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = null;
		}
		
		/// <summary>
		/// Attach pattern for a shop series row added to DbShopSeries.
		/// </summary>
		private void DbShopSeries_Attach(DbShopSeries entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = this;
		}
		
		/// <summary>
		/// Detach pattern for a shop series row removed from DbShopSeries.
		/// </summary>
		private void DbShopSeries_Detach(DbShopSeries entity)
		{
			this.SendPropertyChanging();
			entity.DbShop = null;
		}
		#endregion
		
		#region Events
		
		/// <summary>
		/// Occurs before a property value changes.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		/// <summary>
		/// Occurs after a property value has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raises the PropertyChanging event.
		/// </summary>
		protected virtual void SendPropertyChanging() 
		{
		    // With no subscribers the event field is null and the call is skipped, so setters work
		    // the same on entities that nothing tracks.
		    if ((this.PropertyChanging != null))
		    {
		        // Always sends the shared empty-name args, whichever property or child collection
		        // triggered the call.
		        this.PropertyChanging(this, emptyChangingEventArgs);
		    }
		}
		
		/// <summary>
		/// Virtual like SendPropertyChanging, so a subclass can change how both notifications are
		/// delivered for every setter and handler above.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
		    if ((this.PropertyChanged != null))
		    {
		        // A new args object is built per call because, unlike the changing event, it
		        // carries the specific property name.
		        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		    }
		}

		#endregion

	}
}
