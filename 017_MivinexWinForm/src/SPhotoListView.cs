/*
 * Shows photo items in stacked groups on an inner Panel, which the auto-scrolling control scrolls,
 * and handles rubber-band selection and drag-and-drop reordering. ReRender places every group
 * header and item PictureBox from ItemSize, ItemMargin, GroupPadding and GroupHeaderHeight.
 * DoNotRender holds it off during bulk changes, so one ReRender runs at the end. OnDragEnter wraps
 * a dragged IList<SPhotoListViewItem> in an ItemDragArgunemts and stores it back in the drag data.
 * OnDragOver then draws a marker line and records DragTargetIndex and DragTargetGroup, and
 * OnDragDrop copies them into the args, raises ItemDragDroping and rebuilds Items with the dragged
 * items at the target.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Mivinex.WinForm
{
    public class SPhotoListView : UserControl
    {
        public delegate void ItemDragHandler(Object sender, ItemDragArgunemts args);
        public delegate void ItemDragDropingHandler(Object sender, ItemDragArgunemts args);
        /// <summary>
        /// The flag is passed by ref, so a handler that sets it to true hands the change back to
        /// whoever raised the event; with several subscribers each sees the value left by the one
        /// before.
        /// </summary>
        public delegate void GroupDeleteingHandler(SPhotoListViewGroup group, ref Boolean cancel);
        public delegate void GroupUpdatingHandler(SPhotoListViewGroup group, ref Boolean cancel);
        public delegate void ItemSelectedHandler(SPhotoListViewItem item);
        public delegate void ContentChangedHandler();
        public delegate void MouseSelectRectangleHandler(Rectangle _rectangle);

        private IContainer components = null;

        public event ItemDragDropingHandler ItemDragDroping;
        /// <summary>
        /// Raised from OnDragDrop after the target has been copied into args; a handler that sets
        /// Cancel stops the move. Being protected internal, other types in this assembly can raise
        /// it too.
        /// </summary>
        protected internal virtual void OnItemDragDroping(Object sender, ItemDragArgunemts args)
        {
            if (ItemDragDroping != null)
            {
                ItemDragDroping(sender, args);
            }
        }

        public event ItemDragHandler ItemDrag;
        /// <summary>
        /// Raised from OnDragEnter; if a handler sets Cancel, base.OnDragEnter is skipped, so the
        /// control's own DragEnter event does not fire for that drag.
        /// </summary>
        protected internal virtual void OnItemDrag(Object sender, ItemDragArgunemts args)
        {
            if (ItemDrag != null)
            {
                ItemDrag(sender, args);
            }
        }

        public event GroupDeleteingHandler GroupDeleteing;
        protected internal virtual void OnGroupDeleteing(SPhotoListViewGroup group, ref bool cancel)
        {
            if (GroupDeleteing != null)
            {
                GroupDeleteing(group, ref cancel);
            }
        }

        public event GroupUpdatingHandler GroupUpdating;
        protected internal virtual void OnGroupUpdating(SPhotoListViewGroup group, ref bool cancel)
        {
            if (GroupUpdating != null)
            {
                GroupUpdating(group, ref cancel);
            }
        }

        public event ItemSelectedHandler ItemSelected;
        protected internal virtual void OnItemSelected(SPhotoListViewItem item)
        {
            if (ItemSelected != null)
            {
                ItemSelected(item);
            }
        }

        public event ContentChangedHandler ContentChanged;
        protected internal virtual void OnContentChanged()
        {
            if (ContentChanged != null)
            {
                ContentChanged();
            }
        }

        /// <summary>
        /// init must come first: InitializeComponent changes Size, and the resulting OnResize calls
        /// ReRender, which reads Groups and Panel.
        /// </summary>
        public SPhotoListView()
        {
            init();
        
            InitializeComponent();
        }

        /// <summary>
        /// All group headers and item PictureBoxes are placed on Panel, not on the control itself;
        /// ReRender sizes Panel to the content, so the control's AutoScroll scrolls it.
        /// </summary>
        private void init()
        {
            DoNotRender = false;
            Items = new SPhotoListViewItemCollection(this);
            Groups = new SPhotoListViewGroupCollection(this);
            Panel = new Panel() { Left = 0, Top = 0 };
            Controls.Add(Panel);
            AllowDrop = true;
            SetPanelSelectEvent();
            SetMouseWhell();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ReRender();
        }

        public Panel Panel { get; private set; }
        public SPhotoListViewItemCollection Items { get; private set; }
        public SPhotoListViewGroupCollection Groups { get; private set; }

        /// <summary>
        /// Each layout setter below calls ReRender, so a change shows at once unless DoNotRender is
        /// set.
        /// </summary>
        Size _itemSize = new Size(90, 90);

        public Size ItemSize
        {
            get { return _itemSize; }
            set
            {
                _itemSize = value;
                ReRender();
            }
        }

        int _groupHeaderHeight = 35;

        public int GroupHeaderHeight
        {
            get { return _groupHeaderHeight; }
            set
            {
                _groupHeaderHeight = value;
                ReRender();
            }
        }

        Padding _itemMargin = new Padding(10, 10, 10, 10);
        public Padding ItemMargin
        {
            get { return _itemMargin; }
            set
            {
                _itemMargin = value;
                ReRender();
            }
        }

        Padding _groupPadding = new Padding(7, 7, 7, 7);
        public Padding GroupPadding
        {
            get { return _groupPadding; }
            set
            {
                _groupPadding = value;
                ReRender();
            }
        }

        /// <summary>
        /// An index into the whole Items collection, not into one group; a drop inserts the dragged
        /// items before it. ShowDragMark sets it, and ClearDragInfo resets it to -1 together with
        /// DragTargetGroup.
        /// </summary>
        public int DragTargetIndex { get; set; }
        public SPhotoListViewGroup DragTargetGroup { get; set; }

        /// <summary>
        /// Builds a new list on each read, so callers such as ClearSelects may change Selected
        /// while iterating it.
        /// </summary>
        public ReadOnlyCollection<SPhotoListViewItem> SelectedItems
        {
            get
            {
                return Items.Where(p => p.Selected).ToList().AsReadOnly();
            }
        }

        public Boolean DoNotRender { get; set; }

        /// <summary>
        /// Stacks groups top to bottom in Panel coordinates, keeping a running panelHeight.
        /// rerenderChildren picks ReRender over EnsureRender for each group and item. The final
        /// height sets Panel's size and hence the scroll range.
        /// </summary>
        public void ReRender(Boolean rerenderChildren = false)
        {
            if (DoNotRender == true) return;
            var panelHeight = 0;
            var containerWidth = ClientSize.Width - GroupPadding.Left - GroupPadding.Right;
            // How many item cells fit across. With the 812 px designer width and the defaults:
            // containerWidth = 812 − 7 − 7 = 798, cell width = 90 + 10 + 10 = 110, 798 / 110 =
            // 7.25, so 7 per row.
            var itemCountInRow = Convert.ToInt32(Math.Floor(containerWidth * 1.0 / (ItemSize.Width + ItemMargin.Left + ItemMargin.Right)));
            // A control narrower than one cell, or of zero width, would give 0; clamping to 1
            // keeps the later division and modulo valid and stacks items in one column.
            if (itemCountInRow < 1) itemCountInRow = 1;
            for (var i = 0; i < Groups.Count; i++)
            {
                var group = Groups[i];
                if (rerenderChildren)
                {
                    group.ReRender();
                }
                else
                {
                    group.EnsureRender();
                }
                var items = group.Items;
                // Each bound is set only when it differs, so an unchanged layout assigns no
                // control bounds.
                if (group.GroupHeader.Top != panelHeight) group.GroupHeader.Top = panelHeight;
                if (group.GroupHeader.Left != 0) group.GroupHeader.Left = 0;
                if (group.GroupHeader.Width != ClientSize.Width) group.GroupHeader.Width = ClientSize.Width;
                if (group.GroupHeader.Height != GroupHeaderHeight) group.GroupHeader.Height = GroupHeaderHeight;
                // group.Top and group.Height cover header plus items; ShowDragMark hit-tests the
                // pointer against exactly these two values.
                group.Top = panelHeight;
                panelHeight += group.GroupHeader.Height;
                // With 17 items and 7 per row: rowCount = ceil(17/7) = 3, groupHeight = 110 × 3 +
                // 14 = 344, group.Height = 35 + 344 = 379. An empty group gets 0 rows and only its
                // 14 px of padding.
                var rowCount = Convert.ToInt32(Math.Ceiling(items.Count * 1.0 / itemCountInRow));
                var groupHeight = (ItemMargin.Top + ItemMargin.Bottom + ItemSize.Height) * rowCount + GroupPadding.Top + GroupPadding.Bottom;
                group.Height = group.GroupHeader.Height + groupHeight;
                for (var n = 0; n < items.Count; n++)
                {
                    var item = items[n];
                    if (rerenderChildren)
                    {
                        item.ReRender();
                    }
                    else
                    {
                        item.EnsureRender();
                    }
                    // With 7 per row, n = 9 gives colIndex 2 and rowIndex ceil(10/7) − 1 = 1, so
                    // itemLeft = 7 + 10 + 2 × 110 = 237 and itemTop = panelHeight + 7 + 10 + 110.
                    var colIndex = n % itemCountInRow;
                    var rowIndex = Convert.ToInt32(Math.Ceiling((n + 1) * 1.0 / itemCountInRow)) - 1;
                    var itemLeft = GroupPadding.Left + ItemMargin.Left + colIndex * (ItemMargin.Left + ItemMargin.Right + ItemSize.Width);
                    var itemTop = panelHeight + GroupPadding.Top + ItemMargin.Top + rowIndex * (ItemMargin.Top + ItemMargin.Bottom + ItemSize.Height);
                    if (item.PictureBox.Left != itemLeft) item.PictureBox.Left = itemLeft;
                    if (item.PictureBox.Top != itemTop) item.PictureBox.Top = itemTop;
                    if (item.PictureBox.Width != ItemSize.Width) item.PictureBox.Width = ItemSize.Width;
                    if (item.PictureBox.Height != ItemSize.Height) item.PictureBox.Height = ItemSize.Height;
                    // A PictureBox is added to Panel only once; later passes just move and resize
                    // it.
                    if (!Panel.Controls.Contains(item.PictureBox))
                    {
                        Panel.Controls.Add(item.PictureBox);
                    }
                }
                if (!Panel.Controls.Contains(group.GroupHeader))
                {
                    Panel.Controls.Add(group.GroupHeader);
                }
                panelHeight += groupHeight;
            }
            Panel.Width = ClientSize.Width;
            // Panel is never shorter than the client area, so clicks in the blank space below the
            // last group still reach Panel.MouseDown and start a selection.
            Panel.Height = panelHeight < ClientSize.Height ? ClientSize.Height : panelHeight;
        }

        public event MouseSelectRectangleHandler MouseSelectRectangle;

        protected virtual void OnMouseSelectRectangle(Rectangle _rectangle)
        {
            if (MouseSelectRectangle != null)
            {
                MouseSelectRectangle(_rectangle);
            }
        }

        /// <summary>
        /// The three handlers share _mouseIsDown and _mouseRect through the closure. The press is
        /// caught on Panel, but Capture = true routes later moves and the release to the control
        /// itself. Cursor.Clip keeps the pointer inside the client area until clear runs.
        /// </summary>
        private void SetPanelSelectEvent()
        {
            bool _mouseIsDown = false;
            Rectangle _mouseRect = Rectangle.Empty;
            // Does nothing unless a selection is in progress; Refresh repaints to wipe the last
            // dashed frame, and the clip and state are reset.
            Action clear = () =>
            {
                if (_mouseIsDown)
                {
                    this.Refresh();
                    Cursor.Clip = Rectangle.Empty;
                    _mouseRect = Rectangle.Empty;
                    _mouseIsDown = false;
                }
            };
            Panel.MouseDown += (sender, e) =>
            {
                // Ends any earlier selection whose release was missed before starting a new one.
                clear();
                _mouseIsDown = true;
                Capture = true;
                Cursor.Clip = RectangleToScreen(new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height));
                // Panel coordinates moved to client ones, like the moves that follow.
                _mouseRect = new Rectangle(e.X + Panel.Left, e.Y + Panel.Top, 0, 0);
                // Starting a rubber band drops the existing selection.
                ClearSelects();
            };
            this.MouseMove += (sender, e) =>
            {
                if (_mouseIsDown)
                {
                    // Width and Height go negative when dragging up or left; the branches below
                    // normalise them. Start (100,200) and pointer (60,150) give −40 and −50, so
                    // left 60, top 150, size 40 × 50.
                    _mouseRect.Width = e.X - _mouseRect.Left;
                    _mouseRect.Height = e.Y - _mouseRect.Top;
                    Int32 rectTop, rectHeight, rectLeft, rectWidth;
                    if (_mouseRect.Height < 0)
                    {
                        rectTop = _mouseRect.Y + _mouseRect.Height;
                        rectHeight = -_mouseRect.Height;
                    }
                    else
                    {
                        rectTop = _mouseRect.Y;
                        rectHeight = _mouseRect.Height;
                    }
                    if (_mouseRect.Width < 0)
                    {
                        rectLeft = _mouseRect.X + _mouseRect.Width;
                        rectWidth = -_mouseRect.Width;
                    }
                    else
                    {
                        rectLeft = _mouseRect.X;
                        rectWidth = _mouseRect.Width;
                    }
                    // Adding VerticalScroll.Value turns client y into Panel y, matching
                    // Panel.RectangleToScreen below and the coordinates sent to
                    // MouseSelectRectangle.
                    Rectangle rect = new Rectangle(rectLeft, rectTop + VerticalScroll.Value, rectWidth, rectHeight);
                    // Repainting Panel first erases the previous frame before the new one is
                    // drawn.
                    Panel.Refresh();
                    ControlPaint.DrawReversibleFrame(Panel.RectangleToScreen(rect), Color.Black, FrameStyle.Dashed);
                    OnMouseSelectRectangle(rect);
                }
            };
            this.MouseUp += (sender, e) =>
            {
                clear();
            };
        }

        /// <summary>
        /// Only drags that came through OnDragEnter carry an ItemDragArgunemts; for any other drop
        /// only the marker is cleared.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            var dragArgs = _getDragArgs(drgevent);

            if (dragArgs != null)
            {
                dragArgs.DragTargetGroup = DragTargetGroup;
                dragArgs.DragTargetIndex = DragTargetIndex;
                OnItemDragDroping(this, dragArgs);
                // The target is copied into dragArgs, so the mark goes now, whichever way the drop ends.
                ClearDragInfo();

                // Also ends here when TargetToView is false and no group was under the pointer,
                // for example when ShowDragMark cleared the target over blank space.
                if (dragArgs.Cancel) return;

                if (dragArgs.DragedItems == null) return;

                if (!dragArgs.TargetToView && dragArgs.DragTargetGroup == null) return;

                // items1 holds the undragged items before the target index, items2 those at or
                // after it, and items3 the dragged items in DragedItems order; Items is rebuilt as
                // items1, items3, items2.
                List<SPhotoListViewItem> items1 = new List<SPhotoListViewItem>(), items2 = new List<SPhotoListViewItem>(), items3 = new List<SPhotoListViewItem>();
                for (var i = 0; i < this.Items.Count; i++)
                {
                    var item = this.Items[i];
                    var index = dragArgs.DragedItems.IndexOf(item);
                    // Example: Items A,B,C,D,E, dragging B to target 4. A, C and D (indices 0, 2,
                    // 3) go to items1, E to items2, and the result is A,C,D,B,E.
                    if (index < 0)
                    {
                        if (i < dragArgs.DragTargetIndex)
                        {
                            items1.Add(item);
                        }
                        else
                        {
                            items2.Add(item);
                        }
                    }
                    else if (i == dragArgs.DragTargetIndex || i + 1 == dragArgs.DragTargetIndex)
                    {
                        if (item.Group == dragArgs.DragTargetGroup)
                        {
                            return;
                        }
                    }
                }

                foreach (var item in dragArgs.DragedItems)
                {
                    var group = dragArgs.DragTargetGroup;
                    // For TargetToView, each item goes to the group here whose name matches its
                    // current group, created if missing; an item already in this view ends the
                    // drop.
                    if (dragArgs.TargetToView)
                    {
                        if (item.Parent == this) return;
                        group = Groups.SingleOrDefault(p => p.Name == item.Group.Name);
                        if (group == null)
                        {
                            group = new SPhotoListViewGroup(item.Group.Name);
                            Groups.Add(group);
                        }
                    }
                    item.Group = group;
                    // Items from another view are taken out of that view's Items; items3 then
                    // inserts them here.
                    if (item.Parent != this)
                        item.Parent.Items.Remove(item);
                    items3.Add(item);
                }

                // A fresh collection is filled with DoNotRender set, so the control lays out only
                // once, at the end.
                this.Items = new SPhotoListViewItemCollection(this);
                this.DoNotRender = true;
                foreach (var item in items1)
                {
                    this.Items.Add(item);
                }
                foreach (var item in items3)
                {
                    this.Items.Add(item);
                }
                foreach (var item in items2)
                {
                    this.Items.Add(item);
                }
                this.DoNotRender = false;
                this.ReRender();
            }
            ClearDragInfo();
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            ClearDragInfo();
        }

        /// <summary>
        /// Only the first data format is checked, and it must hold an
        /// IList&lt;SPhotoListViewItem&gt;. Other data gets no args and no DragEnter event.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            var formats = drgevent.Data.GetFormats();
            IList<SPhotoListViewItem> items = null;
            if (formats != null && formats.Length > 0)
            {
                items = drgevent.Data.GetData(formats[0]) as IList<SPhotoListViewItem>;
                if (items != null)
                {
                    var args = new ItemDragArgunemts()
                    {
                        DragedItems = items,
                        Cancel = false,
                        TargetToView = false,
                        DragEventArgs = drgevent
                    };
                    // SetData(object) files the args under its own type, which is how _getDragArgs
                    // finds them with typeof(ItemDragArgunemts) on later events.
                    drgevent.Data.SetData(args);
                    OnItemDrag(this, args);
                    if (args.Cancel) return;
                    base.OnDragEnter(drgevent);
                }
            }
        }

        /// <summary>
        /// Returns null for drags not set up by OnDragEnter; otherwise it points the args at the
        /// current event, so positions read later are up to date.
        /// </summary>
        private ItemDragArgunemts _getDragArgs(DragEventArgs drgevent)
        {
            var dragArgs = drgevent.Data.GetData(typeof(ItemDragArgunemts)) as ItemDragArgunemts;
            if (dragArgs != null)
            {
                dragArgs.DragEventArgs = drgevent;
            }
            return dragArgs;
        }


        /// <summary>
        /// The 2 px black insertion line, a child of Panel; null whenever no drop target is shown.
        /// </summary>
        Panel _markLinePanel;

        private void EnsureDragMark()
        {
            if (_markLinePanel == null || _markLinePanel.IsDisposed)
            {
                _markLinePanel = new Panel() { Width = 2, BackColor = Color.Black };
                Panel.Controls.Add(_markLinePanel);
            }
        }

        /// <summary>
        /// The target is reset only when a marker exists; without one, DragTargetIndex and
        /// DragTargetGroup keep their values.
        /// </summary>
        private void ClearDragInfo()
        {
            if (_markLinePanel != null)
            {
                Panel.Controls.Remove(_markLinePanel);
                _markLinePanel.Dispose();
                _markLinePanel = null;
                DragTargetIndex = -1;
                DragTargetGroup = null;
            }
        }

        /// <summary>
        /// Only recognised drags get the Move effect; other data keeps the effect it arrived with.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            var args = _getDragArgs(drgevent);
            if (args != null)
            {
                ShowDragMark(args);
                drgevent.Effect = DragDropEffects.Move;
            }
            base.OnDragOver(drgevent);
        }

        /// <summary>
        /// Finds the group under the pointer, then the item whose centre is nearest. The target
        /// goes after that item when the pointer is right of its middle, and before it otherwise.
        /// The line spans that item's row; in an empty group it spans the group at the left edge
        /// and the target index stays 0.
        /// </summary>
        private void ShowDragMark(ItemDragArgunemts args)
        {
            if (args.TargetToView) return;

            var drgevent = args.DragEventArgs;
            // Screen point to client, plus the scroll offset, gives Panel coordinates, which
            // group.Top and the PictureBox bounds use.
            Point p = this.PointToClient(new Point(drgevent.X, drgevent.Y));
            p.Y += this.VerticalScroll.Value;

            DragTargetIndex = 0;
            Double length = -1;
            int depend_y1 = 0, depend_y2 = 0;
            int depend_x = 0;
            foreach (var group in Groups)
            {
                // Both edges are inclusive; on a shared boundary the earlier group wins because
                // the loop returns on its first match.
                if (p.Y >= group.Top && p.Y <= group.Top + group.Height)
                {
                    depend_y1 = group.Top + ItemMargin.Top;
                    depend_y2 = group.Top + group.Height - ItemMargin.Bottom;
                    depend_x = ItemMargin.Left - 1;
                    foreach (var item in group.Items)
                    {
                        var pb = item.PictureBox;
                        var c = new Point(pb.Width / 2 + pb.Left, pb.Height / 2 + pb.Top);
                        // Euclidean distance to the centre: centre (100,60) and pointer (103,64)
                        // give 5. The strict > below keeps the earlier item on ties.
                        var l = Math.Sqrt(Math.Pow(c.Y - p.Y, 2) + Math.Pow(c.X - p.X, 2));
                        if (length < 0 || length > l)
                        {
                            length = l;
                            depend_y1 = pb.Top - ItemMargin.Top;
                            depend_y2 = pb.Bottom + ItemMargin.Bottom;

                            var middle = pb.Left + pb.Width / 2;
                            // The −1 centres the 2 px line in the gap. An item at Left 17 (Right
                            // 107) gives xR = 116, and its neighbour at Left 127 gives xL = 116,
                            // so both sides of a gap draw the same line.
                            var xL = pb.Left - ItemMargin.Left - 1;
                            var xR = pb.Right + ItemMargin.Right - 1;
                            if (p.X > middle)
                            {
                                depend_x = xR;
                                // IndexOf searches the whole Items collection, matching how
                                // OnDragDrop reads DragTargetIndex.
                                DragTargetIndex = Items.IndexOf(item) + 1;
                            }
                            else
                            {
                                depend_x = xL;
                                DragTargetIndex = Items.IndexOf(item);
                            }
                        }
                    }
                    drawLine(depend_x, depend_y1, depend_x, depend_y2);
                    DragTargetGroup = group;
                    return;
                }
            }
            // Over no group (the blank space below the last one) there is no target.
            ClearDragInfo();
        }

        /// <summary>
        /// Always draws a vertical line: x2 is ignored and the marker's width stays 2 px.
        /// </summary>
        private void drawLine(Int32 x1, Int32 y1, Int32 x2, Int32 y2)
        {
            EnsureDragMark();
            _markLinePanel.Left = x1;
            _markLinePanel.Top = y1;
            _markLinePanel.Height = y2 - y1;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
        }

        private void SetMouseWhell()
        {
            Load += (sender, e) =>
            {
                MouseWheel += (sender1, e1) =>
                {
                };
            };
        }

        public void Clear()
        {
            Groups.Clear();
            Items.Clear();
        }

        /// <summary>
        /// Adds new items built from each source item's Image and Tag, not the passed instances,
        /// into groups matched by name. SingleOrDefault throws if two groups share a name.
        /// </summary>
        public void LoadItems(IList<SPhotoListViewItem> items)
        {
            DoNotRender = true;
            foreach (var item in items)
            {
                var group = Groups.SingleOrDefault(p => p.Name == item.Group.Name);
                if (group == null)
                {
                    group = new SPhotoListViewGroup(item.Group.Name);
                    Groups.Add(group);
                }
                var notItem = new SPhotoListViewItem(item.Image, group) { Tag = item.Tag };
                Items.Add(notItem);
            }
            DoNotRender = false;
            ReRender();
        }

        /// <summary>
        /// Losing focus drops the whole selection.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            ClearSelects();
        }

        private void ClearSelects()
        {
            foreach (var item in this.SelectedItems)
            {
                item.Selected = false;
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SPhotoListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Name = "SPhotoListView";
            this.Size = new System.Drawing.Size(812, 658);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
