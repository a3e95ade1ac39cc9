/*
 * Maps one row of the db_shop_activity table to an object for DbLinq, and carries the table's
 * CREATE TABLE text in an EntityAttribute. Every column property follows one pattern: the setter
 * compares the new value with its backing field and, only when they differ, raises
 * PropertyChanging, stores the value, then raises PropertyChanged with the property name. The
 * DbShop and DbShopPhoto references keep the ShopID and ShopPhotoID keys in step with the linked
 * object. They also call into that object's DbShopActivity collection whenever the link changes.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using DbLinq.Data.Linq;
using DbLinq.Vendor;
using Mivinex.Resources;

namespace PelraVio.Shop.DB
{
	/// <summary>
	/// The DDL text and the ColumnAttribute mappings below describe the same columns, so a column
	/// that is added or renamed has to change in both places.
	/// </summary>
	[Table(Name="main.db_shop_activity")]
	[EntityAttribute(
@"
CREATE TABLE [db_shop_activity](
[_id] varchar(32) PRIMARY KEY NOT NULL
,[shop_id] varchar(32) references [db_shop] ([_id])
,[shop_photo_id] varchar(32) references [db_shop_photo] ([_id])
,[name] varchar(64)
,[detail] varchar(4000)
,[begin_date] date
,[end_date] date
,[customer_limit] int
,[current_amount] int
,[onsale] bit
,[__deleted] bit NOT NULL
,[__data_status] varchar(12)
,[__sync_status] varchar(12)
);
")]
	
	[Resource("shop_activity")]
	public class DbShopActivity : ResourceEntity , IDBEntity, global::System.ComponentModel.INotifyPropertyChanging, global::System.ComponentModel.INotifyPropertyChanged
	{
	
		public DbShopActivity()
		{
		}

		private System.Nullable<System.DateTime> _beginDate;
		/// <summary>
		/// AutoSync.Never tells the LINQ mapping not to read this column back after an insert or
		/// update, so the object keeps whatever value was assigned to it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_beginDate", Name="begin_date", DbType="date", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public System.Nullable<System.DateTime> BeginDate
		{
			get { return _beginDate; }
			set
			{
				// The lifted != on Nullable<DateTime> treats two nulls as equal and a null and a
				// value as different. It compares the full DateTime, including time of day.
				// Assigning the current value therefore raises no events.
				if ((_beginDate != value))
				{
					// PropertyChanging fires before the field changes, so a listener can still
					// read the old value.
					this.SendPropertyChanging();
					this._beginDate = value;
					this.SendPropertyChanged("BeginDate");
				}
			}
		}
		
		private System.Nullable<int> _currentAmount;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_currentAmount", Name="current_amount", DbType="int", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public System.Nullable<int> CurrentAmount
		{
			get { return _currentAmount; }
			set
			{
				// Example: going from 5 to 5 raises nothing, while going from null to 0 raises
				// both events, because null and 0 are different Nullable<int> values.
				if ((_currentAmount != value))
				{
					this.SendPropertyChanging();
					this._currentAmount = value;
					this.SendPropertyChanged("CurrentAmount");
				}
			}
		}
		
		private System.Nullable<int> _customerLimit;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_customerLimit", Name="customer_limit", DbType="int", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public System.Nullable<int> CustomerLimit
		{
			get { return _customerLimit; }
			set
			{
				if ((_customerLimit != value))
				{
					this.SendPropertyChanging();
					this._customerLimit = value;
					this.SendPropertyChanged("CustomerLimit");
				}
			}
		}
		
		private string _dataStatus;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dataStatus", Name="__data_status", DbType="varchar(12)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string DataStatus
		{
			get { return _dataStatus; }
			set
			{
				if ((_dataStatus != value))
				{
					this.SendPropertyChanging();
					this._dataStatus = value;
					this.SendPropertyChanged("DataStatus");
				}
			}
		}
		
		/// <summary>
		/// This is the only non-nullable value-type column: bool, CanBeNull=false and NOT NULL in
		/// the DDL. A new object therefore writes false unless Deleted is set.
		/// </summary>
		private bool _deleted;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_deleted", Name="__deleted", DbType="bit", AutoSync=AutoSync.Never, CanBeNull=false)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public bool Deleted
		{
			get { return _deleted; }
			set
			{
				if ((_deleted != value))
				{
					this.SendPropertyChanging();
					this._deleted = value;
					this.SendPropertyChanged("Deleted");
				}
			}
		}
		
		private string _detail;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_detail", Name="detail", DbType="varchar(4000)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string Detail
		{
			get { return _detail; }
			set
			{
				// String != compares contents, so assigning an equal string from another source
				// raises no events.
				if ((_detail != value))
				{
					this.SendPropertyChanging();
					this._detail = value;
					this.SendPropertyChanged("Detail");
				}
			}
		}
		
		private System.Nullable<System.DateTime> _endDate;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_endDate", Name="end_date", DbType="date", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public System.Nullable<System.DateTime> EndDate
		{
			get { return _endDate; }
			set
			{
				if ((_endDate != value))
				{
					this.SendPropertyChanging();
					this._endDate = value;
					this.SendPropertyChanged("EndDate");
				}
			}
		}
		
		private string _id;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", Name="_id", DbType="varchar(32)", IsPrimaryKey=true, AutoSync=AutoSync.Never, CanBeNull=false)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string ID
		{
			get { return _id; }
			set
			{
				if ((_id != value))
				{
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		private string _name;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_name", Name="name", DbType="varchar(64)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string Name
		{
			get { return _name; }
			set
			{
				if ((_name != value))
				{
					this.SendPropertyChanging();
					this._name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}
		
		private System.Nullable<bool> _onSale;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_onSale", Name="onsale", DbType="bit", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public System.Nullable<bool> OnSale
		{
			get { return _onSale; }
			set
			{
				if ((_onSale != value))
				{
					this.SendPropertyChanging();
					this._onSale = value;
					this.SendPropertyChanged("OnSale");
				}
			}
		}
		
		private string _shopID;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_shopID", Name="shop_id", DbType="varchar(32)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string ShopID
		{
			get { return _shopID; }
			set
			{
				// Setting ShopID changes only the key. The object held in _dbShop stays as it was,
				// so the two can disagree until the DbShop property is assigned.
				if ((_shopID != value))
				{
					this.SendPropertyChanging();
					this._shopID = value;
					this.SendPropertyChanged("ShopID");
				}
			}
		}
		
		private string _shopPhotoID;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_shopPhotoID", Name="shop_photo_id", DbType="varchar(32)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string ShopPhotoID
		{
			get { return _shopPhotoID; }
			set
			{
				if ((_shopPhotoID != value))
				{
					this.SendPropertyChanging();
					this._shopPhotoID = value;
					this.SendPropertyChanged("ShopPhotoID");
				}
			}
		}
		
		private string _syncStatus;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_syncStatus", Name="__sync_status", DbType="varchar(12)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string SyncStatus
		{
			get { return _syncStatus; }
			set
			{
				if ((_syncStatus != value))
				{
					this.SendPropertyChanging();
					this._syncStatus = value;
					this.SendPropertyChanged("SyncStatus");
				}
			}
		}
		
		/// <summary>
		/// Holds the linked DbShopPhoto; the association joins ShopPhotoID here to ID on the photo.
		/// </summary>
		private DbLinq.Data.Linq.EntityRef<DbShopPhoto> _dbShopPhoto;
			
[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_dbShopPhoto", OtherKey="ID", ThisKey="ShopPhotoID", Name="fk_db_shop_activity_0", IsForeignKey=true)]
[global::System.Diagnostics.DebuggerNonUserCode()]
		public DbShopPhoto DbShopPhoto
		{
			get
			{
				return this._dbShopPhoto.Entity;
			}
			set
			{
				var previousValue = this._dbShopPhoto.Entity;
				// Re-assigning the photo that is already linked does nothing, so neither
				// collection is touched.
				if ((previousValue != value))
				{
					if ((previousValue != null))
					{
						// The reference is cleared before Remove runs. If Remove calls back into
						// this setter with null, the nested call sees null on both sides and
						// returns at once instead of looping.
						this._dbShopPhoto.Entity = null;
						previousValue.DbShopActivity.Remove(this);
					}
					// The new reference is stored before Add for the same reason: a callback with
					// the same photo finds it already set.
					this._dbShopPhoto.Entity = value;
					if ((value != null))
					{
						value.DbShopActivity.Add(this);
						// The key is written to the field rather than through ShopPhotoID, so the
						// link change raises no PropertyChanging or PropertyChanged event.
						this._shopPhotoID = value.ID;
					}
					else
					{
						// Unlinking sets the key to null, which the nullable shop_photo_id column
						// accepts.
						this._shopPhotoID = default(string);
					}
					
				}
			}
		}
		
		private DbLinq.Data.Linq.EntityRef<DbShop> _dbShop;
			
[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_dbShop", OtherKey="ID", ThisKey="ShopID", Name="fk_db_shop_activity_1", IsForeignKey=true)]
[global::System.Diagnostics.DebuggerNonUserCode()]
		public DbShop DbShop
		{
			get
			{
				return this._dbShop.Entity;
			}
			// Same steps as DbShopPhoto, applied to ShopID and the shop's DbShopActivity
			// collection.
			set
			{
				var previousValue = this._dbShop.Entity;
				if ((previousValue != value))
				{
					if ((previousValue != null))
					{
						this._dbShop.Entity = null;
						previousValue.DbShopActivity.Remove(this);
					}
					this._dbShop.Entity = value;
					if ((value != null))
					{
						value.DbShopActivity.Add(this);
						this._shopID = value.ID;
					}
					else
					{
						this._shopID = default(string);
					}
					
				}
			}
		}
		/// <summary>
		/// One shared args object with an empty property name serves every PropertyChanging call.
		/// This avoids an allocation per set, but listeners cannot tell which property is about to
		/// change.
		/// </summary>
		private static global::System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new global::System.ComponentModel.PropertyChangingEventArgs("");
			
		public event global::System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
/// <summary>
/// Raised after the field is stored, with a new args object that names the property.
/// </summary>
protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
}
}
