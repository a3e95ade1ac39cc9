/*
 * Turns a MenuStrip into a vertical navigation list that tracks one selected item. Clicking an
 * item with no sub-items makes it the selection, shown with a blue background and white text while
 * the previous selection is reset. Assigning SelectionItem runs OnSelectionItemChanging before the
 * backing field changes, so SelectionItemChanging handlers still read the old item from
 * SelectionItem. Hovering over an item that has a drop-down opens it without a click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace Mivinex.WinForm
{
	public class NavMenu : System.Windows.Forms.MenuStrip
	{
		public delegate void SelectionItemChangingHandler(System.Windows.Forms.ToolStripItem lastSelectionItem, System.Windows.Forms.ToolStripItem newItem);
		private System.Windows.Forms.ToolStripItem _SelectionItem;
		private NavMenu.SelectionItemChangingHandler SelectionItemChangingEvent;
		/// <summary>
		/// add and remove read the current delegate, build the combined or reduced one, and swap it
		/// in with Interlocked.CompareExchange. They repeat until no other thread has replaced the
		/// field in between, so concurrent subscriptions are not lost.
		/// </summary>
		public event NavMenu.SelectionItemChangingHandler SelectionItemChanging
		{
			add
			{
				NavMenu.SelectionItemChangingHandler selectionItemChangingHandler = this.SelectionItemChangingEvent;
				NavMenu.SelectionItemChangingHandler selectionItemChangingHandler2;
				do
				{
					selectionItemChangingHandler2 = selectionItemChangingHandler;
					NavMenu.SelectionItemChangingHandler value2 = (NavMenu.SelectionItemChangingHandler)System.Delegate.Combine(selectionItemChangingHandler2, value);
					selectionItemChangingHandler = System.Threading.Interlocked.CompareExchange<NavMenu.SelectionItemChangingHandler>(ref this.SelectionItemChangingEvent, value2, selectionItemChangingHandler2);
				}
				while (selectionItemChangingHandler != selectionItemChangingHandler2);
			}
			remove
			{
				NavMenu.SelectionItemChangingHandler selectionItemChangingHandler = this.SelectionItemChangingEvent;
				NavMenu.SelectionItemChangingHandler selectionItemChangingHandler2;
				do
				{
					selectionItemChangingHandler2 = selectionItemChangingHandler;
					NavMenu.SelectionItemChangingHandler value2 = (NavMenu.SelectionItemChangingHandler)System.Delegate.Remove(selectionItemChangingHandler2, value);
					selectionItemChangingHandler = System.Threading.Interlocked.CompareExchange<NavMenu.SelectionItemChangingHandler>(ref this.SelectionItemChangingEvent, value2, selectionItemChangingHandler2);
				}
				while (selectionItemChangingHandler != selectionItemChangingHandler2);
			}
		}
		public NavMenu()
		{
			this.Padding = new System.Windows.Forms.Padding(0);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.BackColor = System.Drawing.Color.Transparent;
			this.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
		}
		/// <summary>
		/// Every item added to this strip's own Items collection is left-aligned and hooked to the
		/// hover handler.
		/// </summary>
		protected override void OnItemAdded(System.Windows.Forms.ToolStripItemEventArgs e)
		{
			e.Item.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			e.Item.MouseEnter += new System.EventHandler(this.Item_MouseEnter);
			base.OnItemAdded(e);
		}
		private void Item_MouseEnter(object sender, System.EventArgs e)
		{
			System.Windows.Forms.ToolStripDropDownItem toolStripDropDownItem = sender as System.Windows.Forms.ToolStripDropDownItem;
			if (toolStripDropDownItem != null)
			{
				toolStripDropDownItem.ShowDropDown();
			}
		}
		protected override void OnItemClicked(System.Windows.Forms.ToolStripItemClickedEventArgs e)
		{
			System.Windows.Forms.ToolStripDropDownItem toolStripDropDownItem = e.ClickedItem as System.Windows.Forms.ToolStripDropDownItem;
			// Items with sub-items return before the base call, so they neither change the
			// selection nor raise ItemClicked; their drop-downs open on hover instead.
			if (toolStripDropDownItem != null && toolStripDropDownItem.HasDropDownItems)
			{
				return;
			}
			this.SelectionItem = e.ClickedItem;
			base.OnItemClicked(e);
		}
		/// <summary>
		/// Passing the same item as both arguments first resets it and then re-highlights it, so it
		/// ends highlighted; a null newItem leaves nothing highlighted.
		/// </summary>
		public virtual void OnSelectionItemChanging(System.Windows.Forms.ToolStripItem lastSelectionItem, System.Windows.Forms.ToolStripItem newItem)
		{
			if (lastSelectionItem != null)
			{
				lastSelectionItem.BackColor = System.Drawing.Color.Transparent;
				// FromName resolves the known system color name, restoring the default control
				// text color.
				lastSelectionItem.ForeColor = System.Drawing.Color.FromName("ControlText");
			}
			if (newItem != null)
			{
				newItem.BackColor = System.Drawing.Color.CornflowerBlue;
				newItem.ForeColor = System.Drawing.Color.White;
			}
			if (this.SelectionItemChangingEvent != null)
			{
				this.SelectionItemChangingEvent(lastSelectionItem, newItem);
			}
		}
		public System.Windows.Forms.ToolStripItem SelectionItem
		{
			get
			{
				return this._SelectionItem;
			}
			set
			{
				this.OnSelectionItemChanging(this._SelectionItem, value);
				this._SelectionItem = value;
			}
		}
	}
}
