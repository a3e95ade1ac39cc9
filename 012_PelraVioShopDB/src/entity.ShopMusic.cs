/*
 * Maps a row of the local db_shop_music table, which holds a name and a path for a shop, to an
 * object DbLinq can track. As with DbPhoto, each column setter raises PropertyChanging and
 * PropertyChanged only when the stored value actually changes. The DbShop association keeps the
 * shop's DbShopMusic collection and the _shopID key in step. It declares a resource name but
 * defines no remote request methods of its own.
 */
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
    using Mivinex.Net.Restful;

    /// <summary>
    /// The DDL makes shop_id a nullable reference to db_shop, matching the nullable string ShopID
    /// that the association can clear. The Resource value is a bare name with no placeholders.
    /// </summary>
    [Entity(@"
CREATE TABLE [db_shop_music](
[_id] varchar(32) PRIMARY KEY NOT NULL
,[path] varchar(256)
,[name] varchar(256)
,[shop_id] varchar(32) REFERENCES [db_shop] ([_id])   
,[__deleted] bit NOT NULL
);
")]
    [Table(Name = "main.db_shop_music")]
    [Mivinex.Resources.Resource("shop_music")]
    public class DbShopMusic : ResourceEntity, IDBEntity, INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared args instance reused for every PropertyChanging raise across all DbShopMusic
        /// objects; it names no property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs("");

        private bool _deleted;
        private string _id;
        private string _name;
        private string _path;
        private string _shopID;

        /// <summary>
        /// Default EntityRef holding no shop until one is assigned or loaded through DbShop.
        /// </summary>
        private EntityRef<DbShop> _dbShop = default(EntityRef<DbShop>);

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        public DbShopMusic()
        {
        }

        /// <summary>
        /// Setters here follow the same pattern as elsewhere: an equal value skips all work with no
        /// events, and a different one raises PropertyChanging, writes, then raises
        /// PropertyChanged. Deleted backs the NOT NULL __deleted bit and starts false.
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

        [Column(Storage = "_name", Name = "name", DbType = "varchar(256)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    SendPropertyChanging();
                    _name = value;
                    SendPropertyChanged("Name");
                }
            }
        }

        [Column(Storage = "_path", Name = "path", DbType = "varchar(256)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string Path
        {
            get { return _path; }
            set
            {
                if (_path != value)
                {
                    SendPropertyChanging();
                    _path = value;
                    SendPropertyChanged("Path");
                }
            }
        }

        /// <summary>
        /// Changing this key alone leaves _dbShop and the shops' DbShopMusic collections untouched.
        /// The DbShop setter updates all three and writes _shopID directly, without events.
        /// </summary>
        [Column(Storage = "_shopID", Name = "shop_id", DbType = "varchar(32)", AutoSync = AutoSync.Never)]
        [DebuggerNonUserCode]
        public string ShopID
        {
            get { return _shopID; }
            set
            {
                if (_shopID != value)
                {
                    SendPropertyChanging();
                    _shopID = value;
                    SendPropertyChanged("ShopID");
                }
            }
        }

        /// <summary>
        /// Reference comparison through object decides whether anything changes. The old shop
        /// reference is cleared before this entry is removed from its DbShopMusic, so a re-entrant
        /// null assignment during Remove stops at that check. For example, moving from shop S1 to
        /// S2 removes it from S1.DbShopMusic, adds it to S2.DbShopMusic and sets _shopID to S2.ID.
        /// Assigning null sets _shopID to null.
        /// </summary>
        [Association(Storage = "_dbShop", OtherKey = "ID", ThisKey = "ShopID", Name = "fk_db_shop_music_0", IsForeignKey = true)]
        [DebuggerNonUserCode]
        public DbShop DbShop
        {
            get { return _dbShop.Entity; }
            set
            {
                if ((object)_dbShop.Entity != (object)value)
                {
                    if (_dbShop.Entity != null)
                    {
                        DbShop previousShop = _dbShop.Entity;
                        _dbShop.Entity = null;
                        previousShop.DbShopMusic.Remove(this);
                    }
                    _dbShop.Entity = value;
                    if (value != null)
                    {
                        value.DbShopMusic.Add(this);
                        _shopID = value.ID;
                    }
                    else
                    {
                        _shopID = null;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the handler to a local first, so the null check and the call see the same
        /// delegate even if a listener unsubscribes in between.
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
        /// Builds fresh args carrying the property name on each call, unlike the shared instance
        /// used for the changing event.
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
