/*
 * Static WinForms helpers that reshape and decorate controls. SetBorder paints rectangles around
 * controls from a paint handler, and SetWindowCorner clips a control to a polygon region and keeps
 * it in step with later resizes. Several methods build GraphicsPath outlines from point lists or
 * arcs, and SetShadow turns on the Win32 drop-shadow class style through user32 calls. The path
 * builders read only Width and Height, so each path starts at (0,0), and callers turn it into a
 * Region; SetWindowCorner does this with RoundedRectPath1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Mivinex.WinForm
{
    public class ControlHelper
    {
        /// <summary>
        /// Win32 window-class style bit that asks the system to draw a drop shadow under windows of
        /// the class.
        /// </summary>
        private const int CS_DropSHADOW = 0x00020000; 
        /// <summary>
        /// Index passed to GetClassLong and SetClassLong to select the class style value.
        /// </summary>
        private const int GCL_STYLE = (-26);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int SetClassLong(IntPtr hwnd, int nIndex, int dwNewLong);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetClassLong(IntPtr hwnd, int nIndex);
        /// <summary>
        /// 给组件加边框。
        /// </summary>
        /// <param name="e"></param>
        /// <param name="color">边框颜色</param>
        /// <param name="width">边框宽度</param>
        /// <param name="controls">需要加边框的控件，边框会加在控件外面1px的位置。</param>
        public static void SetBorder(PaintEventArgs e, Color color, int width, params Control[] controls)
        {
            // Control coordinates (Left, Top) are relative to the parent, so e must come from the
            // parent's Paint event. With no controls passed, nothing is drawn.
            foreach (var item in controls)
            {
                var control = item as TextBox;
                if (control != null)
                {
                    // The TextBox's own border is removed so that only the painted rectangle
                    // frames it.
                    if (control.BorderStyle != BorderStyle.None)
                    {
                        control.BorderStyle = BorderStyle.None;
                    }
                }
                
                //绘狂条纹
                using (Pen p = new Pen(color, width))
                {
                    // The rectangle starts 1px outside the control; for a control at (10,20) sized
                    // 100x30 it is drawn at (9,19) with size 102x32.
                    e.Graphics.DrawRectangle(p, item.Left - 1, item.Top - 1, item.Width + 2, item.Height + 2);
                }
            }
        }

        /// <summary>
        /// 设置窗口圆角
        /// </summary>
        /// <param name="control"></param>
        /// <param name="radius"></param>
        public static void SetWindowCorner(Control control, int radius = 5, bool bindEvent = true)
        {
            // A maximized form gets a plain rectangular region covering its full size, so no
            // corner is cut.
            if (control is Form && (control as Form).WindowState == FormWindowState.Maximized)
            {
                control.Region = new Region(new Rectangle(new Point(0, 0), control.Bounds.Size));
                return;
            }

            // The outline comes from RoundedRectPath1, so radius only travels on to the Resize
            // handler and does not shape the path.
            var path = ControlHelper.RoundedRectPath1(control);

            control.Region = new Region(path);

            if (bindEvent)
            {
                // The handler passes bindEvent false, so the call made on each resize rebuilds the
                // region without adding another handler. Each outside call with bindEvent true
                // still adds one handler.
                control.Resize += (sender, e) => { ControlHelper.SetWindowCorner(control, radius, false); };
            }
        }

        private static System.Drawing.Drawing2D.GraphicsPath GetRoundedRectPath(Rectangle rect, int radius)
        {
            // Each corner arc is drawn inside a square whose side equals radius. For rect
            // (0,0,100,50) and radius 10, the squares sit at (0,0), (90,0), (90,40) and (0,40).
            int diameter = radius;  //角为半圆
            Rectangle arcRect = new Rectangle(rect.Location, new Size(diameter, diameter));
            GraphicsPath path = new GraphicsPath();

            // 左上
            path.AddArc(arcRect, 180, 90);

            // 右上
            arcRect.X = rect.Right - diameter;
            path.AddArc(arcRect, 270, 90);

            // 右下
            arcRect.Y = rect.Bottom - diameter;
            path.AddArc(arcRect, 0, 90);

            // 左下
            arcRect.X = rect.Left;
            path.AddArc(arcRect, 90, 90);

            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// 凸边1px圆角
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static GraphicsPath RoundedRectPath1(Control control)
        {
            // The polygon cuts one pixel off the top-left and top-right corners and leaves the
            // bottom corners square. For a 100x40 control the points are
            // (0,1),(1,1),(1,0),(99,0),(99,1),(100,1),(100,40),(0,40).
            List<Point> pointList = new List<Point>();
            int width = control.Width;
            int height = control.Height;

            pointList.Add(new Point(0, 1));
            pointList.Add(new Point(1, 1));
            pointList.Add(new Point(1, 0));

            pointList.Add(new Point(width - 1, 0));
            pointList.Add(new Point(width - 1, 1));
            pointList.Add(new Point(width, 1));

            pointList.Add(new Point(width, height));
            pointList.Add(new Point(0, height));

            var p = new GraphicsPath();
            p.AddPolygon(pointList.ToArray());
            return p;
        }

        /// <summary>
        /// 凸边1px圆角加阴影，阴影显示在右边和下边。
        /// </summary>
        /// <param name="control"></param>
        public static GraphicsPath RoundedRectPath1Shadow(Control control)
        {
            // The shadow strip is 5px wide on the right and 7px high at the bottom. The region
            // excludes a notch of that size at the top-right and at the bottom-left, so the strip
            // appears offset down and to the right.
            int shadowWidth = 5;
            int shadowHeight = 7;

            List<Point> pointList = new List<Point>();
            int width = control.Width;
            int height = control.Height;

            pointList.Add(new Point(0, 1));
            pointList.Add(new Point(1, 1));
            pointList.Add(new Point(1, 0));

            // For a 100x60 control, the top edge stops at x=95 and drops to y=7. It then steps out
            // to (99,7),(99,8),(100,8), runs down to (100,60), along to (5,60), up to (5,53) and
            // out to (0,53).
            pointList.Add(new Point(width - 1 - shadowWidth, 0));
            pointList.Add(new Point(width - 1 - shadowWidth, 1));
            pointList.Add(new Point(width - shadowWidth, 1));

            pointList.Add(new Point(width - shadowWidth, shadowHeight));
            pointList.Add(new Point(width - 1, shadowHeight));
            pointList.Add(new Point(width - 1, shadowHeight + 1));
            pointList.Add(new Point(width, shadowHeight + 1));

            pointList.Add(new Point(width, height));
            pointList.Add(new Point(shadowWidth, height));
            pointList.Add(new Point(shadowWidth, height - shadowHeight));
            pointList.Add(new Point(0, height - shadowHeight));

            var p = new GraphicsPath();
            p.AddPolygon(pointList.ToArray());
            return p;
        }


        /// <summary>
        /// 未成功
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static GraphicsPath RoundedRectPath5(Control control)
        {
            List<Point> pointList = new List<Point>();
            int width = control.Width;
            int height = control.Height;
            // Each top corner is cut as a staircase: x offsets 0,1,2,3,5 pair with y values
            // 5,3,2,1,0, which approximates a 5px curve. The bottom corners stay square.
            pointList.Add(new Point(0, 5));
            pointList.Add(new Point(1, 5));
            pointList.Add(new Point(1, 3));
            pointList.Add(new Point(2, 3));
            pointList.Add(new Point(2, 2));
            pointList.Add(new Point(3, 2));
            pointList.Add(new Point(3, 1));
            pointList.Add(new Point(5, 1));
            pointList.Add(new Point(5, 0));

            pointList.Add(new Point(width - 5, 0));
            pointList.Add(new Point(width - 5, 1));
            pointList.Add(new Point(width - 3, 1));
            pointList.Add(new Point(width - 3, 2));
            pointList.Add(new Point(width - 2, 2));
            pointList.Add(new Point(width - 2, 3));
            pointList.Add(new Point(width - 1, 3));
            pointList.Add(new Point(width - 1, 5));
            pointList.Add(new Point(width, 5));

            pointList.Add(new Point(width, height));
            pointList.Add(new Point(0, height));
            var points = pointList.ToArray();
            var p = new GraphicsPath();
            p.AddPolygon(points);
            return p;
        }

        public static void SetShadow(Form form) 
        { 
            // The style is read, the shadow bit is ORed in and written back. This changes the
            // window class, so every window sharing that class is affected. Reading form.Handle
            // creates the handle if it does not exist yet.
            SetClassLong(form.Handle, GCL_STYLE, GetClassLong(form.Handle, GCL_STYLE) | CS_DropSHADOW); 
        }
    }
}
