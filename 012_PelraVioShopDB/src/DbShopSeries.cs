/*
 * Maps one row of the db_shop_series table to an object for DbLinq, and carries the table's CREATE
 * TABLE text in an EntityAttribute. Each column setter skips equal values; otherwise it raises
 * PropertyChanging, stores the value and raises PropertyChanged with the property name. The DbShop
 * and DbShopPhoto references update the ShopID and ShopPhotoID keys when reassigned. They also
 * call Remove on the old linked object's DbShopSeries collection and Add on the new one's.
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
	/// The DDL and the column mappings must list the same columns with the same types, for example
	/// price as decimal(12,2) in both.
	/// </summary>
	[Table(Name="main.db_shop_series")]
	[EntityAttribute(
@"
CREATE TABLE [db_shop_series](
[_id] varchar(32) PRIMARY KEY NOT NULL
,[shop_id] varchar(32) references [db_shop] ([_id])
,[shop_photo_id] varchar(32) references [db_shop_photo] ([_id])
,[name] varchar(32)
,[detail] varchar(4000)
,[price] decimal(12,2)
,[onsale] bit
,[create_date] datetime
,[files] varchar(2000)
,[__deleted] bit NOT NULL
,[__data_status] varchar(12)
,[__sync_status] varchar(12)
);
")]
	
	[Resource("shop_series")]
	public class DbShopSeries : ResourceEntity , IDBEntity, global::System.ComponentModel.INotifyPropertyChanging, global::System.ComponentModel.INotifyPropertyChanged
	{
	
		public DbShopSeries()
		{
		}

		private System.Nullable<System.DateTime> _createDate;
		/// <summary>
		/// AutoSync.Never means the mapping never refreshes this value from the database after a
		/// save.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_createDate", Name="create_date", DbType="datetime", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public System.Nullable<System.DateTime> CreateDate
		{
			get { return _createDate; }
			set
			{
				// The nullable comparison counts null to a date as a change and null to null as
				// none, so repeated assignments raise no events.
				if ((_createDate != value))
				{
					this.SendPropertyChanging();
					this._createDate = value;
					this.SendPropertyChanged("CreateDate");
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
				if ((_detail != value))
				{
					this.SendPropertyChanging();
					this._detail = value;
					this.SendPropertyChanged("Detail");
				}
			}
		}
		
		/// <summary>
		/// Files is stored as one plain string; nothing here splits or checks its content.
		/// </summary>
		private string _files;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_files", Name="files", DbType="varchar(2000)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string Files
		{
			get { return _files; }
			set
			{
				if ((_files != value))
				{
					this.SendPropertyChanging();
					this._files = value;
					this.SendPropertyChanged("Files");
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
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_name", Name="name", DbType="varchar(32)", AutoSync=AutoSync.Never)]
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
		
		private System.Nullable<decimal> _price;
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_price", Name="price", DbType="decimal(12,2)", AutoSync=AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public System.Nullable<decimal> Price
		{
			get { return _price; }
			set
			{
				// Decimal equality ignores trailing zeros, so changing 10.5 to 10.50 raises no
				// events, while null to 0 does.
				if ((_price != value))
				{
					this.SendPropertyChanging();
					this._price = value;
					this.SendPropertyChanged("Price");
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
				// Only the key changes here; _dbShop keeps its previous object until the DbShop
				// property is set.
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
		/// Holds the linked DbShopPhoto, joined through ShopPhotoID to the photo's ID.
		/// </summary>
		private DbLinq.Data.Linq.EntityRef<DbShopPhoto> _dbShopPhoto;
			
[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_dbShopPhoto", OtherKey="ID", ThisKey="ShopPhotoID", Name="fk_db_shop_series_0", IsForeignKey=true)]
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
				// Assigning the current photo again exits without touching any collection.
				if ((previousValue != value))
				{
					if ((previousValue != null))
					{
						// Clearing the reference first means a callback from Remove that sets null
						// finds nothing to change and stops.
						this._dbShopPhoto.Entity = null;
						previousValue.DbShopSeries.Remove(this);
					}
					// Storing the new photo before Add lets a callback with the same photo return
					// at once.
					this._dbShopPhoto.Entity = value;
					if ((value != null))
					{
						value.DbShopSeries.Add(this);
						// Written straight to the field, so no change event fires for ShopPhotoID.
						this._shopPhotoID = value.ID;
					}
					else
					{
						// A null photo leaves shop_photo_id null.
						this._shopPhotoID = default(string);
					}
					
				}
			}
		}
		
		private DbLinq.Data.Linq.EntityRef<DbShop> _dbShop;
			
[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_dbShop", OtherKey="ID", ThisKey="ShopID", Name="fk_db_shop_series_1", IsForeignKey=true)]
[global::System.Diagnostics.DebuggerNonUserCode()]
		public DbShop DbShop
		{
			get
			{
				return this._dbShop.Entity;
			}
			set
			{
				// Follows the DbShopPhoto steps, using ShopID and the shop's DbShopSeries
				// collection.
				var previousValue = this._dbShop.Entity;
				if ((previousValue != value))
				{
					if ((previousValue != null))
					{
						this._dbShop.Entity = null;
						previousValue.DbShopSeries.Remove(this);
					}
					this._dbShop.Entity = value;
					if ((value != null))
					{
						value.DbShopSeries.Add(this);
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
		/// The shared empty-name args avoid an allocation per set, but they give no property name
		/// to PropertyChanging listeners.
		/// </summary>
		private static global::System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new global::System.ComponentModel.PropertyChangingEventArgs("");
			
		public event global::System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
/// <summary>
/// Fires before the backing field changes; it is virtual, so a derived class can extend it.
/// </summary>
protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
/// <summary>
/// Fires after the field is stored, naming the property in a new args object.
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
