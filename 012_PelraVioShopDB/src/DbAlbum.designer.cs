using System;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Reflection.Emit;
using DbLinq;
using DbLinq.Sqlite;
using DbLinq.Data.Linq;
using Mivinex.Resources;
using System.Collections.Generic;
using Mivinex.Net.Restful;
using PelraVio.SDK.RemoteModels;

namespace PelraVio.Shop.DB
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="main.db_album")]
	[EntityAttribute(@"
CREATE TABLE [db_album](
[_id] varchar(32) PRIMARY KEY NOT NULL
,[name] varchar(32)
,[description] varchar(256)
,[total] int NOT NULL
,[size] int NOT NULL
,[template] varchar(1000)
,[customer_id] varchar(32) REFERENCES [db_customer] ([_id])
,[shop_id] varchar(32) REFERENCES [db_shop] ([_id])
,[photos] varchar(1000) --本地使用存照片的数组
,[video] bit
,[is_auto_build] bit
,[__avatar] varchar(256) --源文件本地储存地址,绝对路径
,[__file_path] varchar(256) --源文件本地储存地址,绝对路径
,[__deleted] bit NOT NULL
,[__update_tick] bigint NOT NULL
,[__data_status] varchar(12)
,[__sync_status] varchar(12)
,[__photo_status] varchar(12) --照片同步状态
);")]
    [global::Mivinex.Resources.Resource("customer/{customer_id}/album")]
	public class DbAlbum : ResourceEntity, IResourceEntity, IDBEntity, INotifyPropertyChanging, INotifyPropertyChanged
	{
	
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);
        
		private string _avatar;
		
		private string _customerID;
		
		private string _dataStatus;
		
		private bool _deleted;
		
		private string _description;
		
		private string _filePath;
		
		private string _id;
		
		private bool? _isAutoBuild;
		
		private string _name;
		
		private string _photos;
		
		private string _photoStatus;
		
		private string _shopID;
		
		private int _size;
		
		private string _syncStatus;
		
		private string _template;
		
		private int _total;
		
		private long _updateTick;
		
		private bool? _video;
		
		private EntityRef<DbShop> _dbShop = default(EntityRef<DbShop>);

		private EntityRef<DbCustomer> _dbCustomer = default(EntityRef<DbCustomer>);    
		public DbAlbum()
		{
		}

        public override IResult<BaseRemoteModel> RemoteInsert(SRestRequest request)
        {
            request.AddDictionary(this.ToDictionary());
            if (FilePath != null)
            {
                request.AddFile("file", this.FilePath);
            }
            return request.POST<BaseRemoteModel>(GetResourcePath());
        }
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_avatar", Name="__avatar", DbType="varchar(256)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string Avatar
		{
			get
			{
				return this._avatar;
			}
			set
			{
				if ((this._avatar != value))
				{
					this.SendPropertyChanging();
					this._avatar = value;
					this.SendPropertyChanged("Avatar");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_customerID", Name="customer_id", DbType="varchar(32)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string CustomerID
		{
			get
			{
				return this._customerID;
			}
			set
			{
				if ((this._customerID != value))
				{
					this.SendPropertyChanging();
					this._customerID = value;
					this.SendPropertyChanged("CustomerID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dataStatus", Name="__data_status", DbType="varchar(12)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_deleted", Name="__deleted", DbType="bit", CanBeNull=false, AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_description", Name="description", DbType="varchar(256)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_filePath", Name="__file_path", DbType="varchar(256)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string FilePath
		{
			get
			{
				return this._filePath;
			}
			set
			{
				if ((this._filePath != value))
				{
					this.SendPropertyChanging();
					this._filePath = value;
					this.SendPropertyChanged("FilePath");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", Name="_id", DbType="varchar(32)", IsPrimaryKey=true, CanBeNull=false, AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_isAutoBuild", Name="is_auto_build", DbType="bit", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public bool? IsAutoBuild
		{
			get
			{
				return this._isAutoBuild;
			}
			set
			{
				if ((this._isAutoBuild != value))
				{
					this.SendPropertyChanging();
					this._isAutoBuild = value;
					this.SendPropertyChanged("IsAutoBuild");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_name", Name="name", DbType="varchar(32)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_photos", Name="photos", DbType="varchar(1000)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_photoStatus", Name="__photo_status", DbType="varchar(12)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string PhotoStatus
		{
			get
			{
				return this._photoStatus;
			}
			set
			{
				if ((this._photoStatus != value))
				{
					this.SendPropertyChanging();
					this._photoStatus = value;
					this.SendPropertyChanged("PhotoStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_shopID", Name="shop_id", DbType="varchar(32)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string ShopID
		{
			get
			{
				return this._shopID;
			}
			set
			{
				if ((this._shopID != value))
				{
					this.SendPropertyChanging();
					this._shopID = value;
					this.SendPropertyChanged("ShopID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_size", Name="size", DbType="int", IsPrimaryKey=false, CanBeNull=false, AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public int Size
		{
			get
			{
				return this._size;
			}
			set
			{
				if ((this._size != value))
				{
					this.SendPropertyChanging();
					this._size = value;
					this.SendPropertyChanged("Size");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_syncStatus", Name="__sync_status", DbType="varchar(12)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_template", Name="template", DbType="varchar(1000)", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public string Template
		{
			get
			{
				return this._template;
			}
			set
			{
				if ((this._template != value))
				{
					this.SendPropertyChanging();
					this._template = value;
					this.SendPropertyChanged("Template");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_total", Name="total", DbType="int", IsPrimaryKey=false, CanBeNull=false, AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public int Total
		{
			get
			{
				return this._total;
			}
			set
			{
				if ((this._total != value))
				{
					this.SendPropertyChanging();
					this._total = value;
					this.SendPropertyChanged("Total");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_updateTick", Name="__update_tick", DbType="bigint", IsPrimaryKey=false, CanBeNull=false, AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_video", Name="video", DbType="bit", AutoSync=global::System.Data.Linq.Mapping.AutoSync.Never)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public bool? Video
		{
			get
			{
				return this._video;
			}
			set
			{
				if ((this._video != value))
				{
					this.SendPropertyChanging();
					this._video = value;
					this.SendPropertyChanged("Video");
				}
			}
		}
        
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_dbShop", OtherKey="ID", ThisKey="ShopID", Name="fk_db_album_0", IsForeignKey=true)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public DbShop DbShop
		{
			get
			{
				return this._dbShop.Entity;
			}
			set
			{
				DbShop previousValue = this._dbShop.Entity;
				if (((object)previousValue != (object)value))
				{
					if ((previousValue != null))
					{
						this._dbShop.Entity = null;
						previousValue.DbAlbum.Remove(this);
					}
					this._dbShop.Entity = value;
					if ((value != null))
					{
						value.DbAlbum.Add(this);
						this._shopID = value.ID;
					}
					else
					{
						this._shopID = default(string);
					}
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_dbCustomer", OtherKey="ID", ThisKey="CustomerID", Name="fk_db_album_1", IsForeignKey=true)]
		[global::System.Diagnostics.DebuggerNonUserCode()]
		public DbCustomer DbCustomer
		{
			get
			{
				return this._dbCustomer.Entity;
			}
			set
			{
				DbCustomer previousValue = this._dbCustomer.Entity;
				if (((object)previousValue != (object)value))
				{
					if ((previousValue != null))
					{
						this._dbCustomer.Entity = null;
						previousValue.DbAlbum.Remove(this);
					}
					this._dbCustomer.Entity = value;
					if ((value != null))
					{
						value.DbAlbum.Add(this);
						this._customerID = value.ID;
					}
					else
					{
						this._customerID = default(string);
					}
				}
			}
		}
		
		/// <summary>
		/// Set by DbMember's album set. db_album has no member column, so it is kept in memory only.
		/// </summary>
		public DbMember DbMember { get; set; }
		
        public event PropertyChangingEventHandler PropertyChanging;
        
		public event PropertyChangedEventHandler PropertyChanged;
        
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
