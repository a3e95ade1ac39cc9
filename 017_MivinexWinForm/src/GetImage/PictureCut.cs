/*
 * Captures the primary screen into a bitmap when constructed, shows it as the form's background,
 * and lets the user drag a rectangle over it with the left button, then double-click inside that
 * rectangle to save the covered pixels as a JPEG. Two flags carry state between the mouse
 * handlers. isDraw is true from a left press until its release, and isOption is true once a drag
 * has drawn an outline, until a right click cancels it. Every outline redraw first paints the
 * whole screenshot back to erase the previous one. Whether the pointer is inside the finished
 * rectangle is kept only as the cursor shape, which the double-click handler tests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace GetImage
{
    /// <summary>
    /// 一个窗体上的截图实现效果
    /// </summary>
    public class PictureCut : System.Windows.Forms.Form
    {
        #region 字段
        /// <summary>
        /// Start point is set on mouse down and size on mouse up; a drag up or left is turned
        /// into the same rectangle with positive width and height.
        /// </summary>
        private System.Drawing.Rectangle imgRect = new Rectangle();//截取的区域范围
        private System.Drawing.Image screenImg;//屏幕的图像
        private System.Drawing.Graphics g;
        private System.Drawing.Pen pen = new Pen(Color.Black, 1);//画笔
        private bool isDraw;//是否绘制矩形
        private bool isOption;//是否对矩形区域进行操作
        #endregion

        #region 初始化方法
        public PictureCut()
        {
            InitializeComponent();
            // 截取整个主屏幕作为窗体背景，并挂上鼠标与加载事件
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            // The bitmap is the size of the primary screen, and CopyFromScreen copies from that
            // screen's top-left corner to the bitmap origin, so bitmap pixel (x, y) is the screen
            // pixel at the primary bounds' location plus (x, y).
            this.screenImg = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics sg = Graphics.FromImage(this.screenImg))
                sg.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            this.Load += GetScreenImgForm_Load;
            this.MouseDown += GetScreenImgForm_MouseDown;
            this.MouseMove += GetScreenImgForm_MouseMove;
            this.MouseUp += GetScreenImgForm_MouseUp;
            this.MouseDoubleClick += GetScreenImgForm_MouseDoubleClick;
            // This Graphics draws straight onto the form's surface and what it draws is not kept,
            // so a repaint of the form shows only the background image.
            this.g = this.CreateGraphics();
        }
        #endregion

        #region 绘制截图窗体

        /// <summary>
        /// 窗体加载时调用的事件方法
        /// </summary>
        private void GetScreenImgForm_Load(object sender, System.EventArgs e)
        {
            // The background image is drawn from the client origin, so the client coordinates
            // stored in imgRect address the same pixels of screenImg that the double-click handler
            // clones.
            this.Size = new System.Drawing.Size(this.screenImg.Width, this.screenImg.Height);
            this.BackgroundImage = this.screenImg;//将屏幕图像设置为该窗口的背景图像
        }

        /// <summary>
        /// 鼠标单击时发生的事件方法
        /// </summary>
        private void GetScreenImgForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right && this.isOption == false)//鼠标右击而且未选定区域时，关闭该窗口
            {
                this.Close();
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && this.isOption == true)//鼠标右击而且已经选定了区域时，取消选定区域后的操作
            {
                //把图片区域重新设置回未操作的状态
                g.DrawImage(this.screenImg, new Point(0, 0));
                // Clearing isOption lets the next left press start a new rectangle; imgRect keeps
                // its old values until then.
                this.isOption = false;
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left && this.isOption == true && this.isDraw == true)//绘制矩形完毕
            {
                this.isDraw = false;
                // Example: a press at (300, 200) and a release at (100, 50) give width -200 and
                // height -150; FromLTRB then takes the smaller and larger edges, yielding the
                // rectangle at (100, 50) of size 200 x 150.
                this.imgRect.Width = e.X - this.imgRect.X;
                this.imgRect.Height = e.Y - this.imgRect.Y;
                this.imgRect = Rectangle.FromLTRB(Math.Min(imgRect.Left, imgRect.Right), Math.Min(imgRect.Top, imgRect.Bottom), Math.Max(imgRect.Left, imgRect.Right), Math.Max(imgRect.Top, imgRect.Bottom));
            }
        }

        /// <summary>
        /// 在鼠标左键按下的时候发生的事件方法
        /// </summary>
        private void GetScreenImgForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)//只处理鼠标左键
            {
                return;
            }
            if (this.isOption == true)//确保此时不是操作截图区域
            {
                return;
            }
            //记录矩形起点位置
            this.imgRect.X = e.X;
            this.imgRect.Y = e.Y;
            this.isDraw = true;
        }

        /// <summary>
        /// 在鼠标移动时发生的事件方法
        /// </summary>
        private void GetScreenImgForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            //当鼠标左键按下，而且不是操作剪切范围时，绘制矩形
            if (this.isDraw == true)
            {
                g.DrawImage(this.screenImg, new Point(0, 0));
                // MouseUp finalizes the rectangle only after this flag is set, so a press and
                // release with no movement in between does not finish a selection.
                this.isOption = true;//绘制矩形过程中进入操作状态
                //确定矩形四个角点的位置
            Point p1 = new Point(this.imgRect.X, this.imgRect.Y);
                Point p2 = new Point(e.X, this.imgRect.Y);
                Point p3 = new Point(this.imgRect.X, e.Y);
                // The four lines join the press point and the pointer through the two other
                // corners in order, giving a closed rectangle in any drag direction.
                Point p4 = new Point(e.X, e.Y);
                //绘制直线
                g.DrawLine(this.pen, p1, p2);
                g.DrawLine(this.pen, p2, p4);
                g.DrawLine(this.pen, p4, p3);
                g.DrawLine(this.pen, p3, p1);
            }
            else//此时是进入对已经剪切得出的区域的操作
            {
                int top = this.imgRect.Y;
                int bottom = this.imgRect.Y + this.imgRect.Height;
                int left = this.imgRect.X;
                int right = this.imgRect.X + this.imgRect.Width;
                //将鼠标光标设置为方向箭头样式
                if (e.X > left && e.X < right && e.Y > top && e.Y < bottom)
                {
                    this.Cursor = Cursors.SizeAll;
                }
                else
                {
                    this.Cursor = Cursors.Cross;
                }
            }
        }
        #endregion

        #region 双击鼠标，另存

        /// <summary>
        /// 双击鼠标判断光标是否在区域内，如果在则弹出保存文件对话框
        /// </summary>
        private void GetScreenImgForm_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                //鼠标双击的时候是不是在区域内，在则把区域内的图片保存
                if (this.Cursor == Cursors.SizeAll)
                {
                    Bitmap screenImg = new Bitmap(this.screenImg);//复制屏幕图像
                    // Any exception from cloning, the dialog or saving is caught below and its
                    // message shown.
                    Bitmap cutImg = screenImg.Clone(this.imgRect, PixelFormat.Undefined);//截取选定区域
                    SaveFileDialog sfDialog = new SaveFileDialog();
                    sfDialog.Filter = "(*.jpg)|*.jpg";
                    // Cancelling leaves the form open with the selection in place; only a
                    // completed save closes it.
                    if (sfDialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    // The file name comes from the dialog, which offers only .jpg.
                    cutImg.Save(sfDialog.FileName, ImageFormat.Jpeg);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Form窗口设计

        /// <summary>
        /// The ClientSize set here does not last, because the Load handler resizes the form to the
        /// screenshot.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PictureCut
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "PictureCut";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
