/*
 * Keeps the items of one SPhotoListView in a List and ties changes to the view. Add sets the
 * item's Parent, renders its PictureBox, raises the view's content change and re-renders the view.
 * Insert only sets Parent and re-renders the view, and assigning through the indexer only replaces
 * the entry. Remove clears the item's controls first and notifies the view only if the item was in
 * the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
namespace Mivinex.WinForm
{
    public class SPhotoListViewItemCollection : IList<SPhotoListViewItem>
    {

        List<SPhotoListViewItem> _list = new List<SPhotoListViewItem>();

        public SPhotoListViewItemCollection(SPhotoListView photoListView)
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
        public int IndexOf(SPhotoListViewItem item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, SPhotoListViewItem item)
        {
            _list.Insert(index, item);
            item.Parent = PhotoListView;
            this.PhotoListView.ReRender(false);
        }

        public void RemoveAt(int index)
        {
            this.Remove(_list[index]);
        }

        public SPhotoListViewItem this[int index]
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

        public void Add(SPhotoListViewItem item)
        {
            this._list.Add(item);
            item.Parent = this.PhotoListView;
            item.ReRender();
            this.PhotoListView.OnContentChanged();
            this.PhotoListView.ReRender(false);
        }

        /// <summary>
        /// 添加 一个照片列表项
        /// </summary>
        public void Add(Image image, SPhotoListViewGroup group)
        {
            // Wraps the image and group in a new item and goes through Add, so the item is
            // rendered and the view is notified.
            this.Add(new SPhotoListViewItem(image, group));
        }


        public void Clear()
        {
            // This walks a copy because each Remove shrinks the list.
            foreach (var item in this._list.ToArray())
            {
                this.Remove(item);
            }
        }

        public bool Contains(SPhotoListViewItem item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(SPhotoListViewItem[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(SPhotoListViewItem item)
        {
            // The controls are cleared even if the item is not in the list.
            item.ClearControl();
            bool isOk = _list.Remove(item);
            if (isOk)
            {
                this.PhotoListView.OnContentChanged();
                this.PhotoListView.ReRender(false);
            }
            return isOk;
        }

        public IEnumerator<SPhotoListViewItem> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// 移除所有选中的项
        /// </summary>
        /// <param name="items"></param>
        public void Remove(IList<SPhotoListViewItem> items)
        {
            // DoNotRender stays true for the whole loop, and SPhotoListViewGroup.ReRender returns
            // without rebuilding while it is set; once the flag is cleared the view re-renders
            // once more.
            this.PhotoListView.DoNotRender = true;
            foreach (var item in items)
            {
                this.Remove(item);
            }
            this.PhotoListView.DoNotRender = false;
            this.PhotoListView.ReRender(false);
        }
    }
}
