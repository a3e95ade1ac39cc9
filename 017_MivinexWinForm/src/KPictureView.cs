/*
 * Shows a set of pictures in a borderless full-screen viewer, drawn over a darkened snapshot of
 * the screen that holds the mouse pointer. The static Show creates the form, which builds its
 * background and hot areas, attaches its handlers, shows itself minimized and then selects the
 * starting picture. PictureList answers through the _SetPic callback, which restores the window,
 * fits the picture and centres it. The wheel, the arrow areas and dragging change which picture is
 * shown and where it sits, always by changing _PictureArea and repainting. The form closes on a
 * press outside the picture and arrows, Escape, a double-click on the picture, the close area or
 * losing focus.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Mivinex.Drawing;

namespace Mivinex.WinForm
{
    public partial class KPictureView : Form
    {
        /// <summary>
        /// Opacity shared by all three buttons: the MouseMove handler in _SetButons recomputes it
        /// and DoPaintButtons reads it, so 0.2 holds until the mouse first moves.
        /// </summary>
        float _ButtonAlpha = 0.2f;
        /// <summary>
        /// Where the current picture is drawn, in client coordinates; its size is the zoom and its
        /// location the pan. It starts empty and gets a size only through ZoomTo.
        /// </summary>
        HotArea _PictureArea;
        HotArea _LeftButtonArea;
        HotArea _RightButtonArea;
        HotArea _CloseButtonArea;

        /// <summary>
        /// Private, so instances come from the static Show. _PictureArea must exist before init
        /// attaches handlers to it. Show must run before the picture is set because _SetPic calls
        /// Invoke. PictureList must be set before CurrentPictureKey because that setter looks the
        /// key up in it.
        /// </summary>
        private KPictureView(KPictureList pictureList, string currentPictureKey)
        {
			InitializeComponent();
            // With nothing to show, the form is disposed at once, and the static Show returns that
            // disposed instance.
            if (pictureList == null || pictureList.Count <= 0)
            {
                this.Dispose();
                return;
            }

            if (string.IsNullOrEmpty(currentPictureKey))
            {
                // An empty or null key falls back to the list's first key.
                currentPictureKey = pictureList.Keys.First();
            }
            // Double-buffered user painting lets OnPaint and OnPaintBackground do all the drawing
            // without flicker while the picture is dragged or zoomed.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            this.UpdateStyles();
            _PictureArea = new HotArea(this, Rectangle.Empty);

            init();
            Show();
            PictureList = pictureList;
            CurrentPictureKey = currentPictureKey;
        }

        private void _SetRect()
        {
            // Uses Bounds rather than WorkingArea, so the viewer covers the whole screen under the
            // pointer, taskbar area included.
            Screen currentScreen = Screen.FromPoint(Control.MousePosition);
            this.SetBounds(currentScreen.Bounds.X, currentScreen.Bounds.Y, currentScreen.Bounds.Width, currentScreen.Bounds.Height);
        }

        public static KPictureView Show(KPictureList pl, string key)
        {
            return new KPictureView(pl, key);
        }

        public KPictureList PictureList
        {
            get;
            set;
        }

        /// <summary>
        /// _SetAppearance sizes the form first, so the button rectangles built in _SetButons are
        /// placed against the final Width and Height.
        /// </summary>
        private void init()
        {
            _SetAppearance();
            _SetButons();
            _SetMoveEvents();
            _SetUserEvents();
        }

        /// <summary>
        /// 设置外观
        /// </summary>
        private void _SetAppearance()
        {
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            // The form stays minimized until _SetPic restores it to Normal once a picture is
            // ready.
            WindowState = System.Windows.Forms.FormWindowState.Minimized;
            _SetRect();

            Image bgImg = new Bitmap(this.Width, this.Height);
            using (Graphics g = Graphics.FromImage(bgImg))
            {
                // The form has not been shown yet, so this copies whatever is on screen within the
                // form's bounds.
                g.CopyFromScreen(new Point(this.Location.X, this.Location.Y), new Point(0, 0), new Size(this.Width, this.Height));
                // Black at alpha 180 of 255 darkens the snapshot so the picture stands out.
                using (var brush = new SolidBrush(Color.FromArgb(180, 0, 0, 0)))
                {
                    g.FillRectangle(brush, this.DisplayRectangle);
                }
            }
            this.BackgroundImage = bgImg;
            // Confines the cursor to the viewer (screen coordinates). The Disposed handler releases it.
            Cursor.Clip = this.Bounds;
        }

        /// <summary>
        /// 设置左右关闭按钮
        /// </summary>
        private void _SetButons()
        {
            // Flush with the left edge and vertically centred: on a 1080-high form with a 64-high
            // bitmap, the top is 540 - 32 = 508.
            _LeftButtonArea = new HotArea(
                    this,
                    new Rectangle(new Point(0, this.Height / 2 - Properties.Resources.arrow_big_left.Size.Height / 2), Properties.Resources.arrow_big_left.Size)
                );
            _LeftButtonArea.MouseClick += area =>
                {
                    PrevPicture();
                };

            _RightButtonArea = new HotArea(
                    this,
                    new Rectangle(new Point(this.Width - Properties.Resources.arrow_big_right.Size.Width, this.Height / 2 - Properties.Resources.arrow_big_right.Size.Height / 2), Properties.Resources.arrow_big_left.Size)
                );
            _RightButtonArea.MouseClick += area =>
            {
                NextPicture();
            };

            _CloseButtonArea = new HotArea(
                  this,
                  new Rectangle(new Point(this.Width - Properties.Resources.button_gray_closer.Width, 0), Properties.Resources.button_gray_closer.Size)
                );

            // Buttons fade in as the pointer nears either side edge. distance is the horizontal
            // gap to the nearer edge. Beyond 150 pixels alpha is 0.2; within that range alpha is
            // 1.2 - distance/150, so 75 gives 0.7, 0 gives 1.2 and 150 gives 0.2.
            this.MouseMove += (sender, e) =>
            {
                int distance = Math.Min(e.X, this.Width - e.X);
                float alpha = 0.2f;
                int min = 150;
                if (distance > min)
                {
                    alpha = 0.2f;
                }
                else
                {
                    alpha = 1.2f - (distance / (min * 1.0f));
                }

                // Repaints only when alpha changes, so moving around the middle of the form causes
                // no redraw.
                if (_ButtonAlpha != alpha)
                {
                    _ButtonAlpha = alpha;
                    Invalidate();
                }

            };
        }

        /// <summary>
        /// 添加用户事件
        /// </summary>
        private void _SetUserEvents()
        {
            // Releases the cursor confinement set in _SetAppearance, however the viewer goes away.
            Disposed += (sender, e) =>
            {
                Cursor.Clip = Rectangle.Empty;
            };

            // Switching to another window dismisses the viewer. Mono takes the focus away again
            // while the closing form is destroyed; that one must not close it a second time.
            this.LostFocus += (sender, e) =>
            {
                if (!this.Disposing) Close();
            };
            _PictureArea.DoubleClick += area =>
            {
                this.Close();
            };

            _CloseButtonArea.MouseClick += area =>
                {
                    this.Close();
                };

            // A press anywhere on the form closes the viewer unless it lands inside the picture
            // rectangle or either arrow rectangle.
            this.MouseDown += (sender, e) =>
                {
                    Rectangle closeRect = _PictureArea.Rectangle;
                    if (!closeRect.Contains(e.Location))
                    {
                        Rectangle leftRect = _LeftButtonArea.Rectangle;
                        if (!leftRect.Contains(e.Location))
                        {
                            Rectangle rightRect = _RightButtonArea.Rectangle;
                            if (!rightRect.Contains(e.Location))
                            {
                                Close();
                            }
                        }

                    }
                };

            this.KeyUp += (sender, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    Close();
                }
            };

            this.MouseWheel += (sender, e) =>
            {
                // Only Ctrl alone counts, because ModifierKeys must equal Keys.Control exactly.
                // Each step scales by 1.1 or 0.9 around the centre through ZoomTo, so 800x600
                // becomes 880x660.
                if (ModifierKeys == Keys.Control)//放大缩小
                {
                    if (e.Delta > 0)
                    {
                        //放大
                        ZoomTo(Size.Round(new SizeF(_PictureArea.Width * 1.1f, _PictureArea.Height * 1.1f)));
                    }
                    else if (e.Delta < 0)
                    {
                        //缩小
                        ZoomTo(Size.Round(new SizeF(_PictureArea.Width * 0.9f, _PictureArea.Height * 0.9f)));
                    }
                }
                else//切换图片
                {
                    // Without Ctrl, wheeling up goes to the next picture and wheeling down to the
                    // previous one.
                    if (e.Delta > 0)
                    {
                        NextPicture();
                    }
                    else if (e.Delta < 0)
                    {
                        PrevPicture();
                    }
                }
            };
        }

        /// <summary>
        /// The picture is painted first and the buttons second, so the buttons stay on top where
        /// they overlap it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            DoPaintPicture(e);
            DoPaintButtons(e);
        }

        /// <summary>
        /// Replaces the default background painting: the darkened snapshot is stretched over the
        /// client area, and nothing is drawn when there is no background image.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (this.BackgroundImage != null)
            {
                e.Graphics.DrawImage(this.BackgroundImage, this.DisplayRectangle);
            }
        }

        private void DoPaintButtons(PaintEventArgs e)
        {
            _DrawButton(Properties.Resources.button_gray_closer, _CloseButtonArea, _ButtonAlpha, e);
            _DrawButton(Properties.Resources.arrow_big_left, _LeftButtonArea, _ButtonAlpha, e);
            _DrawButton(Properties.Resources.arrow_big_right, _RightButtonArea, _ButtonAlpha, e);


        }

        /// <summary>
        /// The source rectangle is the bitmap's top-left corner at the hot area's size, drawn
        /// through image attributes that ImageHelper builds from alpha.
        /// </summary>
        private void _DrawButton(Bitmap bitmap, HotArea hotArea, float alpha, PaintEventArgs e)
        {
            var imgAttr = ImageHelper.GetAlphaImgAttributes(alpha);
            e.Graphics.DrawImage(
            bitmap,
            hotArea.Rectangle,
            0, 0,
            hotArea.Width, hotArea.Height,
            GraphicsUnit.Pixel,
            imgAttr);
        }

        /// <summary>
        /// 绘制图片
        /// </summary>
        /// <param name="e"></param>
        private void DoPaintPicture(PaintEventArgs e)
        {
            // Draws the full image when present, otherwise the small image stretched into the same
            // rectangle. With neither, only the background shows.
            if (CurrentPicture != null)
            {
                if (CurrentPicture.Image != null)
                {
                    e.Graphics.DrawImage(CurrentPicture.Image, _PictureArea.Rectangle);
                }
                else if (CurrentPicture.SmallImage != null)
                {
                    e.Graphics.DrawImage(CurrentPicture.SmallImage, _PictureArea.Rectangle);
                }
            }
        }

        KPictureList.KPicture _CurrentPicture;
        /// <summary>
        /// 当前图片
        /// </summary>
        public KPictureList.KPicture CurrentPicture
        {
            get { return _CurrentPicture; }
            set
            {
                // Setting the same picture again does nothing. A new picture goes to PictureList
                // with _SetPic as the callback and false as the last argument. _SetPic repeats
                // that call with true when it is told isBufferedImage.
                if (value != _CurrentPicture)
                {
                    _CurrentPicture = value;

                    PictureList.ResetCurrentPicture(_CurrentPicture, _SetPic, false);
                }
            }
        }
        /// <summary>
        /// Synchronized locks on the instance for the whole call, so concurrent callbacks run one
        /// at a time, and Invoke waits until the UI thread has run the body.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void _SetPic(KPictureList.KPicture picture, bool isBufferedImage)
        {
            // _SetPic is handed to PictureList as a callback, so it may run off the UI thread;
            // Invoke runs the body on the form's thread. This needs a window handle, which is why
            // the constructor calls Show() before assigning the picture. A viewer already closed
            // takes no more pictures.
            if (this.IsDisposed) return;
            this.Invoke(new Action(() =>
                {
                    // Callbacks for a picture the user has already moved past are dropped, so only
                    // the current picture resizes and recentres the view.
                    if (_CurrentPicture == picture)
                    {
                        // Restores the window that was minimized in _SetAppearance. Fitting comes
                        // before centring because centring uses the fitted size.
                        WindowState = FormWindowState.Normal;
                        this.ZoomToFit();
                        this._LocationToCenter();
                        Invalidate();
                        if (isBufferedImage)
                        {
                            this.PictureList.ResetCurrentPicture(_CurrentPicture, _SetPic, true);
                        }
                    }
                }
                ));

        }

        /// <summary>
        /// 当前图片的键值
        /// </summary>
        public string CurrentPictureKey
        {
            get
            {
                if (_CurrentPicture != null)
                    return _CurrentPicture.Key;
                return null;
            }
            set
            {
                // A null key clears the picture; any other key is looked up through PictureList's
                // indexer.
                CurrentPicture = value == null ? null : PictureList[value];
            }
        }

        /// <summary>
        /// 下一张图片
        /// </summary>
        public void NextPicture()
        {
            // Wraps around at the end: with 3 pictures, index 2 goes to 0.
            int currentIndex = PictureList.IndexOf(CurrentPicture);
            currentIndex = currentIndex == PictureList.Count - 1 ? 0 : currentIndex + 1;//到头后转到第一个。

            CurrentPicture = PictureList[currentIndex];
        }

        /// <summary>
        /// 上一张图片
        /// </summary>
        public void PrevPicture()
        {
            // Wraps around at the start: index 0 goes to Count - 1, which is 2 with 3 pictures.
            int currentIndex = PictureList.IndexOf(CurrentPicture);
            currentIndex = currentIndex == 0 ? PictureList.Count - 1 : currentIndex - 1;//到头后转到最后一个

            CurrentPicture = PictureList[currentIndex];
        }

        /// <summary>
        /// 居中
        /// </summary>
        public void _LocationToCenter()
        {
            _LocationToPoint(new Point(this.Width / 2, this.Height / 2));
        }

        /// <summary>
        /// 移到某个点
        /// </summary>
        /// <param name="point"></param>
        private void _LocationToPoint(Point point)
        {
            // Turns the centre point into the picture's top-left corner: an 800x600 area centred
            // on (960, 540) lands at (560, 240). Integer division truncates toward zero, so an odd
            // width of 801 shifts by 400.
            point.Offset(_PictureArea.Width * -1 / 2, _PictureArea.Height * -1 / 2);
            _PictureArea.Location = point;
            this.Invalidate();
        }

        /// <summary>
        /// 大小为原图比例
        /// </summary>
        public void ZoomToOneByOne()
        {
            ZoomTo(CurrentPicture.Size);
        }

        /// <summary>
        /// 大小适应窗口
        /// </summary>
        public void ZoomToFit()
        {
            // A picture that fits in both dimensions is shown 1:1 and is never enlarged. A larger
            // one is scaled to its limiting side with integer arithmetic. For example, 4000x3000
            // on a 1920x1080 form has a ratio of 1.33 against 1.78, so height limits it and the
            // size becomes 1080*4000/3000 = 1440 by 1080.
            if (CurrentPicture.Size.Width <= this.Width && CurrentPicture.Size.Height <= this.Height)
            {
                this.ZoomToOneByOne();
            }
            else if (this.Width * 1.0f / this.Height > CurrentPicture.Size.Width * 1.0f / CurrentPicture.Size.Height)//指定的区域更宽
            {
                ZoomTo(new Size(this.Height * CurrentPicture.Size.Width / CurrentPicture.Size.Height, this.Height));
            }
            else//原图更宽
            {
                ZoomTo(new Size(this.Width, this.Width * CurrentPicture.Size.Height / CurrentPicture.Size.Width));
            }
        }

        /// <summary>
        /// 设置大小
        /// </summary>
        /// <param name="size"></param>
        public void ZoomTo(Size size)
        {
            // Keeps the centre fixed by moving the corner back by half the growth: an 800x600 area
            // at (560, 240) zoomed to 880x660 moves to (520, 210).
            int left = _PictureArea.Left - (size.Width - _PictureArea.Width) / 2;
            int top = _PictureArea.Top - (size.Height - _PictureArea.Height) / 2;
            _PictureArea.Rectangle = new Rectangle(new Point(left, top), size);
            Invalidate();
        }

        /// <summary>
        /// 设置移动事件
        /// </summary>
        private void _SetMoveEvents()
        {
            // The drag state lives in these captured locals, shared by the three handlers below.
            // The start positions are screen coordinates from Control.MousePosition.
            bool down = false;
            Point startMouseLocation = Point.Empty;
            Point startPicLocation = Point.Empty;
            _PictureArea.MouseDown += area =>
                {
                    down = true;
                    startMouseLocation = Control.MousePosition;
                    startPicLocation = _PictureArea.Location;
                };
            _PictureArea.MouseUp += area =>
            {
                down = false;
            };
            // Attached to the form, so dragging continues when the pointer leaves the picture. The
            // new location is the start location plus the mouse's movement since the press.
            this.MouseMove += (sender, e) =>
            {
                if (down)
                {
                    _PictureArea.Location = new Point(
                                startPicLocation.X + Control.MousePosition.X - startMouseLocation.X,
                                startPicLocation.Y + Control.MousePosition.Y - startMouseLocation.Y
                            );

                    Invalidate();
                }
            };
        }

        private void btPrev_Click(object sender, EventArgs e)
        {
            PrevPicture();
        }

        private void btNext_Click(object sender, EventArgs e)
        {
            NextPicture();
        }

        private void btSize_Click(object sender, EventArgs e)
        {
            // Toggles the size: at 1:1 it fits the picture to the form, otherwise it returns to
            // 1:1.
            if (_PictureArea.Size == CurrentPicture.Size)
            {
                ZoomToFit();
            }
            else
            {
                ZoomToOneByOne();
            }
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
