/*
 * Keeps the ordered items of one KKListView and reports each change to it through
 * DoItemCollectionChanged. Add and Insert set the item's Parent, so later property changes on the
 * item reach the view. The string overload builds the item, loading its thumbnail, before adding
 * it. A change to one item reports that item, and a batch removal reports the whole list once.
 */
using System.Collections;
using System.Collections.Generic;

namespace Mivinex.WinForm {
	public class KKListViewItemCollection : IList<KKListViewItem>{
		public KKListViewItemCollection(KKListView parent){
			Parent = parent;
		}
		public KKListView Parent { get; private set; }
		List<KKListViewItem> l = new List<KKListViewItem> ();
		public int IndexOf(KKListViewItem item){
			return l.IndexOf (item);
		}

		public void Insert(int index, KKListViewItem item){
			l.Insert (index, item);
			item.Parent = Parent;
			Parent.DoItemCollectionChanged (item);
		}

		public void RemoveAt(int index){
			KKListViewItem item = l [index];
			l.RemoveAt (index);
			Parent.DoItemCollectionChanged (item);
		}

		public KKListViewItem this[int index]{
			get { return l [index]; }
			set { l [index] = value; Parent.DoItemCollectionChanged (value); }
		}

		public void Add(KKListViewItem item){
			item.Parent = Parent;
			l.Add (item);
			Parent.DoItemCollectionChanged (item);
		}

		public void Add(string path, KKListViewGroup group){
			Add(new KKListViewItem (path, group));
		}

		public void Clear(){
			l.Clear ();
			// The cast selects the single-item overload, since a bare null would fit both it and
			// the list overload.
			Parent.DoItemCollectionChanged ((KKListViewItem)null);
		}

		public bool Contains(KKListViewItem item){
			return l.Contains (item);
		}

		public void CopyTo(KKListViewItem[] array, int arrayIndex){
			l.CopyTo (array, arrayIndex);
		}

		public int Count {
			get { return l.Count; }
		}

		public bool IsReadOnly {
			get { return false; }
		}

		public bool Remove(KKListViewItem item){
			bool e = l.Remove (item);
			if (e) {
				Parent.DoItemCollectionChanged (item);
			}
			return e;
		}
		public IEnumerator<KKListViewItem> GetEnumerator(){
			return l.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator(){
			return l.GetEnumerator ();
		}
		/// <summary>
		/// Removes each listed item that is present and ignores absent ones, then notifies the view
		/// once with the whole input list.
		/// </summary>
		public void Remove(IList<KKListViewItem> items){
			foreach (KKListViewItem item in items) {
				l.Remove (item);
			}
			Parent.DoItemCollectionChanged (items);
		}
	}
}
