/*
 * Keeps the groups of one SPhotoListView in a List and ties each change to the view. Add and
 * Insert set the group's Parent, render its header, raise the view's content change and ask it to
 * re-render with false. Remove clears the group's controls before removing it. Assigning through
 * the indexer only replaces the list entry and takes none of these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Mivinex.WinForm
{
    public class SPhotoListViewGroupCollection : IList<SPhotoListViewGroup>
    {
        List<SPhotoListViewGroup> _list = new List<SPhotoListViewGroup>();

        public SPhotoListViewGroupCollection(SPhotoListView photoListView)
        {
            this.PhotoListView = photoListView;
        }

        /// <summary>
        /// 所仔的位置
        /// </summary>
        public SPhotoListView PhotoListView
        {
            get;
            private set;
        }

        public void Add(SPhotoListViewGroup group)
        {
            this._list.Add(group);
            group.Parent = this.PhotoListView;
            group.ReRender();
            this.PhotoListView.OnContentChanged();
            this.PhotoListView.ReRender(false);
        }


        public int IndexOf(SPhotoListViewGroup item)
        {
            return this._list.IndexOf(item);
        }

        public void Insert(int index, SPhotoListViewGroup item)
        {
            this._list.Insert(index, item);
            // Parent is set before ReRender because the group's ReRender returns early without
            // one.
            item.Parent = this.PhotoListView;
            item.ReRender();
            this.PhotoListView.OnContentChanged();
            this.PhotoListView.ReRender(false);
        }

        public void RemoveAt(int index)
        {
            // Going through Remove gives index-based removal the same control cleanup and
            // notifications.
            this.Remove(this._list[index]);
        }

        public SPhotoListViewGroup this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                _list[index] = value;
            }
        }

        public void Clear()
        {
            // This iterates over a copy, since each Remove shrinks the list being walked.
            foreach (var item in this._list.ToArray())
            {
                this.Remove(item);
            }
        }

        public bool Contains(SPhotoListViewGroup item)
        {
            return this._list.Contains(item);
        }

        public void CopyTo(SPhotoListViewGroup[] array, int arrayIndex)
        {
            this._list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return this._list.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(SPhotoListViewGroup item)
        {
            // The controls are cleared even if the group is not in this list; the view is notified
            // only when something was actually removed.
            item.ClearControl();
            bool isOk = _list.Remove(item);
            if (isOk)
            {
                this.PhotoListView.OnContentChanged();
                this.PhotoListView.ReRender(false);
            }
            return isOk;
        }

        public IEnumerator<SPhotoListViewGroup> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }



    }
}
