/*
 * Maps one row of the DbSysDirtyData table onto a change-notifying entity: a DataID paired with a
 * Table name, a TryCount and a TimeTick timestamp. When a mapped property gets a different value,
 * its setter runs a fixed sequence: the OnXChanging hook, PropertyChanging, the field write,
 * PropertyChanged with the property name, then the OnXChanged hook. Listeners thus see the old
 * value during PropertyChanging and the new one during PropertyChanged.
 */
using DbLinq.Data.Linq;
using System.Data.Linq.Mapping;
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq.Expressions;
using System.ComponentModel;

namespace PelraVio.Shop.DB
{
	[Table(Name="main.DbSysDirtyData")]
	[Entity(@"
CREATE TABLE MAIN.[DbSysDirtyData](
[ID] varchar(32) PRIMARY KEY NOT NULL
,[DataID] varchar(32) NOT NULL
,[Table] varchar(24) NOT NULL
,[TryCount] int NOT NULL
,[TimeTick] datetime NOT NULL  
);
")]
	public partial class DbSysDirtyData : INotifyPropertyChanging, INotifyPropertyChanged , IDBEntity
	{
		/// <summary>
		/// One instance is shared by every object and setter, and it carries an empty property
		/// name, so PropertyChanging listeners learn only that something is about to change, not
		/// what.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs("");

		private string _dataID;
		
		private string _id;
		
		private string _table;
		
		private DateTime _timeTick;
		
		private int _tryCount;

		/// <summary>
		/// Only calls the OnCreated hook, so fields keep their defaults (null strings, zero
		/// TryCount, DateTime.MinValue TimeTick) until set.
		/// </summary>
		public DbSysDirtyData()
		{
			 OnCreated();
		}
		
		[Column(Storage="_dataID", Name="DataID", DbType="varchar(32)", AutoSync=AutoSync.Never, CanBeNull=false)]
		[DebuggerNonUserCode()]
		public string DataID
		{
			get
			{
				return _dataID;
			}
			set
			{
				// Strings compare by content, so assigning equal text raises no events and calls
				// no hooks.
				if ((_dataID != value))
				{
					this.OnDataIDChanging(value);
					this.SendPropertyChanging();
					this._dataID = value;
					this.SendPropertyChanged("DataID");
					this.OnDataIDChanged();
				}
			}
		}
		
		/// <summary>
		/// ID is the primary key, up to 32 characters, so changing it on an instance changes which
		/// row it identifies.
		/// </summary>
		[Column(Storage="_id", Name="ID", DbType="varchar(32)", IsPrimaryKey=true, AutoSync=AutoSync.Never, CanBeNull=false)]
		[DebuggerNonUserCode()]
		public string ID
		{
			get
			{
				return _id;
			}
			set
			{
				if ((_id != value))
				{
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}
		
		[Column(Storage="_table", Name="Table", DbType="varchar(24)", AutoSync=AutoSync.Never, CanBeNull=false)]
		[DebuggerNonUserCode()]
		public string Table
		{
			get
			{
				return _table;
			}
			set
			{
				if ((_table != value))
				{
					this.OnTableChanging(value);
					this.SendPropertyChanging();
					this._table = value;
					this.SendPropertyChanged("Table");
					this.OnTableChanged();
				}
			}
		}
		
		[Column(Storage="_timeTick", Name="TimeTick", DbType="datetime", AutoSync=AutoSync.Never, CanBeNull=false)]
		[DebuggerNonUserCode()]
		public DateTime TimeTick
		{
			get
			{
				return _timeTick;
			}
			set
			{
				// DateTime inequality compares ticks only, so a value differing just in Kind
				// counts as unchanged and is not stored.
				if ((_timeTick != value))
				{
					this.OnTimeTickChanging(value);
					this.SendPropertyChanging();
					this._timeTick = value;
					this.SendPropertyChanged("TimeTick");
					this.OnTimeTickChanged();
				}
			}
		}
		
		[Column(Storage="_tryCount", Name="TryCount", DbType="int", AutoSync=AutoSync.Never, CanBeNull=false)]
		[DebuggerNonUserCode()]
		public int TryCount
		{
			get
			{
				return _tryCount;
			}
			set
			{
				if ((_tryCount != value))
				{
					this.OnTryCountChanging(value);
					this.SendPropertyChanging();
					this._tryCount = value;
					this.SendPropertyChanged("TryCount");
					this.OnTryCountChanged();
				}
			}
		}
    
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before the field is written; with no subscribers nothing happens.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#region Extensibility Method Definitions
		/// <summary>
		/// A partial hook with no implementing declaration elsewhere in the class has its calls
		/// dropped, so these cost nothing until defined.
		/// </summary>
		partial void OnCreated();
		partial void OnDataIDChanging(string value);
		partial void OnDataIDChanged();
		partial void OnIDChanging(string value);
		partial void OnIDChanged();
		partial void OnTableChanging(string value);
		partial void OnTableChanged();
		partial void OnTimeTickChanging(DateTime value);
		partial void OnTimeTickChanged();
		partial void OnTryCountChanging(int value);
		partial void OnTryCountChanged();
		#endregion

        
        /// <summary>
        /// Unlike the properties above, Deleted has no Column attribute and its setter raises no
        /// change events.
        /// </summary>
        public bool Deleted { get; set; }

	}
}
#pragma warning restore 1591
