/*
 * Represents one photo in an SPhotoListView, rendered as a PictureBox in the parent view's
 * Controls. Depending on Selected, its background is either the image or a blue-tinted copy made
 * when the image is set. Selection changes come from a mouse press on the picture, which also
 * starts a drag of the parent's SelectedItems, or from the parent's MouseSelectRectangle event.
 * Each change is reported through OnItemSelected, so Parent must be set before Selected changes.
 * An optional status icon sits in a child PictureBox at the bottom-right corner, and ReRender and
 * ClearControl create and release the PictureBox and the event subscription as a pair.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Mivinex.WinForm
{
    /// <summary>
    /// 照片列表视图 Item
    /// </summary>
    public class SPhotoListViewItem
    {
        bool _selected;
        Image _image_selected;
        Image _statusIcon;
        PictureBox _statusIconBox;
        /// <summary>
        /// Starts as the placeholder resource, which the path constructor falls back to when the
        /// file cannot be loaded.
        /// </summary>
        Image _image = Properties.Resources.nophoto;

        /// <summary>
        /// 初始化 一个 SPhotoListViewItem
        /// </summary>
        /// <param name="image">图片</param>
        /// <param name="group">分组 SPhotoListViewGroup</param>
        public SPhotoListViewItem(Image image, SPhotoListViewGroup group)
        {
            this.Group = group;
            this.Image = image;
        }
        /// <summary>
        /// 初始化一个 SPhotoListViewItem
        /// </summary>
        /// <param name="path">图片路径</param>
        /// <param name="group">分组 SPhotoListViewGroup</param>
        public SPhotoListViewItem(String path, SPhotoListViewGroup group)
        {
            try
            {
                this.Image = Image.FromFile(path);
            }
            catch
            {
                // Nulling the field first stops the Image setter's equality check from returning
                // early, so the tinted copy is also built for the placeholder.
                Image placeholder = _image;
                _image = null;
                this.Image = placeholder;
            }
            this.Group = group;
        }


        /// <summary>
        /// 状态
        /// </summary>
        public Image StatusIcon
        {
            get
            {
                return _statusIcon;
            }
            set
            {
                // Assigning the same icon does nothing; otherwise the icon box is updated if the
                // item is rendered.
                if (_statusIcon == value)
                {
                    return;
                }
                _statusIcon = value;
                ReDraw();
            }
        }

        /// <summary>
        /// 所在 SPhotoListView
        /// </summary>
        public SPhotoListView Parent { get; internal set; }

        /// <summary>
        /// 所在分组 SPhotoListViewGroup
        /// </summary>
        public SPhotoListViewGroup Group { get; set; }

        /// <summary>
        /// Item 渲染后的 控件
        /// </summary>
        public PictureBox PictureBox { get; private set; }

        /// <summary>
        /// 图片
        /// </summary>
        public Image Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image == value)
                {
                    return;
                }
                _image = value;
                // The value must not be null. The copy blends blue at alpha 100 of 255 over every
                // pixel, so a white pixel (255, 255, 255) becomes about (155, 155, 255).
                this._image_selected = new Bitmap(_image.Width, Image.Height);
                using (Graphics graphics = Graphics.FromImage(_image_selected))
                {
                    graphics.DrawImage(_image, 0, 0, _image.Width, _image.Height);
                    using (SolidBrush sb = new SolidBrush(Color.FromArgb(100, 0, 0, 255)))
                    {
                        graphics.FillRectangle(sb, 0, 0, _image.Width, _image.Height);
                    }
                }
                this.ReDraw();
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
        /// <summary>
        /// 是否已经选中
        /// </summary>
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected == value)
                {
                    return;
                }
                _selected = value;
                // Parent is required here, and it is notified before the picture switches to the
                // matching background.
                this.Parent.OnItemSelected(this);
                ReDraw();
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        internal void ClearControl()
        {
            if (this.PictureBox != null)
            {
                if (this.Parent != null)
                {
                    this.Parent.Controls.Remove(this.PictureBox);
                }
                this.PictureBox.Dispose();
                this.PictureBox = null;
                this.Parent.MouseSelectRectangle -= Parent_MouseSelectRectangle;
                // Disposing the PictureBox also disposes the status icon box it contains, so the
                // field is only dropped, and a fresh box is made for the next PictureBox.
                this._statusIconBox = null;
            }
        }

        /// <summary>
        /// 确保状态良好，如果 PictureBox 为null 则会重新绘制
        /// </summary>
        public void EnsureRender()
        {
            if (this.PictureBox == null)
            {
                this.ReRender();
            }
        }

        /// <summary>
        /// 重新绘制
        /// </summary>
        public void ReRender()
        {
            if (this.Parent == null)
            {
                return;
            }
            // Clearing first leaves exactly one PictureBox and one MouseSelectRectangle
            // subscription however often this runs; position and size are not set here.
            this.ClearControl();
            this.PictureBox = new PictureBox()
            {
            };
            this.PictureBox.MouseDown += (sender, e) =>
            {
                // Pressing an unselected item makes it the only selection, while pressing an
                // already selected one keeps the current multi-selection, so several items can be
                // dragged together. A drag with the Move effect starts on every press.
                if (!this.Selected)
                {
                    this.Selected = true;
                    foreach (var item in Parent.Items)
                    {
                        if (item != this)//自已不处理
                        {
                            item.Selected = false;
                        }
                    }
                }
                PictureBox.DoDragDrop(this.Parent.SelectedItems, DragDropEffects.Move);
            };


            this.PictureBox.BackgroundImageLayout = ImageLayout.Stretch;
            ReDraw();

            this.Parent.Controls.Add(this.PictureBox);

            this.Parent.MouseSelectRectangle += Parent_MouseSelectRectangle;

        }

        private void Parent_MouseSelectRectangle(Rectangle _rectangle)
        {
            // The item ends up selected exactly when its bounds, in the parent's client
            // coordinates, intersect the rectangle, so items outside it are deselected.
            Rectangle myRectangle = new Rectangle(this.PictureBox.Location, this.PictureBox.Size);
            this.Selected = myRectangle.IntersectsWith(_rectangle);
        }

        /// <summary>
        /// 重绘
        /// </summary>
        private void ReDraw()
        {
            if (this.PictureBox != null)
            {
                if (_selected)
                {
                    // BackgroundImage is assigned only when it differs from the image wanted for
                    // the current state.
                    if (this.PictureBox.BackgroundImage != this._image_selected)
                    {
                        this.PictureBox.BackgroundImage = this._image_selected;
                    }
                }
                else
                {
                    if (this.PictureBox.BackgroundImage != this._image)
                    {
                        this.PictureBox.BackgroundImage = _image;
                    }
                }
            }

            if (_statusIcon != null && this.PictureBox != null)
            {
                // The icon box is created once per PictureBox. Its corner position, one pixel in
                // from the bottom right, is computed in the Resize handler, so it is applied when
                // the PictureBox is next resized.
                if (_statusIconBox == null)
                {
                    _statusIconBox = new PictureBox();
                    _statusIconBox.SizeMode = PictureBoxSizeMode.AutoSize;
                    _statusIconBox.BackColor = Color.Transparent;
                    _statusIconBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

                    this.PictureBox.Controls.Add(_statusIconBox);

                    this.PictureBox.Resize += (sender, e) =>
                    {
                        this._statusIconBox.Top = this.PictureBox.Height - this._statusIconBox.Height - 1;
                        this._statusIconBox.Left = PictureBox.Width - this._statusIconBox.Width - 1;
                    };
                }

                _statusIconBox.Image = this.StatusIcon;
            }

        }
    }
}
