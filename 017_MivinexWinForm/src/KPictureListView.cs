/*
 * A ListView that draws its own large-icon items from LargeImageList, with per-item disabled
 * (grayscale) and overlay-icon states, a highlight behind selected items and a drag insertion
 * mark. User painting and double buffering are turned on in the constructor, and items are sorted
 * by their current index. The OnPaint override paints items, then the mark. Drag-over events move
 * the insertion mark to the nearest item and side, and a drag-drop event is exposed for handlers
 * to reorder items.
 */
using Mivinex.Drawing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Mivinex.WinForm.Properties;

namespace Mivinex.WinForm
{
    public class KPictureListView : ListView
    {
        public KPictureListView()
            : base()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                          ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();

            // Compares by Index, so sorting keeps the items' existing order.
            this.ListViewItemSorter = new ListViewIndexComparer();

            this.InsertionMark.Color = Color.Green;

            this._InitDrag();
        }

        /// <summary>
        /// Per-item overlay icons and the set of items drawn gray; both are read only while
        /// painting.
        /// </summary>
        Dictionary<ListViewItem, Image> _ItemIcons = new Dictionary<ListViewItem, Image>();
        List<ListViewItem> _ItemDisableds = new List<ListViewItem>();

        /// <summary>
        /// Returns early when the item is already in the requested state; otherwise it updates the
        /// set and repaints only that item's rectangle, and only if the item belongs to a list
        /// (Index &gt;= 0).
        /// </summary>
        public void SetEnabled(ListViewItem item, bool enabled)
        {
            var disable = _ItemDisableds.Contains(item);
            if (enabled && disable != false)
            {
                _ItemDisableds.Remove(item);
            }
            else if (!enabled && !disable)
            {
                _ItemDisableds.Add(item);
            }
            else return;
            //强制重绘
            if (item.Index >= 0)
            {
                this.Invalidate(this.GetItemRect(item.Index));
            }
        }


        /// <summary>
        /// A null icon may be stored; painting skips it.
        /// </summary>
        public void SetIcon(ListViewItem item, Image icon)
        {
            _ItemIcons[item] = icon;
            //强制重绘
            if (item.Index >= 0)
            {
                this.Invalidate(this.GetItemRect(item.Index));
            }
        }

        /// <summary>
        /// itemRect is the drawn image's rectangle, and the icon's center is placed on its
        /// bottom-right corner, so half the icon extends past the image.
        /// </summary>
        private void OnPaintItemIcon(PaintEventArgs e, Rectangle itemRect, ListViewItem item)
        {
            var rectItem = GetItemRect(item.Index);
            Image img;
            if (_ItemIcons.TryGetValue(item, out img)
                && img != null)
            {
                Rectangle destRect = new Rectangle(new Point(itemRect.Right - img.Width / 2, itemRect.Bottom - img.Height / 2), img.Size);
                e.Graphics.DrawImage(img, destRect);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DoPaintItem(e);

            DoPaintInsertionMark(e);
        }

        protected virtual void DoPaintInsertionMark(PaintEventArgs e)
        {
            if (this.InsertionMark.Index >= 0)
            {
                // Draw the insertion mark.
                using (var brush = new SolidBrush(this.InsertionMark.Color))
                {
                    e.Graphics.FillRectangle(brush, this.InsertionMark.Bounds);
                }
            }
        }

        /// <summary>
        /// Only items whose rectangle meets the clip area are drawn. ImageKey wins over ImageIndex
        /// when both resolve. Centering uses the list's ImageSize: a 100x120 item rect with 64x64
        /// images gives offsets 18 and 28.
        /// </summary>
        protected virtual void DoPaintItem(PaintEventArgs e)
        {
            foreach (ListViewItem item in this.Items)
            {
                Rectangle rect = this.GetItemRect(item.Index);
                if (e.ClipRectangle.IntersectsWith(rect))
                {
                    Image img = null;
                    if (item.ImageIndex >= 0 && item.ImageIndex < this.LargeImageList.Images.Count)
                        img = this.LargeImageList.Images[item.ImageIndex];

                    if (!string.IsNullOrEmpty(item.ImageKey) && LargeImageList.Images.ContainsKey(item.ImageKey))
                        img = this.LargeImageList.Images[item.ImageKey];

                    if (img != null)
                    {
                        int height = (rect.Height - this.LargeImageList.ImageSize.Height) / 2;
                        int width = (rect.Width - this.LargeImageList.ImageSize.Width) / 2;
                        var destRect = new Rectangle(rect.Left + width, rect.Top + height, img.Width, img.Height);
                        if (item.Selected)
                        {
                            //重绘 Item
                            var rect3 = Rectangle.Inflate(destRect, 5, 5);
                            e.Graphics.DrawImage(Properties.Resources.listitem_bg, rect3);
                        }

                        if (_ItemDisableds.Contains(item))
                        {
                            var grayImgAttr = ImageHelper.GetGrayImgAttributes();
                            e.Graphics.DrawImage(img,
                                                 destRect,
                                                 0,
                                                 0,
                                                 destRect.Width,
                                                 destRect.Height,
                                                 GraphicsUnit.Pixel,
                                                 grayImgAttr);
                        }
                        else
                        {
                            e.Graphics.DrawImage(img, destRect);
                        }

                        this.OnPaintItemIcon(e, destRect, item);
                    }
                }
            }
        }

        /// <summary>
        /// Fills only the clip area with BackColor, matching the clip-limited item drawing.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            using (SolidBrush brush = new SolidBrush(this.BackColor))
            {
                pevent.Graphics.FillRectangle(brush, pevent.ClipRectangle);
            }
        }

        #region 拖放

        /// <summary>
        /// Drag coordinates arrive in screen space and are converted to client space. The mark goes
        /// after the nearest item when the pointer is past that item's horizontal middle; an index
        /// of -1 hides it.
        /// </summary>
        private void _InitDrag()
        {
            this.DragOver += (sender, e) =>
                {
                    var pt = this.PointToClient(new Point(e.X, e.Y));
                    int mark = this.InsertionMark.NearestIndex(pt);
                    if (mark > -1)
                    {
                        Rectangle itembounds = this.GetItemRect(mark);
                        if (pt.X > itembounds.Left + (itembounds.Width / 2))
                            this.InsertionMark.AppearsAfterItem = true;
                        else
                            this.InsertionMark.AppearsAfterItem = false;
                    }
                    this.InsertionMark.Index = mark;
                };

            this.DragLeave += (sender, e) =>
                {
                    this.InsertionMark.Index = -1;
                };
        }

        public event ItemDragDropingHandler ItemDragDroping;

        /// <summary>
        /// Raises ItemDragDroping if any handler is attached.
        /// </summary>
        protected internal virtual void OnItemDragDroping(object sender, ItemDragArgunemts args)
        {
            if (ItemDragDroping != null)
            {
                ItemDragDroping(sender, args);
            }
        }

        public delegate void ItemDragDropingHandler(object sender, ItemDragArgunemts args);

        #endregion

    }

    public class ListViewIndexComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return ((ListViewItem)x).Index - ((ListViewItem)y).Index;
        }
    }
}
