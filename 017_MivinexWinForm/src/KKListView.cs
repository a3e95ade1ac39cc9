/*
 * Draws a scrollable, grouped grid of thumbnail items on a custom-painted control, and handles
 * rubber-band selection, click selection and drag-and-drop moves between groups or between
 * controls. Unless a repaint suppresses it, each paint runs CalLayout first. CalLayout rebuilds
 * dictionaries of HotArea rectangles for every group header, group body, group button and item.
 * Painting, hit testing and drop targeting all read those dictionaries, so they only hold
 * positions from the latest layout. The item and group collections call back into the internal Do*
 * methods, which repaint with or without a new layout. Batch operations set RequirePaint to false
 * first and restore it afterwards, so only one repaint happens at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Mivinex.WinForm
{
    public class KKListView : ScrollableControl
    {
        /// <summary>
        /// Colour of the line drawn along the top of each group header. The setter only
        /// invalidates, because the colour does not change any geometry.
        /// </summary>
        Color _groupLineColor = Color.FromArgb(235, 235, 235);
        public Color GroupLineColor
        {
            get { return _groupLineColor; }
            set { _groupLineColor = value; this.Invalidate(); }
        }

        /// <summary>
        /// 未指定缩略图标的默认图标
        /// </summary>
        public Image DefaultItemIcon
        {
            get
            {
                return _defaultItemIcon;
            }

            set
            {
                _defaultItemIcon = value;
                Invalidate();
            }
        }

        Image _defaultItemIcon;
        Dictionary<KKListViewItem, Image> _itemIcons = new Dictionary<KKListViewItem, Image>();

        /// <summary>
        /// Drag handlers receive the same ItemDragArgunemts object that travels as the drag data. A
        /// Cancel set during ItemStartDrag makes OnDragEnter, OnDragOver and OnDragDrop ignore the
        /// drag.
        /// </summary>
        public delegate void ItemStartDragHandler(object sender, ItemDragArgunemts args);
        public delegate void ItemDragDropingHandler(object sender, ItemDragArgunemts args);
        public delegate void GroupUpdatingHandler(object sender, GroupArgument args);
        public delegate void GroupDeleteingHandler(object sender, GroupArgument args);
        public delegate void ItemSelectedHandler(KKListViewItem item);
        public delegate void ContentChangedHandler();

        /// <summary>
        /// The three button-text setters do not repaint, so a new text appears on the next paint.
        /// Text width is measured at paint time, and the 70-pixel slots do not change with it.
        /// </summary>
        public string AddItemButtonText
        {
            get
            {
                return _addItemButtonText;
            }

            set
            {
                _addItemButtonText = value;
            }
        }

        public string EditButtonText
        {
            get
            {
                return _editButtonText;
            }

            set
            {
                _editButtonText = value;
            }
        }

        public string DeleteButtonText
        {
            get
            {
                return _deleteButtonText;
            }

            set
            {
                _deleteButtonText = value;
            }
        }

        /// <summary>
        /// Default captions of the header buttons. They are centred inside fixed 70-pixel-wide hot
        /// areas placed from the right edge.
        /// </summary>
        string _addItemButtonText = "添加照片";
        string _editButtonText = "编辑";
        string _deleteButtonText = "删除";

        public Panel Panel { get; private set; }

        /// <summary>
        /// These are rebuilt from scratch by every CalLayout and are keyed by group or item. The
        /// lookups below use the dictionary indexer, so asking for a group or item that was not in
        /// the last layout throws KeyNotFoundException.
        /// </summary>
        Dictionary<KKListViewGroup, HotArea> _groupHeaderHotAreas;
        Dictionary<KKListViewGroup, HotArea> _groupHotAreas;
        Dictionary<KKListViewItem, HotArea> _itemHotAreas;

        Dictionary<KKListViewGroup, HotArea> _groupAddItemsHotAreas;
        Dictionary<KKListViewGroup, HotArea> _groupEditHotAreas;
        Dictionary<KKListViewGroup, HotArea> _groupDeleteHotAreas;

        public KKListViewItemCollection Items { get; private set; }
        public KKListViewGroupCollection Groups { get; private set; }

        internal Size ItemSize
        {
            get
            {
                return _itemSize;
            }
        }

        /// <summary>
        /// Fixed cell size for every item. It is also the height of the drag insertion mark.
        /// </summary>
        Size _itemSize = new Size(90, 90);

        /// <summary>
        /// These are -1 until the first layout. After that they hold the usable width and the
        /// number of items per row.
        /// </summary>
        int _contentWidth = -1;
        int _lineItemLimit = -1;
        int _groupHeaderHeight = 35;

        /// <summary>
        /// The margin surrounds each item cell, so one column step is Left + Width + Right: 10 + 90
        /// + 10 = 110 pixels at the defaults.
        /// </summary>
        Padding _itemMargin = new Padding(10, 10, 10, 10);
        Padding _groupPadding = new Padding(7, 7, 7, 7);

        /// <summary>
        /// Changing header height, item margin or group padding moves every rectangle, so these
        /// setters request a full relayout.
        /// </summary>
        public int GroupHeaderHeight
        {
            get
            {
                return _groupHeaderHeight;
            }

            set
            {
                _groupHeaderHeight = value;
                RePaint(true);
            }
        }

        public Padding ItemMargin
        {
            get
            {
                return _itemMargin;
            }

            set
            {
                _itemMargin = value;
                RePaint(true);
            }
        }

        public Padding GroupPadding
        {
            get
            {
                return _groupPadding;
            }

            set
            {
                _groupPadding = value;
                RePaint(true);
            }
        }

        /// <summary>
        /// Builds a new snapshot list in Items order on each call. Later selection changes are not
        /// reflected in a list already returned.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<KKListViewItem> SelectedItems
        {
            get { return Items.Where(p => p.Selected).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// _requireLayout is cleared only for the duration of a RePaint(false) refresh. While
        /// RequirePaint is false, the public RePaint does nothing, which lets batch updates defer
        /// drawing.
        /// </summary>
        bool _requireLayout = true;
        public bool RequirePaint = true;

        /// <summary>
        /// Everything is drawn in OnPaint and OnPaintBackground, double-buffered. ResizeRedraw
        /// makes a resize trigger a paint, and that paint relayouts because _requireLayout is
        /// normally true.
        /// </summary>
        public KKListView()
        {
            SetStyle(ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
            init();
        }

        /// <summary>
        /// The collections are created before the mouse handlers are attached, because those
        /// handlers iterate Items.
        /// </summary>
        void init()
        {
            Items = new KKListViewItemCollection(this);
            Groups = new KKListViewGroupCollection(this);
            SetMouseSelectEvent();
            SetDragEvent();
        }

        public event ItemDragDropingHandler ItemDragDroping;

        /// <summary>
        /// The same args instance is handed to all handlers, so values they set, such as Cancel,
        /// are seen by the code that raised the event.
        /// </summary>
        protected internal virtual void OnItemDragDroping(object sender, ItemDragArgunemts args)
        {
            if (ItemDragDroping != null)
            {
                ItemDragDroping(sender, args);
            }
        }

        public event ItemStartDragHandler ItemStartDrag;

        protected internal virtual void OnItemStartDrag(object sender, ItemDragArgunemts args)
        {
            if (ItemStartDrag != null)
            {
                ItemStartDrag(sender, args);
            }
        }

        public event GroupDeleteingHandler GroupDeleteing;

        protected internal virtual void OnGroupDeleteing(object sender, GroupArgument args)
        {
            if (GroupDeleteing != null)
            {
                GroupDeleteing(sender, args);
            }
        }

        public event GroupUpdatingHandler GroupUpdating;

        protected internal virtual void OnGroupUpdating(object sender, GroupArgument args)
        {
            if (GroupUpdating != null)
            {
                GroupUpdating(sender, args);
            }
        }

        public event ItemSelectedHandler ItemSelected;

        protected internal virtual void OnItemSelected(KKListViewItem item)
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
        /// Positions are computed top to bottom. For a 400-pixel-wide control: content 400 - 7 - 7
        /// = 386, and 386 / 110 floors to 3 items per row. A group of 7 items needs ceil(7/3) = 3
        /// rows, so maxRectHeight = 110*3 + 7 + 7 + 35 = 379, and the next group starts 379 pixels
        /// lower.
        /// </summary>
        void CalLayout()
        {
            int yPos, maxRectHeight;
            HotArea currentHotArea;
            HotArea hotAreaAddItems;
            HotArea hotAreaEdit;
            HotArea hotAreaDelete;

            // Starting at AutoScrollPosition.Y, which is zero or negative, puts every rectangle in
            // client coordinates of the scrolled view. That is why OnScroll must relayout.
            Point scrollPos = this.AutoScrollPosition;
            yPos = scrollPos.Y;
            // Old hot areas are disposed before new ones are created. Their handlers would
            // otherwise stay attached alongside the new ones.
            _resetHotAreas();

            _contentWidth = Width - GroupPadding.Left - GroupPadding.Right;
            _lineItemLimit = Convert.ToInt32(Math.Floor((_contentWidth * 1.0) / (ItemSize.Width + ItemMargin.Left + ItemMargin.Right)));
            // A control narrower than one cell would give zero items per row. Clamping to 1 keeps
            // the row division and the modulo below from dividing by zero.
            if (_lineItemLimit <= 0)
            {
                _lineItemLimit = 1;
            }
            foreach (var g in Groups)
            {
                // The header spans the full client width at the group's top, and the group area
                // starts at the same Y.
                currentHotArea = new HotArea(this, new Rectangle(0, yPos, this.ClientSize.Width, _groupHeaderHeight), g);
                _groupHeaderHotAreas.Add(g, currentHotArea);
                var items = g.Items;
                var rows = Convert.ToInt32(Math.Ceiling(items.Count * 1.0 / _lineItemLimit));
                maxRectHeight = (ItemMargin.Top + ItemMargin.Bottom + ItemSize.Height) * rows + GroupPadding.Top + GroupPadding.Bottom + _groupHeaderHeight;
                _groupHotAreas.Add(g, new HotArea(this, new Rectangle(0, yPos, this.ClientSize.Width, _groupHeaderHeight + maxRectHeight), g));
                // Buttons are laid out from the right edge: add at Width-230, edit at Width-160,
                // delete at Width-90, each 70 wide, leaving 20 pixels free on the right. The Tag
                // pairs the group with the button kind for the click handler.
                hotAreaAddItems = new HotArea(this, new Rectangle(currentHotArea.Width - 230, yPos, 70, _groupHeaderHeight))
                {
                    Tag = new object[]{ g, GroupButtons.AddItems}
                };
                _groupAddItemsHotAreas.Add(g, hotAreaAddItems);
                _bindGroupButtonEvents(g, hotAreaAddItems);
                hotAreaEdit = new HotArea(this, new Rectangle(currentHotArea.Width - 160, yPos, 70, _groupHeaderHeight))
                {
                    Tag =new object[]{ g, GroupButtons.Edit}
                };
                _groupEditHotAreas.Add(g, hotAreaEdit);
                _bindGroupButtonEvents(g, hotAreaEdit);
                hotAreaDelete = new HotArea(this, new Rectangle(currentHotArea.Width - 90, yPos, 70, _groupHeaderHeight))
                {
                    Tag = new object[] { g, GroupButtons.Delete}
                };
                _groupDeleteHotAreas.Add(g, hotAreaDelete);
                _bindGroupButtonEvents(g, hotAreaDelete);
                var totalItemCount = items.Count;
                for (int i = 0; i < totalItemCount; i++)
                {
                    var item = items[i];
                    int itemCol = i % _lineItemLimit;
                    // This equals integer i / _lineItemLimit. With 3 per row, i = 3 gives
                    // ceil(4/3) - 1 = 1, so the fourth item starts the second row.
                    int itemRow = Convert.ToInt32(Math.Ceiling((i + 1) * 1.0 / _lineItemLimit)) - 1;

                    // For i = 4 with 3 per row: column 1 and row 1, so x = 7 + 10 + 1*110 = 127
                    // and y = yPos + 7 + 10 + 35 + 1*110 = yPos + 162.
                    int itemRectX = GroupPadding.Left + ItemMargin.Left + itemCol * (ItemMargin.Left + ItemMargin.Right + ItemSize.Width);
                    int itemRectY = yPos + GroupPadding.Top + ItemMargin.Top + _groupHeaderHeight + itemRow * (ItemMargin.Top + ItemMargin.Bottom + ItemSize.Height);
                    var itemHotArea = new HotArea(this, new Rectangle(itemRectX, itemRectY, ItemSize.Width, ItemSize.Height), item);
                    _bindItemEvents(item, itemHotArea);
                    _itemHotAreas.Add(item, itemHotArea);
                }
                // An empty group gets zero rows. Adding one item height reserves room for the
                // empty-group text drawn 20 pixels under the header.
                if(totalItemCount <= 0)
                {
                    maxRectHeight += ItemSize.Height;
                }
                yPos += maxRectHeight;
            }
            // yPos includes the negative scroll offset, so subtracting AutoScrollPosition.Y gives
            // the full content height whatever the scroll position. The minimum width of 0 means
            // only vertical scrolling is driven from here.
            int scrollHeight = yPos- AutoScrollPosition.Y;
            if (scrollHeight < Height)
            {
                scrollHeight = Height;
            }
            AutoScrollMinSize = new Size(0, scrollHeight);
        }

        private HotArea GetGroupArea(KKListViewGroup group)
        {
            return _groupHotAreas[group];
        }

        private HotArea GetGroupHeaderArea(KKListViewGroup group)
        {
            return _groupHeaderHotAreas[group];
        }

        /// <summary>
        /// Returns the hot area for the chosen header button. The null result is reached only for a
        /// value outside the three enum members.
        /// </summary>
        private HotArea GetGroupButtonArea(KKListViewGroup group, GroupButtons groupButtons)
        {
            switch (groupButtons)
            {
                case GroupButtons.AddItems:
                    return _groupAddItemsHotAreas[group];
                case GroupButtons.Delete:
                    return _groupDeleteHotAreas[group];
                case GroupButtons.Edit:
                    return _groupEditHotAreas[group];
            }
            return null;
        }

        private HotArea GetItemArea(KKListViewItem item)
        {
            return _itemHotAreas[item];
        }

        private void _resetHotAreas()
        {
            _resetHotAreaDic(ref _groupHeaderHotAreas);
            _resetHotAreaDic(ref _groupHotAreas);
            _resetHotAreaDic(ref _itemHotAreas);
            _resetHotAreaDic(ref _groupAddItemsHotAreas);
            _resetHotAreaDic(ref _groupEditHotAreas);
            _resetHotAreaDic(ref _groupDeleteHotAreas);
        }

        /// <summary>
        /// Each layout replaces the dictionaries, disposing every hot area of the previous layout so
        /// that its handlers leave the control.
        /// </summary>
        private void _resetHotAreaDic<T>(ref Dictionary<T, HotArea> areas)
        {
            if (areas != null)
                foreach (var area in areas.Values) area.Dispose();
            areas = new Dictionary<T, HotArea>();
        }

        /// <summary>
        /// Layout must run before drawing because every paint step reads the hot-area dictionaries.
        /// The selection band is drawn last so it sits on top of the items.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (_requireLayout)
            {
                CalLayout();
            }
            DoPaintItems(e);
            DoPaintMouseSelection(e);
        }

        /// <summary>
        /// Fills only the clip rectangle with BackColor. That is the region this paint pass is
        /// allowed to change.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
            using (SolidBrush b = new SolidBrush(this.BackColor))
            {
                pevent.Graphics.FillRectangle(b, pevent.ClipRectangle);
            }
        }

        /// <summary>
        /// Honours RequirePaint, so batch operations can silence the many repaint requests raised
        /// while they modify items.
        /// </summary>
        public void RePaint(bool layout)
        {
            if (!RequirePaint)
            {
                return;
            }
            RePaint(layout, ClientRectangle);
        }

        /// <summary>
        /// The rectangle argument is not used. Both branches call Refresh, which repaints the whole
        /// control synchronously before returning.
        /// </summary>
        private void RePaint(bool layout, Rectangle rectangle)
        {
            if (layout)
            {
                this.Refresh();
            }
            else
            {
                // Clearing the flag around the synchronous Refresh makes that one paint reuse the
                // existing hot areas. Restoring it afterwards means later paints, such as a
                // resize, relayout again.
                _requireLayout = false;
                this.Refresh();
                _requireLayout = true;
            }
        }

        /// <summary>
        /// Item backgrounds and thumbnails are drawn before the group lines and captions.
        /// </summary>
        private void DoPaintItems(PaintEventArgs e)
        {
            DoPaintItem(e);
            DoPaintGroup(e);
        }

        protected virtual void DoPaintGroup(PaintEventArgs e)
        {
            #region 绘制分组头部
            foreach (var g in Groups)
            {
                var headerRect = GetGroupHeaderArea(g);
                var pen = new Pen(GroupLineColor);
                using (pen)
                {
                    e.Graphics.DrawLine(pen, headerRect.Left, headerRect.Top, headerRect.Right, headerRect.Top);
                }
                using (var sb = new SolidBrush(this.ForeColor))
                {
                    // The group name is drawn at x = 20, 10 pixels below the header top, in a
                    // fixed bold 11-point font rather than the control's Font.
                    e.Graphics.DrawString(g.Name, new Font("宋体", 11.0f, FontStyle.Bold), sb, 20, headerRect.Top + 10);

                    #region 绘制『添加图片』、『编辑』、『删除』按钮
                    DoPaintGroupButtons(e, g);
                    #endregion
                }
                #region 无照片时绘制文字
                // A group with no items shows EmptyGroupText in grey, 40 pixels in and 20 pixels
                // below the header.
                if(g.Items.Count <= 0)
                {
                    using (var sb = new SolidBrush(Color.FromArgb(255,155, 155, 155)))
                    {
                        e.Graphics.DrawString(EmptyGroupText, this.Font, sb, 40, headerRect.Bottom + 20);
                    }

                }
                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Each caption is centred in its slot. Text measuring 30x14 in a 70x35 slot is offset by
        /// ((70-30)/2, (35-14)/2) = (20, 10) from the slot's top-left, using integer division.
        /// </summary>
        protected virtual void DoPaintGroupButtons(PaintEventArgs e, KKListViewGroup group)
        {
            var headerRect = GetGroupHeaderArea(group);
            if (headerRect != null)
            {
                using (var sb = new SolidBrush(this.ForeColor))
                {
                    using (var font = new Font(this.Font, FontStyle.Underline))
                    {
                        var addButtonSize = e.Graphics.MeasureString(_addItemButtonText, font).ToSize();
                        var editButtonSize = e.Graphics.MeasureString(_editButtonText, font).ToSize();
                        var deleteButtonSize = e.Graphics.MeasureString(_deleteButtonText, font).ToSize();
                        var headerAddButtonRect = GetGroupButtonArea(group, GroupButtons.AddItems).Rectangle;
                        var headerEditButtonRect = GetGroupButtonArea(group, GroupButtons.Edit).Rectangle;
                        var headerDeleteButtonRect = GetGroupButtonArea(group, GroupButtons.Delete).Rectangle;

                        var addButtonPoint = Point.Add(headerAddButtonRect.Location, new Size((headerAddButtonRect.Width - addButtonSize.Width) / 2, (headerAddButtonRect.Height - addButtonSize.Height) / 2));
                        var editButtonPoint = Point.Add(headerEditButtonRect.Location, new Size((headerEditButtonRect.Width - editButtonSize.Width) / 2, (headerEditButtonRect.Height - editButtonSize.Height) / 2));
                        var deleteButtonPoint = Point.Add(headerDeleteButtonRect.Location, new Size((headerDeleteButtonRect.Width - deleteButtonSize.Width) / 2, (headerDeleteButtonRect.Height - deleteButtonSize.Height) / 2));
                        e.Graphics.DrawString(_addItemButtonText, font, sb, addButtonPoint);
                        e.Graphics.DrawString(_editButtonText, font, sb, editButtonPoint);
                        e.Graphics.DrawString(_deleteButtonText, font, sb, deleteButtonPoint);
                    }
                }
            }
        }

        /// <summary>
        /// A selected item gets a grey fill over its whole cell. The thumbnail is drawn at its own
        /// pixel size, 5 pixels in from the cell corner, and is not scaled to the cell.
        /// </summary>
        protected virtual void DoPaintItem(PaintEventArgs e)
        {
            HotArea rect;
            foreach (var item in Items)
            {
                rect = GetItemArea(item);
                if (rect == null)
                {
                    continue;
                }
                if (item.Selected)
                {
                    using (var sb = new SolidBrush(Color.FromArgb(255, 204, 204, 204)))
                    {
                        e.Graphics.FillRectangle(sb, rect.Rectangle);
                    }
                }
                if (item.Thumbnail != null)
                {
                    e.Graphics.DrawImage(item.Thumbnail, rect.Rectangle.Left + 5, rect.Rectangle.Top + 5, item.Thumbnail.Width, item.Thumbnail.Height);
                }
                DoPaintItemIcon(e, rect.Rectangle, item);
            }
        }

        /// <summary>
        /// The status icon is drawn at its own size in the cell's bottom-right corner, inset by 2
        /// pixels.
        /// </summary>
        private void DoPaintItemIcon(PaintEventArgs e, Rectangle itemRect, KKListViewItem item)
        {
            if (item.StatusIcon != null)
            {
                var rect = new Rectangle(itemRect.Right - item.StatusIcon.Width - 2, itemRect.Bottom - item.StatusIcon.Height - 2, item.StatusIcon.Width, item.StatusIcon.Height);
                e.Graphics.DrawImage(item.StatusIcon, rect);
            }
        }

        public delegate void MouseSelectionChangedHandler(Rectangle _rectangle);

        public event MouseSelectionChangedHandler MouseSelectionChanged;

        /// <summary>
        /// Raised on each mouse move during a rubber-band selection, with the normalised rectangle
        /// clipped to the client area.
        /// </summary>
        protected virtual void OnMouseSelectionChanged(Rectangle _rectangle)
        {
            if (MouseSelectionChanged != null)
            {
                MouseSelectionChanged(_rectangle);
            }
        }

        /// <summary>
        /// _inMouseSelecting is true from a press on empty space until release. _mouseSelection
        /// holds the normalised band in client coordinates and is drawn only while selecting.
        /// </summary>
        bool _inMouseSelecting;
        Rectangle _mouseSelection = Rectangle.Empty;

        private void DoPaintMouseSelection(PaintEventArgs e)
        {
            if (_inMouseSelecting)
            {
                // The border is opaque and the fill has alpha 50, so the items under the band stay
                // visible.
                using (var pen = new Pen(Color.FromArgb(255, 199, 108, 121)))
                {
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    e.Graphics.DrawRectangle(pen, _mouseSelection);
                }
                using (var brush = new SolidBrush(Color.FromArgb(50, 199, 108, 121)))
                {
                    e.Graphics.FillRectangle(brush, _mouseSelection);
                }
            }
        }

        /// <summary>
        /// _mouseRect is a local captured by the three lambdas. It keeps the press point as its
        /// location and the signed drag distance as its size.
        /// </summary>
        private void SetMouseSelectEvent()
        {
            Rectangle _mouseRect = Rectangle.Empty;

            // This does nothing when no band is active. Refresh runs while the flag is still set,
            // so MouseUp repaints again afterwards to erase the band.
            Action clear = () =>
            {
                if (_inMouseSelecting)
                {
                    this.Refresh();
                    _mouseRect = Rectangle.Empty;
                    _mouseSelection = Rectangle.Empty;
                    _inMouseSelecting = false;
                    this.Capture = false;
                }
            };

            // A press strictly inside an item rectangle returns early and leaves that press to the
            // item's own hot-area handler and to drag handling. Zero inflation and a zero-size
            // point rectangle mean IntersectsWith is true only when Left < X < Right and Top < Y <
            // Bottom. A press anywhere else clears the selection and starts a band, with mouse
            // capture so moves outside the control still arrive.
            MouseDown += (sender, e) =>
            {
                clear();
                _mouseRect = new Rectangle(e.X, e.Y, 0, 0);
                HotArea itemArea;
                Rectangle infArea;
                foreach (var item in Items)
                {
                    itemArea = GetItemArea(item);
                    infArea = Rectangle.Inflate(itemArea.Rectangle, 0, 0);
                    if (infArea.IntersectsWith(_mouseRect))
                    {
                        return;
                    }
                }
                ClearSelection();
                _inMouseSelecting = true;
                this.Capture = true;
            };
            MouseMove += (sender, e) =>
            {
                if (_inMouseSelecting)
                {
                    // The width and height may be negative when dragging up or left. From a press
                    // at (100,100) to the mouse at (60,130), the width is -40, giving x = 60 and
                    // width 40, while y stays 100 with height 30.
                    _mouseRect.Width = e.X - _mouseRect.Left;
                    _mouseRect.Height = e.Y - _mouseRect.Top;
                    int mouseSelectionHeight;
                    int mouseSelectionY;
                    if (_mouseRect.Height < 0)
                    {
                        mouseSelectionY = _mouseRect.Y + _mouseRect.Height;
                        mouseSelectionHeight = -_mouseRect.Height;
                    }
                    else
                    {
                        mouseSelectionY = _mouseRect.Y;
                        mouseSelectionHeight = _mouseRect.Height;
                    }

                    int mouseSelectionWidth;
                    int mouseSelectionX;
                    if (_mouseRect.Width < 0)
                    {
                        mouseSelectionX = _mouseRect.X + _mouseRect.Width;
                        mouseSelectionWidth = -_mouseRect.Width;
                    }
                    else
                    {
                        mouseSelectionX = _mouseRect.X;
                        mouseSelectionWidth = _mouseRect.Width;
                    }
                    _mouseSelection = new Rectangle(mouseSelectionX, mouseSelectionY, mouseSelectionWidth, mouseSelectionHeight);
                    // The band is clipped to the client rectangle, so it never extends past the
                    // visible area.
                    _mouseSelection.Intersect(ClientRectangle);
                    // Item selection is recomputed on every move, and the repaint that follows
                    // skips layout because only selection changed.
                    DoMouseSelectItems(_mouseSelection);
                    OnMouseSelectionChanged(_mouseSelection);
                    RePaint(false);
                }
            };
            MouseUp += (sender, e) =>
            {
                clear();
                Refresh();
            };
        }

        /// <summary>
        /// 清除所有已选择
        /// </summary>
        /// <param name="ignoreItem">需要忽略的控件</param>
        private void ClearSelection(KKListViewItem ignoreItem = null)
        {
            RequirePaint = false;
            foreach (var item in Items)
            {
                if (item != ignoreItem)
                {
                    item.Selected = false;
                }
            }
            RequirePaint = true;
            RePaint(false);
        }

        /// <summary>
        /// An item counts as hit only when the band reaches its cell shrunk by 10 pixels on each
        /// side; a 90x90 cell at (17,52) becomes (27,62,70,70). Every item that is not hit is
        /// deselected, so the selection always matches the current band.
        /// </summary>
        private void DoMouseSelectItems(Rectangle _mouseSelection)
        {
            RequirePaint = false;
            HotArea itemArea;
            Rectangle infItemRect;
            foreach (var item in Items)
            {
                itemArea = GetItemArea(item);
                infItemRect = Rectangle.Inflate(itemArea.Rectangle, -10, -10);
                if (infItemRect.IntersectsWith(_mouseSelection))
                {
                    item.Selected = true;
                }
                else
                {
                    item.Selected = false;
                }
            }
            RequirePaint = true;
            RePaint(false);
        }

        /// <summary>
        /// Hot-area coordinates include the scroll offset, so scrolling must rebuild the layout.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            RePaint(true);
        }

        /// <summary>
        /// Each item is cloned before being added, and its group is matched by name to a group of
        /// this control, which is created if missing. SingleOrDefault throws if two existing groups
        /// share the name.
        /// </summary>
        public void LoadItems(IList<KKListViewItem> items)
        {
            RequirePaint = false;
            foreach (var c in items)
            {
                KKListViewItem item = (KKListViewItem)c.Clone();
                var parentGroup = Groups.Where(p => p.Name == item.Group.Name).SingleOrDefault();

                if (parentGroup == null)
                {
                    parentGroup = new KKListViewGroup(item.Group.Name);
                    Groups.Add(parentGroup);
                }
                item.Group = parentGroup;
                Items.Add(item);
            }
            RequirePaint = true;
            RePaint(true);
        }

        /// <summary>
        /// Items and groups are cleared under one suppressed-paint block, followed by a single
        /// relayout.
        /// </summary>
        public void Clear()
        {
            RequirePaint = false;
            Items.Clear();
            Groups.Clear();
            RequirePaint = true;
            RePaint(true);
        }

        /// <summary>
        /// Callbacks from the collections and items repaint with a full layout when positions can
        /// change: membership, group or collection edits. They repaint without a layout when only
        /// appearance changes: selection, thumbnail or status icon.
        /// </summary>
        internal void DoGroupCollectionChanged(KKListViewGroup group)
        {
            RePaint(true);
        }

        /// <summary>
        /// Raises ItemSelected directly rather than through OnItemSelected, then repaints with the
        /// existing layout.
        /// </summary>
        internal void DoItemSelected(KKListViewItem kKListViewItem)
        {
            if (ItemSelected != null)
            {
                ItemSelected(kKListViewItem);
            }
            RePaint(false);
        }

        internal void DoItemImageChanged(KKListViewItem kKListViewItem)
        {
            RePaint(false);
        }
        
        internal void DoItemGroupChanged(KKListViewItem kKListViewItem)
        {
            RePaint(true);
        }

        internal void DoItemStatusIconChanged(KKListViewItem kKListViewItem)
        {
            RePaint(false);
        }

        internal void DoItemCollectionChanged(KKListViewItem item = null)
        {
            RePaint(true);
        }

        internal void DoItemCollectionChanged(IList<KKListViewItem> items)
        {
            RePaint(true);
        }

        internal void DoChangeItemThumbnail(object item)
        {
            RePaint(false);
        }

        internal void DoGroupCollectionChanged()
        {
            RePaint(true);
        }

        /// <summary>
        /// Double-click collects the Path of every item in the control, not just the group, and
        /// hands it to KPictureView with the clicked item's Path.
        /// </summary>
        private void _bindItemEvents(KKListViewItem item, HotArea itemHotArea)
        {
            itemHotArea.DoubleClick += (hotArea) =>
            {
                KPictureList l = new KPictureList();

                foreach (KKListViewItem i in Items)
                {
                    l.Add(i.Path,i.Path);
                }

                KPictureView.Show(l,item.Path);
            };
            // Pressing an unselected item makes it the only selection. Pressing an already
            // selected item keeps a multi-selection intact so it can be dragged as a whole. Either
            // way the item becomes the drag candidate.
            itemHotArea.MouseDown += (hotArea) =>
            {
                item = hotArea.Tag as KKListViewItem;
                if (item != null)
                {
                    if (!item.Selected)
                    {
                        item.Selected = true;
                        ClearSelection(item);
                    }
                    _mouseDownItem = item;
                }
            };
        }

        /// <summary>
        /// The group and button kind come from the hot area's Tag set in CalLayout, not from the
        /// parameters, so one handler serves all three buttons.
        /// </summary>
        private void _bindGroupButtonEvents(KKListViewGroup group, HotArea groupHeaderHotArea)
        {
            groupHeaderHotArea.MouseClick += (hotArea) =>
            {
                var parameters = hotArea.Tag as object[];
                DoGroupButtonClick(parameters[0] as KKListViewGroup, (GroupButtons)parameters[1]);
            };
        }

        /// <summary>
        /// Edit raises GroupUpdating and repaints unless a handler cancels. Delete only raises
        /// GroupDeleteing, so any removal is up to its handlers. AddItems has no case here.
        /// </summary>
        protected virtual void DoGroupButtonClick(KKListViewGroup group, GroupButtons button)
        {
            var args = new GroupArgument()
            {
                Group = group,
                Cancel = false
            };
            switch (button)
            {
                case GroupButtons.Edit:
                    OnGroupUpdating(this, args);
                    if (!args.Cancel)
                    {
                        RePaint(false);
                    }
                    break;
                case GroupButtons.Delete:
                    OnGroupDeleteing(this, args);
                    break;
            }
        }

        /// <summary>
        /// Event data for group-button clicks. Cancel is checked after GroupUpdating to skip the
        /// repaint.
        /// </summary>
        public class GroupArgument
        {
            public KKListViewGroup Group { get; set; }
            public bool Cancel { get; set; }
        }

        /// <summary>
        /// Set when an item is pressed and consumed by the next left-button mouse move.
        /// </summary>
        KKListViewItem _mouseDownItem;

        /// <summary>
        /// The candidate is cleared before the check, so each press can start at most one drag. The
        /// drag starts only if the pointer is still inside the pressed item's rectangle. This
        /// handler runs alongside the selection MouseMove handler.
        /// </summary>
        private void SetDragEvent()
        {
            MouseMove += (sender, e) =>
            {
                if (_mouseDownItem != null && MouseButtons == MouseButtons.Left)
                {
                    var itemHotArea = GetItemArea(_mouseDownItem);
                    _mouseDownItem = null;
                    if (itemHotArea != null)
                    {
                        if (itemHotArea.Rectangle.Contains(this.PointToClient(Control.MousePosition)))
                        {
                            DoItemDrag();
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The args object itself is the drag data. ItemStartDrag handlers may set Cancel or
        /// TargetToView before DoDragDrop, which returns only when the drag operation ends.
        /// </summary>
        private void DoItemDrag()
        {
            var args = new ItemDragArgunemts()
            {
                DragedItems = this.SelectedItems,
                Cancel = false,
                TargetToView = false
            };
            OnItemStartDrag(this, args);
            DoDragDrop(args, DragDropEffects.Move);
        }

        /// <summary>
        /// Only ItemDragArgunemts data that has not been cancelled is accepted, and only as a Move.
        /// Any other data leaves the effect at None, so the drop is refused.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            var args = (ItemDragArgunemts)e.Data.GetData(typeof(ItemDragArgunemts));
            if (args != null && !args.Cancel)
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// The target group is the last group whose header top lies above the pointer; groups are
        /// visited in order, so later matches overwrite earlier ones. Inside it, the item whose
        /// centre is nearest (Euclidean) wins. DragTargetIndex is that item's index in the whole
        /// Items collection, plus one when the pointer is right of the item's centre, meaning
        /// insert after it. An empty group leaves the index at -1.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            var args = (ItemDragArgunemts)e.Data.GetData(typeof(ItemDragArgunemts));
            if (args != null && !args.Cancel)
            {
                if (args.TargetToView)
                {

                }
                else
                {
                    var mousePos = this.PointToClient(new Point(e.X, e.Y));
                    HotArea groupHeaderArea;
                    double dis;
                    HotArea itemArea;
                    Point itemCenter;
                    double dis1;
                    foreach (var group in Groups)
                    {
                        groupHeaderArea = GetGroupHeaderArea(group);

                        if (mousePos.Y > groupHeaderArea.Top)
                        {
                            dis = -1;
                            args.DragTargetIndex = -1;
                            args.DragTargetGroup = group;
                            foreach (var item in group.Items)
                            {
                                itemArea = GetItemArea(item);
                                itemCenter = new Point(itemArea.Width / 2 + itemArea.Left, itemArea.Height / 2 + itemArea.Top);
                                dis1 = Math.Sqrt(Math.Pow(itemCenter.Y - mousePos.Y, 2) + Math.Pow(itemCenter.X - mousePos.X, 2));
                                if (dis < 0 || dis > dis1)
                                {
                                    dis = dis1;
                                    args.DragTargetIndex = Items.IndexOf(item);
                                    if (mousePos.X > itemArea.Left + itemArea.Width / 2)
                                    {
                                        args.DragTargetIndex += 1;
                                    }
                                }
                            }
                        }
                    }
                    if (args.DragTargetGroup != null && args.DragTargetGroup.Parent == this)
                    {
                        var tempPoint = new Point();
                        dis = Math.Sqrt(Math.Pow(tempPoint.Y - mousePos.Y, 2) + Math.Pow(tempPoint.X - mousePos.X, 2));
                        _showDragMark(args);
                    }
                }
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            cleanDragMark();
        }

        /// <summary>
        /// A 2-pixel-wide black child Panel used as the insertion mark. It is created on first need
        /// and removed and disposed by cleanDragMark.
        /// </summary>
        Panel _dragMark;

        private void _showDragMark(ItemDragArgunemts args)
        {
            if (args.DragTargetGroup == null)
            {
                return;
            }
            if (_dragMark == null)
            {
                _dragMark = new Panel();
                _dragMark.Height = ItemSize.Height;
                _dragMark.Width = 2;
                _dragMark.BackColor = Color.Black;
                _dragMark.Visible = false;
                this.Controls.Add(_dragMark);
            }
            // Index -1 places the mark at the start of the group's first cell. An index past all
            // items, or one whose item lies in another group, places it just after the group's
            // last item. Otherwise it goes just left of the target item's cell.
            if (args.DragTargetIndex < 0)
            {
                var groupHeaderArea = GetGroupHeaderArea(args.DragTargetGroup);
                _dragMark.Location = new Point(groupHeaderArea.Left + GroupPadding.Left - 1, groupHeaderArea.Bottom + ItemMargin.Top);
            }
            else if (args.DragTargetIndex >= Items.Count)
            {
                var groupItemArea = GetItemArea(args.DragTargetGroup.Items[args.DragTargetGroup.Items.Count - 1]);
                _dragMark.Location = new Point(groupItemArea.Right + ItemMargin.Right - 1, groupItemArea.Top);
            }
            else
            {
                var targetItem = Items[args.DragTargetIndex];
                if (targetItem.Group != args.DragTargetGroup)
                {
                    var itemArea = GetItemArea(args.DragTargetGroup.Items[args.DragTargetGroup.Items.Count - 1]);
                    _dragMark.Location = new Point(itemArea.Right + ItemMargin.Right - 1, itemArea.Top);
                }
                else
                {
                    var itemArea = GetItemArea(Items[args.DragTargetIndex]);
                    _dragMark.Location = new Point(itemArea.Left - ItemMargin.Left - 1, itemArea.Top);
                }
            }
            if (!_dragMark.Visible)
            {
                _dragMark.Visible = true;
            }
        }

        private void cleanDragMark()
        {
            if (_dragMark != null)
            {
                this.Controls.Remove(_dragMark);
                _dragMark.Dispose();
                _dragMark = null;
            }
        }

        /// <summary>
        /// Drop handlers run first. Without TargetToView, a drop needs the group chosen in
        /// OnDragOver.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            var args = (ItemDragArgunemts)e.Data.GetData(typeof(ItemDragArgunemts));
            if (args != null && !args.Cancel)
            {
                OnItemDragDroping(this, args);
                if (args.TargetToView == false
                    //只能使用KKList的Group分组
                    && args.DragTargetGroup == null)
                {
                    return;
                }
                var items = args.DragedItems;
                KKListView sourceControl = items[0].Parent;
                if (items != null && items.Count > 0)
                {
                    var addingItems = new List<KKListViewItem>();
                    int itemIndex;
                    foreach (var item in items)
                    {

                        // Dropping a dragged item onto its own slot, that is the index just before
                        // or just after it in the same group, moves nothing, so the drop ends
                        // there.
                        itemIndex = this.Items.IndexOf(item);
                        if (itemIndex == args.DragTargetIndex || itemIndex == args.DragTargetIndex - 1)
                        {
                            if (args.DragTargetGroup == item.Group)
                            {
                                cleanDragMark();
                                return;
                            }
                        }
                    }
                    {
                        // Each dragged item is cloned. With TargetToView its group is found or
                        // created by name in this control; otherwise it takes the target group.
                        // Clones coming from another control arrive unselected.
                        foreach (var item in items)
                        {
                            var newItem = (KKListViewItem)item.Clone();
                            if (args.TargetToView)
                            {
                                var newGroup = Groups.Where(p => p.Name == item.Group.Name).SingleOrDefault();
                                if (newGroup == null)
                                {
                                    newGroup = new KKListViewGroup(item.Group.Name);
                                    this.Groups.Add(newGroup);
                                }
                                newItem.Group = newGroup;
                            }
                            else
                            {
                                newItem.Group = args.DragTargetGroup;
                            }
                            if (this != sourceControl)
                            {
                                newItem.Selected = false;
                            }
                            addingItems.Add(newItem);
                        }
                        // Both the target and the source control are silenced while both
                        // collections change, then each relayouts once.
                        RequirePaint = false;
                        if (this != sourceControl)
                        {
                            sourceControl.RequirePaint = false;
                        }

                        // Index -1 or beyond the end appends. Otherwise the clones are inserted in
                        // reverse at the same index: inserting A,B at 3 puts B at 3, then A at 3,
                        // leaving A,B at 3 and 4 in their dragged order.
                        if (args.DragTargetIndex < 0 || args.DragTargetIndex >= Items.Count)
                        {
                            foreach (var addingItem in addingItems)
                            {
                                Items.Add(addingItem);
                            }
                        }
                        else
                        {
                            KKListViewItem enterItem;
                            for (int i = addingItems.Count - 1; i >= 0; i--)
                            {
                                enterItem = addingItems[i];
                                Items.Insert(args.DragTargetIndex, enterItem);
                            }
                        }
                        // Originals are removed from their own parent only after insertion, so
                        // DragTargetIndex was applied to the list as it was during the drag.
                        foreach (var item in items)
                        {
                            item.Parent.Items.Remove(item);
                        }
                        cleanDragMark();
                        args.DragTargetIndex = -1;
                        args.DragTargetGroup = null;
                        RequirePaint = true;
                        RePaint(true);
                        if (this != sourceControl)
                        {
                            sourceControl.RequirePaint = true;
                            sourceControl.RePaint(true);
                        }
                    }
                }
                else
                {
                    cleanDragMark();
                }
            }
        }

        /// <summary>
        /// Drag data shared by source and target. The internal setters mean only this assembly
        /// assigns the dragged items and the target, while handlers may set Cancel and
        /// TargetToView.
        /// </summary>
        public class ItemDragArgunemts
        {
            public IList<KKListViewItem> DragedItems { get; internal set; }
            public bool Cancel { get; set; }
            public bool TargetToView { get; set; }
            public int DragTargetIndex { get; internal set; }

            public KKListViewGroup DragTargetGroup { get; internal set; }
        }

        /// <summary>
        /// Kinds of header button. The value travels in each button hot area's Tag.
        /// </summary>
        public enum GroupButtons
        {
            Edit,
            AddItems,
            Delete
        }

        /// <summary>
        /// Changing the text repaints without a layout, because empty groups already reserve space
        /// for it.
        /// </summary>
        public string EmptyGroupText
        {
            get
            {
                return _EmptyGroupText;
            }

            set
            {
                _EmptyGroupText = value;
                RePaint(false);
            }
        }

        private string _EmptyGroupText = "此风格下没有照片。";
    }
}
