// Stand-in for DbLinq's EntitySet/EntityRef (DbLinq is not served by any registry here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DbLinq.Data.Linq
{
    /// <summary>
    /// The many side of an association, kept in memory: Add and Remove call the entity's attach
    /// and detach handlers so both sides of the link stay in step. It is not loaded from the
    /// database.
    /// </summary>
    public sealed class EntitySet<TEntity> : IEnumerable<TEntity> where TEntity : class
    {
        private readonly List<TEntity> _items = new List<TEntity>();
        private readonly Action<TEntity> _onAdd;
        private readonly Action<TEntity> _onRemove;

        public EntitySet(Action<TEntity> onAdd, Action<TEntity> onRemove)
        {
            _onAdd = onAdd;
            _onRemove = onRemove;
        }

        public void Add(TEntity entity)
        {
            if (entity == null || _items.Contains(entity))
            {
                return;
            }
            _items.Add(entity);
            if (_onAdd != null)
            {
                _onAdd(entity);
            }
        }

        public bool Remove(TEntity entity)
        {
            if (!_items.Remove(entity))
            {
                return false;
            }
            if (_onRemove != null)
            {
                _onRemove(entity);
            }
            return true;
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The one side of an association. A row read by the DataContext gets a deferred source,
    /// which loads the referenced row on the first read of Entity.
    /// </summary>
    public struct EntityRef<TEntity> where TEntity : class
    {
        private TEntity _entity;
        private IEnumerable<TEntity> _source;

        public EntityRef(IEnumerable<TEntity> source)
        {
            _entity = null;
            _source = source;
        }

        public TEntity Entity
        {
            get
            {
                if (_source != null)
                {
                    _entity = _source.FirstOrDefault();
                    _source = null;
                }
                return _entity;
            }
            set
            {
                _entity = value;
                _source = null;
            }
        }
    }
}
