/*
 * Implements a tab strip user control in which a header panel holds one image-backed button per
 * tab and a content panel holds each tab's control, with only the selected tab's content shown.
 * STabItemCollection is the entry point. Its Add sets the item's owner, makes it closeable,
 * applies the normal images, places it in the list and calls ReLayout to position the buttons and
 * attach the controls to the panels. Selection changes pass through the SelectedTab setter, which
 * swaps images, visibility and text colour between the old and new tab and keeps _selectedIndex in
 * step. Removal, from the close button or the collection, reselects a neighbour, relayouts, calls
 * OnTabRemoved and disposes the item.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Mivinex.WinForm.Properties;

namespace Mivinex.WinForm
{
    /// <summary>
    ///     页签集合
    /// </summary>
    public class STabControl : UserControl
    {
        /// <summary>
        /// 标签文字度量器
        /// </summary>
        private Graphics g;

        private IContainer components;
        private Panel PanelHeader;
        private Panel PanelContent;

        /// <summary>
        /// Default images for unselected tabs and their close buttons, loaded from the project
        /// resources; they are applied by Add and whenever a tab loses selection.
        /// </summary>
        private Image _tabImage = Properties.Resources.Tab按钮;
        private Image _tabCloserImage = Properties.Resources.Tab按钮_Closer;

        /// <summary>
        /// Images applied to the tab that gains selection.
        /// </summary>
        private Image _selectedTabImage = Properties.Resources.Tab按钮_选中;
        private Image _selectedTabCloserImage = Properties.Resources.Tab按钮_选中_Closer;

        /// <summary>
        /// Offset of the close button inside its tab button, because the closer is a child control
        /// of the tab button; it is read only when Closeable is set to true.
        /// </summary>
        private Point _tabCloserPosition = new Point(76, 2);

        /// <summary>
        /// -1 means no tab is selected. Otherwise it holds the selected tab's position in Items and
        /// is refreshed by SelectedTab and Remove.
        /// </summary>
        private int _selectedIndex = -1;
        private STabItem _selectedTab;

        public STabControl()
        {
            // Items is created before InitializeComponent, and the Graphics from CreateGraphics is
            // released in Dispose.
            Items = new STabItem.STabItemCollection(this);
            InitializeComponent();
            g = CreateGraphics();
        }

        /// <summary>
        /// Changing this image affects only tabs that are later added or deselected. ReLayout also
        /// uses its width as the spacing between tabs.
        /// </summary>
        public Image TabImage
        {
            get { return _tabImage; }
            set { _tabImage = value; }
        }

        public Image SelectedTabImage
        {
            get { return _selectedTabImage; }
            set { _selectedTabImage = value; }
        }

        public Image TabCloserImage
        {
            get { return _tabCloserImage; }
            set { _tabCloserImage = value; }
        }

        public Image SelectedTabCloserImage
        {
            get { return _selectedTabCloserImage; }
            set { _selectedTabCloserImage = value; }
        }

        /// <summary>
        /// Changing the position affects only tabs made closeable afterwards; existing close
        /// buttons keep their place.
        /// </summary>
        public Point TabCloserPosition
        {
            get { return _tabCloserPosition; }
            set { _tabCloserPosition = value; }
        }

        /// <summary>
        ///     页签集合
        /// </summary>
        public STabItem.STabItemCollection Items { get; private set; }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Any index outside 0..Count-1, including -1, clears the selection instead of
                // throwing.
                if (value < 0 || value >= Items.Count)
                {
                    SelectedTab = null;
                    return;
                }
                SelectedTab = Items[value];
            }
        }

        public STabItem SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                // Reassigning the current tab does nothing, so visuals are not reapplied
                // needlessly.
                if (_selectedTab == value)
                    return;
                // The new tab is styled first and the old one afterwards. Index is -1 for an item
                // that is not in Items, and BringToFront keeps the new content above the stacked
                // content controls.
                if (value != null)
                {
                    value.TabImage = SelectedTabImage;
                    // CloserIcon dereferences the close button, so it is only set when the tab is
                    // closeable.
                    if (value.Closeable)
                        value.CloserIcon = SelectedTabCloserImage;
                    _selectedIndex = value.Index;
                    value.ContentControl.BringToFront();
                    value.ContentControl.Visible = true;
                    value.TabButton.ForeColor = Color.White;
                }
                else
                {
                    _selectedIndex = -1;
                }
                // The previous tab goes back to the normal images, hidden content and black text.
                // On Remove this runs on the departing item just before it is disposed.
                if (_selectedTab != null)
                {
                    _selectedTab.TabImage = TabImage;
                    if (_selectedTab.Closeable)
                        _selectedTab.CloserIcon = TabCloserImage;
                    _selectedTab.ContentControl.Visible = false;
                    _selectedTab.TabButton.ForeColor = Color.Black;
                }
                _selectedTab = value;
            }
        }
        
        /// <summary>
        ///     当页签控件被移除时发生
        /// </summary>
        /// <param name="item"></param>
        protected virtual void OnTabRemoved(STabItem item)
        {
        }

        /// <summary>
        ///     重新布局
        /// </summary>
        private void ReLayout()
        {
            // Buttons are laid out side by side at a fixed pitch. With an 80 px wide TabImage,
            // tabs 0, 1 and 2 get Left values of 0, 80 and 160.
            var w = TabImage.Width; //单个页签宽度
            for (var i = 0; i < Items.Count; i++)
            {
                var left = w * i;
                var item = Items[i];
                if (item.TabButton.Left != left)
                    item.TabButton.Left = left;
                // ReLayout only repositions controls and attaches new ones; it never detaches any.
                // Controls of removed tabs leave the panels when the item is disposed.
                if (!PanelHeader.Contains(item.TabButton))
                    PanelHeader.Controls.Add(item.TabButton);
                if (!PanelContent.Contains(item.ContentControl))
                    PanelContent.Controls.Add(item.ContentControl);
            }
        }

        /// <summary>
        /// Besides the designer components, the Graphics object created in the constructor is
        /// disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing && g != null)
            {
                g.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The header is docked to the top with a height of 39 px and the content panel fills the
        /// rest. The fill panel is added first so that, with WinForms docking in reverse z-order,
        /// the header claims its strip first.
        /// </summary>
        private void InitializeComponent()
        {
            PanelHeader = new Panel();
            PanelContent = new Panel();
            SuspendLayout();
            // 
            // PanelHeader
            // 
            PanelHeader.Dock = DockStyle.Top;
            PanelHeader.Location = new Point(0, 0);
            PanelHeader.Margin = new Padding(0);
            PanelHeader.Name = "PanelHeader";
            PanelHeader.Size = new Size(714, 39);
            PanelHeader.TabIndex = 2;
            // 
            // PanelContent
            // 
            PanelContent.BackColor = Color.White;
            PanelContent.Dock = DockStyle.Fill;
            PanelContent.Location = new Point(0, 39);
            PanelContent.Margin = new Padding(0);
            PanelContent.Name = "PanelContent";
            PanelContent.Size = new Size(714, 534);
            PanelContent.TabIndex = 3;
            // 
            // STabControl
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(PanelContent);
            Controls.Add(PanelHeader);
            Name = "STabControl";
            Size = new Size(714, 573);
            ResumeLayout(false);
        }

        /// <summary>
        ///     页签项
        /// </summary>
        public class STabItem
        {
            private SButton _closer;
            private SButton _button;
            private Control _control;

            /// <summary>
            /// init must run before Text is assigned because Text writes into the button. The
            /// content control is only stored here; ReLayout adds it to the content panel once the
            /// item is in a collection.
            /// </summary>
            public STabItem(string text, Control control)
            {
                init();
                Text = text;
                ContentControl = control;
            }

            private void init()
            {
                _button = new SButton
                          {
                              UseVisualStyleBackColor = false,
                              BackgroundImageLayout = ImageLayout.Stretch,
                              FlatStyle = FlatStyle.Flat
                          };
                _button.FlatAppearance.BorderSize = 0;
                _button.FlatAppearance.MouseOverBackColor = Color.Transparent;
                _button.FlatAppearance.MouseDownBackColor = Color.Transparent;

                _button.ForeColor = Color.Black;
                // Clicking the tab button selects the tab through its owning control, so the item
                // must already have been added.
                _button.Click += (sender, e) => Select();
            }


            public SButton TabButton
            {
                get { return _button; }
            }

            /// <summary>
            /// Set by STabItemCollection.Add. Until then, members that go through TabControl
            /// (Index, Select, Remove, Closeable) cannot work.
            /// </summary>
            public STabControl TabControl { get; private set; }

            /// <summary>
            ///     索引
            /// </summary>
            public int Index { get { return TabControl.Items.IndexOf(this); } }

            /// <summary>
            /// Every control assigned here is hidden and docked to fill. When a control is
            /// replaced, the old one is disposed, the new one is added straight to the content
            /// panel (so the item must already belong to a control), and it is shown only if this
            /// tab is selected.
            /// </summary>
            public Control ContentControl
            {
                get { return _control; }
                set
                {
                    if (value == null)
                        throw new System.Exception("内容控件不可为空");

                    value.Visible = false;
                    value.Dock = DockStyle.Fill;
                    if (_control != null)
                    {
                        _control.Dispose();
                        _control = value;
                        TabControl.PanelContent.Controls.Add(value);
                        if (this == TabControl.SelectedTab)
                        {
                            value.Visible = true;
                        }
                    }
                    else
                    {
                        _control = value;
                    }
                }
            }

            /// <summary>
            /// Labels of five or more characters are cut to five and followed by "..."; for example
            /// "abcdefg" becomes "abcde...", and "abcde" also becomes "abcde...".
            /// </summary>
            public string Text
            {
                get { return _button.Text; }
                set
                {
                    _button.Text = value.Length < 5
                                       ? value
                                       : value.Substring(0, 5) + "...";
                }
            }

            /// <summary>
            /// The button is resized to the image's size, so the tab images set the tab dimensions.
            /// </summary>
            public Image TabImage
            {
                get { return _button.BackgroundImage; }
                set
                {
                    _button.Width = value.Width;
                    _button.Height = value.Height;
                    _button.BackgroundImage = value;
                }
            }

            /// <summary>
            /// Requires Closeable to have been set to true first, because the close button is only
            /// created there; Add follows this order.
            /// </summary>
            public Image CloserIcon
            {
                get { return _closer.BackgroundImage; }
                set
                {
                    _closer.Width = value.Width;
                    _closer.Height = value.Height;
                    _closer.BackgroundImage = value;
                }
            }

            public bool Selected
            {
                get { return TabControl.SelectedTab == this; }
            }

            public void Select()
            {
                TabControl.SelectedTab = this;
            }

            public void Remove()
            {
                TabControl.Items.Remove(this);
            }

            /// <summary>
            ///     释放资源，用于删除
            /// </summary>
            public void Dispose()
            {
                _button.Dispose();
                if (_closer != null)
                    _closer.Dispose();
                _control.Dispose();
            }

            /// <summary>
            /// 是否可关闭标签
            /// </summary>
            public bool Closeable
            {
                get { return _closer != null; }
                // Setting true creates a fresh close button at TabCloserPosition as a child of the
                // tab button; clicking it removes, and therefore disposes, this tab. Setting false
                // disposes the close button and clears the reference.
                set
                {
                    if (value)
                    {
                        _closer = new SButton
                                  {
                                      UseVisualStyleBackColor = false,
                                      BackgroundImageLayout = ImageLayout.Stretch,
                                      FlatStyle = FlatStyle.Flat,
                                      Left = TabControl.TabCloserPosition.X,
                                      Top = TabControl.TabCloserPosition.Y
                                  };
                        _closer.FlatAppearance.MouseOverBackColor = Color.Transparent;
                        _closer.FlatAppearance.MouseDownBackColor = Color.Transparent;
                        _closer.FlatAppearance.BorderSize = 0;
                        _closer.Click += (sender, e) => Remove();
                        _button.Controls.Add(_closer);
                    }
                    else
                    {
                        _closer.Dispose();
                        _closer = null;
                    }
                }
            }

            /// <summary>
            ///     页签集合类
            /// </summary>
            public class STabItemCollection : IList<STabControl.STabItem>
            {
                /// <summary>
                /// Backing list whose order equals the tabs' left-to-right order and defines each
                /// item's Index.
                /// </summary>
                private List<STabItem> l = new List<STabItem>();

                public STabItemCollection(STabControl parent)
                {
                    TabControl = parent;
                }

                public STabControl TabControl { get; private set; }

                /// <summary>
                ///     添加页签
                /// </summary>
                /// <param name="item"></param>
                public void Add(STabItem item)
                {
                    Add(item, false);
                }

                /// <summary>
                ///     向页签集合中添加页签
                /// </summary>
                /// <param name="item">页签</param>
                /// <param name="selected">是否选中</param>
                public void Add(STabItem item, bool selected)
                {
                    // Every added item is made closeable before the images are applied, because
                    // CloserIcon needs the close button to exist.
                    item.TabControl = TabControl;
                    item.Closeable = true;
                    //根据当前索引位置及选中页签，判断是否添加至集合
                    var lp = TabControl.PanelHeader;
                    item.TabImage = TabControl.TabImage;
                    item.CloserIcon = TabControl.TabCloserImage;
                    // With no selection the item is appended and selected. Otherwise it goes right
                    // after the selected tab: with 4 tabs and index 1 selected, it is inserted at
                    // 2; with index 3 selected (3 >= Count-1) it is appended. Inserting after the
                    // selection leaves the selected index unchanged.
                    if (TabControl.SelectedTab == null)
                    {
                        l.Add(item);
                        item.Select();
                    }
                    else
                    {
                        if (TabControl.SelectedIndex >= Count - 1)
                        {
                            l.Add(item);
                        }
                        else
                        {
                            l.Insert(TabControl.SelectedIndex + 1, item);
                        }
                    }
                    if (selected)
                    {
                        item.Select();
                    }
                    TabControl.ReLayout();
                }

                public void Add(string text, Control control, bool selected = false)
                {
                    Add(new STabItem(text, control), selected);
                }

                /// <summary>
                /// The list is emptied and relayouted before any OnTabRemoved call, so handlers see
                /// an empty collection.
                /// </summary>
                public void Clear()
                {
                    // The selection is cleared, and every tab is taken out and disposed as Remove
                    // does.
                    TabControl.SelectedTab = null;
                    var removed = l.ToList();
                    l.Clear();
                    TabControl.ReLayout();
                    foreach (var item in removed)
                    {
                        TabControl.OnTabRemoved(item);
                        item.Dispose();
                    }
                }

                public bool Contains(STabItem item)
                {
                    return l.Contains(item);
                }

                public void CopyTo(STabItem[] array, int arrayIndex)
                {
                    l.CopyTo(array, arrayIndex);
                }

                public int Count
                {
                    get { return l.Count; }
                }

                public bool IsReadOnly
                {
                    get { return false; }
                }

                /// <summary>
                /// Selection state is captured before the list changes. Removing the selected tab
                /// at index 1 of 3 selects the tab that moved into index 1. Removing the last of 3
                /// (index 2) selects index 1. Removing the only tab passes -1, which clears the
                /// selection.
                /// </summary>
                public bool Remove(STabItem item)
                {
                    bool isSelected = TabControl.SelectedTab == item;
                    int selectedIndex = TabControl.SelectedIndex;
                    if (l.Remove(item))
                    {
                        if (isSelected)
                        {
                            //是否还存在
                            if (selectedIndex < Count)
                                TabControl.SelectedIndex = selectedIndex;
                            else
                                TabControl.SelectedIndex = selectedIndex - 1;
                        }
                        else if (TabControl.SelectedTab != null)
                        {
                            // Removing a tab before the selected one shifts it left; for example,
                            // a tab selected at 3 becomes 2, so the cached index is recomputed.
                            TabControl._selectedIndex = TabControl.SelectedTab.Index;
                        }
                        // Relayout closes the gap before the item is disposed.
                        TabControl.ReLayout();
                        TabControl.OnTabRemoved(item);
                        item.Dispose();
                        return true;
                    }
                    return false;
                }

                public bool Remove(Control control)
                {
                    // Single throws InvalidOperationException when no tab, or more than one, holds
                    // this control.
                    return Remove(this.Where(p => p._control == control).Single());
                }

                public int IndexOf(STabItem item)
                {
                    return l.IndexOf(item);
                }

                /// <summary>
                /// Unlike Add and Remove, this changes only the list, with no owner assignment,
                /// relayout, selection update or disposal; RemoveAt and the indexer setter behave
                /// the same way.
                /// </summary>
                public void Insert(int index, STabItem item)
                {
                    l.Insert(index, item);
                }

                public void RemoveAt(int index)
                {
                    l.RemoveAt(index);
                }

                public STabItem this[int index]
                {
                    get { return l[index]; }
                    set { l[index] = value; }
                }

                public IEnumerator<STabItem> GetEnumerator()
                {
                    return l.GetEnumerator();
                }

                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    return l.GetEnumerator();
                }
            }
        }
    }
}
