/*
 * Maps a key–value configuration row onto a change-notifying entity, with a primary-key Key of up
 * to 32 characters and a Value of up to 1024. The setters of both mapped columns run the
 * OnXChanging hook, PropertyChanging, the write, PropertyChanged and the OnXChanged hook, in that
 * order, and only when the value differs. ID and Deleted are plain auto-properties outside the
 * column mapping.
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
	[Table(Name="main.DbsYsConfig")]
	[Entity(@"
CREATE TABLE [DbsYsConfig](
[Key] varchar(32) PRIMARY KEY NOT NULL
,[Value] varchar(1024) NOT NULL
   
);
")]
	public partial class DbsYsConfig : INotifyPropertyChanging, INotifyPropertyChanged , IDBEntity
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs("");

		private string _key;
		
		private string _value;

		public DbsYsConfig()
		{
			 OnCreated();
		}
		
		[Column(Storage="_key", Name="Key", DbType="varchar(32)", IsPrimaryKey=true, AutoSync=AutoSync.Never, CanBeNull=false)]
		[DebuggerNonUserCode()]
		public string Key
		{
			get
			{
				return _key;
			}
			set
			{
				// Key is the primary key, and an equal string skips the whole notification
				// sequence.
				if ((_key != value))
				{
					this.OnKeyChanging(value);
					this.SendPropertyChanging();
					this._key = value;
					this.SendPropertyChanged("Key");
					this.OnKeyChanged();
				}
			}
		}
		
		[Column(Storage="_value", Name="Value", DbType="varchar(1024)", AutoSync=AutoSync.Never, CanBeNull=false)]
		[DebuggerNonUserCode()]
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				if ((_value != value))
				{
					this.OnValueChanging(value);
					this.SendPropertyChanging();
					this._value = value;
					this.SendPropertyChanged("Value");
					this.OnValueChanged();
				}
			}
		}
    
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Passes the shared empty-name arguments, so subscribers cannot tell which property is
		/// changing.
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
		partial void OnCreated();
		partial void OnKeyChanging(string value);
		partial void OnKeyChanged();
		partial void OnValueChanging(string value);
		partial void OnValueChanged();
		#endregion

        /// <summary>
        /// ID carries no Column attribute and is separate from the Key primary key; setting it
        /// raises no events.
        /// </summary>
        public string ID { get; set; }
        public bool Deleted { get; set; }
	}
}
#pragma warning restore 1591
