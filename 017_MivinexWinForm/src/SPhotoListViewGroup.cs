/*
 * Represents a named group in an SPhotoListView and builds its header, a Panel added to the parent
 * view's Controls. The header holds a title label, a one-pixel underline and, when editable,
 * delete and edit buttons. The group stores no items of its own; Items is computed on each access
 * by filtering the parent's items by their Group reference. ReRender does nothing until Parent is
 * set, which the group collection does before rendering. ReRender tears down through ClearControl
 * and then subscribes to the parent's ContentChanged, which greys the header while the group is
 * empty. ClearControl disposes the header controls, clears the items' controls and drops that
 * subscription.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Mivinex.WinForm
{
    /// <summary>
    /// 照片列表视图分组
    /// </summary>
    public class SPhotoListViewGroup
    {
        private bool _editable;
        private string _name;
        private Panel _bottomLine;

        /// <summary>
        /// Parent is still null here, so Name only stores the text; no controls exist until the
        /// group is rendered with a parent.
        /// </summary>
        public SPhotoListViewGroup(string name)
        {
            _init();

            Name = name;

        }

        private void _init()
        {
            _editable = false;
        }


        /// <summary>
        /// 所仔在SPhotoListView
        /// </summary>
        public SPhotoListView Parent { get; internal set; }

        /// <summary>
        /// 子项列表
        /// </summary>
        public IList<SPhotoListViewItem> Items
        {
            get
            {
                // Reads Parent.Items, so a parent is required; the result is a new fixed-size
                // array, and changing it does not change the view.
                return (from p in this.Parent.Items
                        where p.Group == this
                        select p).ToArray();
            }
        }

        /// <summary>
        /// 按顺序排列
        /// </summary>
        public int OrderIndex { get; set; }

        public string Name {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // When a header exists the new name shows at once without a re-render.
                if (TitleLabel != null)
                {
                    TitleLabel.Text = value;
                }
            }
        }

        /// <summary>
        /// 标题
        /// </summary>
        public Label TitleLabel
        {
            get;
            private set;
        }

        /// <summary>
        /// 头部
        /// </summary>
        public Panel GroupHeader
        {
            get;
            private set;
        }
        /// <summary>
        /// 删除按钮
        /// </summary>
        public SButton DeleteButton { get; set; }
        /// <summary>
        /// 修改按钮
        /// </summary>
        public SButton EditButton { get; set; }

        /// <summary>
        /// 绘制后的高度
        /// </summary>
        public int Height
        {
            get;
            internal set;
        }
        /// <summary>
        /// 绘制后的top 坐标
        /// </summary>
        public int Top
        {
            get;
            internal set;
        }

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool Editable
        {
            get
            {
                return _editable;
            }
            set
            {
                // Only an actual change rebuilds the header, which adds or drops the two buttons.
                if (_editable != value)
                {
                    _editable = value;
                    ReRender();
                }
            }
        }



        /// <summary>
        /// 确保状态良好，如果 GroupHeader 为null 则会重新绘制
        /// </summary>
        public void EnsureRender()
        {
            if (this.GroupHeader == null)
            {
                this.ReRender();
            }
        }

        /// <summary>
        /// 重新绘制
        /// </summary>
        public void ReRender()
        {
            // While the parent's DoNotRender flag is set this returns without touching the
            // existing controls.
            if (this.Parent == null || this.Parent.DoNotRender)
            {
                return;
            }
            // Clearing first keeps a single header and a single ContentChanged subscription
            // however often this runs.
            this.ClearControl();

            this.GroupHeader = new Panel();
            this.TitleLabel = new Label();
            this.TitleLabel.Left = 10;
            this.TitleLabel.ForeColor = Color.FromArgb(111, 111, 111);
            this.TitleLabel.Font = new Font("微软雅黑", 12, FontStyle.Bold);
            this.TitleLabel.TextAlign = ContentAlignment.MiddleLeft;
            // The label and underline are placed against the new panel's default size; their
            // anchors keep them in place when the header is later resized.
            this.TitleLabel.Height = GroupHeader.Height;
            this.TitleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.TitleLabel.Text = this._name;
            this.GroupHeader.Controls.Add(this.TitleLabel);

            this._bottomLine = new Panel();
            // The underline is inset 10 pixels on each side and sits on the header's last pixel
            // row; for a header 200 wide it spans x = 10 to 189.
            this._bottomLine.SetBounds(10, GroupHeader.Height - 1, this.GroupHeader.Width - 20, 1);
            this._bottomLine.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._bottomLine.BackColor = Color.FromArgb(204, 204, 204);
            this.GroupHeader.Controls.Add(this._bottomLine);
            this._bottomLine.BringToFront();
            if (_editable)
            {


                this.DeleteButton = new SButton()
                {
                    Text = "删除",
                };
                this.DeleteButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                this.DeleteButton.Top = GroupHeader.Height - this.DeleteButton.Height - 1;
                this.DeleteButton.Width = 50;
                // Both buttons are 50 wide at the right edge. With a client width of 200, the
                // delete button's left is 140 and the edit button's left is 90. The later Anchor
                // assignment, bottom and right, is the one that takes effect.
                this.DeleteButton.Left = GroupHeader.ClientSize.Width - DeleteButton.Width - 10;
                DeleteButton.FlatStyle = FlatStyle.Flat;
                DeleteButton.FlatAppearance.BorderSize = 0;
                DeleteButton.Font = new Font("宋体", 9, FontStyle.Underline);
                DeleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                this.DeleteButton.Click += (sender, e) =>
                {
                    bool isCancel = false;
                    // The parent's OnGroupDeleteing can set isCancel to true to keep the group;
                    // otherwise the group is removed through Parent.Groups, whose Remove clears
                    // this header.
                    this.Parent.OnGroupDeleteing(this, ref isCancel);
                    if (!isCancel)
                    {
                        this.Parent.Groups.Remove(this);
                    }
                };
                GroupHeader.Controls.Add(this.DeleteButton);


                this.EditButton = new SButton() { Text = "修改" };
                this.EditButton.Top = GroupHeader.Height - this.EditButton.Height - 1;
                this.EditButton.Width = 50;
                this.EditButton.Left = GroupHeader.ClientSize.Width - this.EditButton.Width - this.DeleteButton.Width - 10;
                this.EditButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                EditButton.FlatStyle = FlatStyle.Flat;
                EditButton.FlatAppearance.BorderSize = 0;
                EditButton.Font = new Font("宋体", 9, FontStyle.Underline);
                EditButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                this.EditButton.Click += (sender, e) =>
                {
                    bool isCancel = false;
                    // Editing has the same veto; if it is not cancelled, the parent re-renders
                    // with false.
                    this.Parent.OnGroupUpdating(this, ref isCancel);
                    if (!isCancel)
                    {
                        this.Parent.ReRender(false);
                    }
                };
                GroupHeader.Controls.Add(this.EditButton);
                // Only the editable path applies the empty or non-empty colors at once; the other
                // path keeps the initial title color until the parent next raises ContentChanged.
                Parent_ContentChanged();
            }

            this.Parent.ContentChanged += Parent_ContentChanged;

            this.Parent.Controls.Add(this.GroupHeader);

        }

        private void Parent_ContentChanged()
        {    
                // This runs on every parent content change but acts only while a header exists; an
                // empty group is drawn in lighter greys and a non-empty one in darker greys.
                if(GroupHeader != null )
                {
                if (this.Items.Count == 0)
                {
                    this.TitleLabel.ForeColor = Color.FromArgb(222, 222, 222);
                    this._bottomLine.BackColor = Color.FromArgb(233, 233, 233);
                }
                else
                {
                    this.TitleLabel.ForeColor = Color.FromArgb(99, 99, 99);
                    this._bottomLine.BackColor = Color.FromArgb(204, 204, 204);
                } 
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        internal void ClearControl()
        {
            // Without a header there is nothing to release, so a second call does nothing.
            if (this.GroupHeader != null)
            {
                if (this.Parent != null)
                {
                    this.Parent.Controls.Remove(this.GroupHeader);
                }
                this._bottomLine.Dispose();
                if (this.EditButton != null)
                {
                    this.EditButton.Dispose();
                }
                if (this.DeleteButton != null)
                {
                    this.DeleteButton.Dispose();
                }
                this.TitleLabel.Dispose();
                this.GroupHeader.Dispose();

                this._bottomLine = null;
                this.GroupHeader = null;
                this.EditButton = null;
                this.DeleteButton = null;
                this.TitleLabel = null;

                // The items' controls are cleared too, so the next render of the view rebuilds
                // them.
                foreach (var item in this.Items)
                {
                    item.ClearControl();
                }

                Parent.ContentChanged -= Parent_ContentChanged;
            }
        }

        /// <summary>
        /// 附加数据
        /// </summary>
        public object Tag
        {
            get;
            set;
        }
    }
}
