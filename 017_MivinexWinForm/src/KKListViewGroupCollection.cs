/*
 * Keeps the ordered list of groups shown by one KKListView and tells that view about every change.
 * Add, Insert and the indexer setter make the view the group's Parent before storing it. Every
 * mutating call then reports to the view: calls that change one group pass that group, and Clear
 * passes nothing. Reads go straight to the inner list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Mivinex.WinForm {
	public class KKListViewGroupCollection : IList<KKListViewGroup> {
		public KKListViewGroupCollection(KKListView parent){
			Parent = parent;
		}
		public KKListView Parent { get; private set; }
		/// <summary>
		/// This is the backing store, and every member delegates to it, so index rules and
		/// exceptions are those of List&lt;T&gt;.
		/// </summary>
		List<KKListViewGroup> l = new List<KKListViewGroup> ();
		public void Add(KKListViewGroup group){
			group.Parent = Parent;
			l.Add (group);
			Parent.DoGroupCollectionChanged (group);
		}

		public int IndexOf(KKListViewGroup item){
			return l.IndexOf (item);
		}

		public void Insert(int index, KKListViewGroup item){
			item.Parent = Parent;
			l.Insert (index, item);
			Parent.DoGroupCollectionChanged (item);
		}

		public void RemoveAt(int index){
			KKListViewGroup group = l [index];
			l.RemoveAt (index);
			Parent.DoGroupCollectionChanged (group);
		}

		public KKListViewGroup this[int index] {
			get { return l [index]; }
			// Replacing a group this way sets its owner and notifies the list.
			set {
				value.Parent = Parent;
				l [index] = value;
				Parent.DoGroupCollectionChanged (value);
			}
		}

		public void Clear(){
			l.Clear ();
			Parent.DoGroupCollectionChanged ();
		}

		public bool Contains(KKListViewGroup item){
			return l.Contains (item);
		}

		public void CopyTo(KKListViewGroup[] array, int arrayIndex){
			l.CopyTo (array, arrayIndex);
		}

		public int Count {
			get { return l.Count; }
		}

		public bool IsReadOnly {
			get { return false; }
		}

		public bool Remove(KKListViewGroup group){
			// The view is notified only when the group was found and removed, so removing an
			// absent group stays silent and returns false.
			bool e = l.Remove (group);
			if (e) {
				Parent.DoGroupCollectionChanged (group);
			}
			return e;
		}

		public IEnumerator<KKListViewGroup> GetEnumerator(){
			return l.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator(){
			return l.GetEnumerator ();
		}
	}
}
