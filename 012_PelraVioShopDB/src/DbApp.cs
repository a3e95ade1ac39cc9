/*
 * Maps one row of the db_app table to an object that DbLinq can load and save, and carries the
 * table's CREATE TABLE text and a resource path template as attributes. Each column property keeps
 * its value in a private field. Its setter does nothing when the new value equals the stored one.
 * Otherwise it raises PropertyChanging, writes the field, then raises PropertyChanged with the
 * property's name. The DbCustomer association keeps both sides linked: it moves the app between
 * customers' DbApp collections and copies the customer's ID into the foreign key field.
 */
#pragma warning disable 1591

namespace PelraVio.Shop.DB
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using DbLinq.Data.Linq;
	using DbLinq.Vendor;
	
	/// <summary>
	/// The mapped name has a "main." prefix while the embedded SQL creates [db_app]. In that SQL,
	/// __deleted and __update_tick are NOT NULL, which matches CanBeNull = false on Deleted and
	/// UpdateTick, and customer_id references db_customer's _id.
	/// </summary>
	[Table(Name = "main.db_app")]
	[global::Mivinex.Resources.Resource("customer/{customer_id}/app")]
	[Entity(@"
CREATE TABLE [db_app](
[_id] varchar(32) PRIMARY KEY NOT NULL
,[name] varchar(50)
,[photos] varchar(20)
,[download_not] int
,[download_sum] int
,[customer_id] varchar(32) REFERENCES [db_customer] ([_id])
,[__deleted] bit NOT NULL
,[__update_tick] bigint NOT NULL
,[__data_status] varchar(12)
,[__sync_status] varchar(12)
);")]
	public class DbApp : ResourceEntity, IResourceEntity, IDBEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name is passed on every PropertyChanging
		/// event, so a listener cannot tell from the event which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _customerID;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_customerID", Name = "customer_id", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
		public string CustomerID
		{
			get
			{
				return this._customerID;
			}
			set
			{
				// Assigning CustomerID here changes only the key string; the DbCustomer reference
				// held in _dbCustomer is not reloaded or cleared by this setter.
				if ((this._customerID != value))
				{
					this.SendPropertyChanging();
					this._customerID = value;
					this.SendPropertyChanged("CustomerID");
				}
			}
		}

		private string _dataStatus;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_dataStatus", Name = "__data_status", DbType = "varchar(12)", AutoSync = AutoSync.Never)]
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

		private bool _deleted;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_deleted", Name = "__deleted", DbType = "bit", AutoSync = AutoSync.Never, CanBeNull = false)]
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

		private Nullable<int> _downloadNot;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_downloadNot", Name = "download_not", DbType = "int", AutoSync = AutoSync.Never)]
		public Nullable<int> DownloadNot
		{
			get
			{
				return this._downloadNot;
			}
			set
			{
				// The != between Nullable<int> values treats null and null as equal, and null and
				// 0 as different, so setting null over null raises no events while null to 0 does.
				if ((this._downloadNot != value))
				{
					this.SendPropertyChanging();
					this._downloadNot = value;
					this.SendPropertyChanged("DownloadNot");
				}
			}
		}

		private Nullable<int> _downloadSum;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_downloadSum", Name = "download_sum", DbType = "int", AutoSync = AutoSync.Never)]
		public Nullable<int> DownloadSum
		{
			get
			{
				return this._downloadSum;
			}
			set
			{
				if ((this._downloadSum != value))
				{
					this.SendPropertyChanging();
					this._downloadSum = value;
					this.SendPropertyChanged("DownloadSum");
				}
			}
		}

		private string _id;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_id", Name = "_id", DbType = "varchar(32)", IsPrimaryKey = true, AutoSync = AutoSync.Never, CanBeNull = false)]
		public string ID
		{
			get
			{
				return this._id;
			}
			set
			{
				if ((this._id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("ID");
				}
			}
		}

		private string _name;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_name", Name = "name", DbType = "varchar(50)", AutoSync = AutoSync.Never)]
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
					this.SendPropertyChanged("Name");
				}
			}
		}

		private string _photos;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_photos", Name = "photos", DbType = "varchar(20)", AutoSync = AutoSync.Never)]
		public string Photos
		{
			get
			{
				return this._photos;
			}
			set
			{
				if ((this._photos != value))
				{
					this.SendPropertyChanging();
					this._photos = value;
					this.SendPropertyChanged("Photos");
				}
			}
		}

		private string _syncStatus;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_syncStatus", Name = "__sync_status", DbType = "varchar(12)", AutoSync = AutoSync.Never)]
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

		private long _updateTick;
		[global::System.Diagnostics.DebuggerNonUserCode()]
		[Column(Storage = "_updateTick", Name = "__update_tick", DbType = "bigint", AutoSync = AutoSync.Never, CanBeNull = false)]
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

		/// <summary>
		/// The default EntityRef holds no customer until one is assigned through DbCustomer or
		/// loaded for this row.
		/// </summary>
		private DbLinq.Data.Linq.EntityRef<DbCustomer> _dbCustomer = default(DbLinq.Data.Linq.EntityRef<DbCustomer>);

		[Association(Name = "fk_db_app_0", Storage = "_dbCustomer", ThisKey = "CustomerID", OtherKey = "ID", IsForeignKey = true)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public DbCustomer DbCustomer
		{
			get
			{
				return _dbCustomer.Entity;
			}
			set
			{
				DbCustomer previousValue = this._dbCustomer.Entity;
				// Uses a reference comparison through the object casts, so a different instance
				// representing the same customer still counts as a change and triggers the move
				// below.
				if (((object)previousValue != (object)value))
				{
					if ((previousValue != null))
					{
						// The reference is cleared before Remove. If that collection's removal
						// code sets DbCustomer back to null, the re-entered setter finds null
						// already stored and returns without looping.
						this._dbCustomer.Entity = null;
						previousValue.DbApp.Remove(this);
					}
					this._dbCustomer.Entity = value;
					if ((value != null))
					{
						value.DbApp.Add(this);
						// Writes the field directly, so no CustomerID change events fire. For
						// example, moving the app from customer A to B removes it from A.DbApp,
						// adds it to B.DbApp, and sets _customerID to B.ID.
						this._customerID = value.ID;
					}
					else
					{
						// Clearing the customer also clears the foreign key, leaving the nullable
						// customer_id column null.
						this._customerID = default(string);
					}
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			// When nothing is subscribed, the call does nothing. The method is virtual, so a
			// subclass can change how notifications are sent.
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// Unlike the changing event, this creates new event args on each call so listeners
				// receive the name of the property that changed.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

	}
}
#pragma warning restore 1591
