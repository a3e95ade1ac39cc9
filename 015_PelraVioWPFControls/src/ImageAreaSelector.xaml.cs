/*
 * Shows an image and lets the user drag a fixed-ratio selection rectangle over it, then crops the
 * rotated source file to that area. The selection is drawn by sizing the three columns and three
 * rows of a grid, so that the middle cell matches the rectangle. The three mouse handlers from
 * _BindMouseDrag share closure state: the pressed flag, the grabbed handle, and the rectangle and
 * pointer position at press. A press on a corner anchors the opposite corner and resizes through
 * _ChangeSelectArea, and a press inside moves the rectangle. Every selection coordinate is in
 * control space, inside ImageRectangle, so an image must be loaded before the control is laid out
 * or dragged.
 */
using Mivinex.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Windows.Media;
using PelraVio.WPFControls._Lib.Helper;


namespace PelraVio.WPFControls
{
    /// <summary>
    /// ImageAreaSelector.xaml 的交互逻辑
    /// </summary>
    public partial class ImageAreaSelector : UserControl
    {
        /// <summary>
        /// Wires the mouse handlers once. The default selection waits for Loaded because
        /// ActualWidth and ActualHeight are zero before layout.
        /// </summary>
        public ImageAreaSelector()
        {
            InitializeComponent();
            this._BindMouseDrag();
            this.Loaded += ImageAreaSelector_Loaded;
        }

        void ImageAreaSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // The default selection is a square a third of the control's height, set at the
            // image's top-left regardless of SelectorRatio. For example, ActualHeight 300 gives a
            // 100 by 100 selection.
            int size = Convert.ToInt32( this.ActualHeight / 3 );
            this.CurrentSelectedRect = new Mivinex.Drawing.DoubleRectangle( this.ImageRectangle.Left, this.ImageRectangle.Top, size, size );
        }

        /// <summary>
        /// 图片文件路径
        /// </summary>
        private string imageSorcePath { get; set; }

        /// <summary>
        /// Written both by the CurrentSelectedRect setter and by _SetSelectedRect, so both paths
        /// leave it equal to the last rectangle applied.
        /// </summary>
        private DoubleRectangle _CurrentSelectedRect;

        public Mivinex.Drawing.DoubleRectangle CurrentSelectedRect
        {
            get
            {
                return _CurrentSelectedRect;
            }
            set
            {
                // The grid is resized before the value is stored, so the visible frame and the
                // stored rectangle change together.
                _SetSelectedRect( value );
                _CurrentSelectedRect = value;
            }
        }


        public string ImageSorcePath
        {
            get
            {
                return this.imageSorcePath;
            }
            set
            {
                // The path is kept because GetCropImage reopens the file from it. The brush only
                // holds a rotated preview converted to a WPF ImageSource.
                this.imageSorcePath = value;
                try
                {
                    ImageSource = _Lib.Helper.ImageHelper.GetImageSource(Mivinex.Drawing.ImageHelper.RotateImage(value));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        public ImageSource ImageSource
        {
            get
            {
                // Proxies the brush. Setting this directly does not change the path, and
                // GetCropImage still crops from the path.
                return ImageBrush1.ImageSource;
            }
            set
            {
                ImageBrush1.ImageSource = value;
            }
        } 



        /// <summary>
        /// 效果与 Mivinex.Drawing.ImageHelper 中的方法是一样的，只是操作对象是  System.Windows.Media.ImageSource
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private System.Windows.Media.ImageSource RotateImageSource(ImageSource value)
        {
            // Round-trips through System.Drawing so the Mivinex rotation can be applied. The
            // rotation call's return value is not used, and the result is built from img.
            System.Drawing.Bitmap img = BitmapFromSource((System.Windows.Media.Imaging.BitmapSource)value);
            Mivinex.Drawing.ImageHelper.RotateImage(img);
            return _Lib.Helper.ImageHelper.GetImageSource(img);
        }

        /// <summary>
        /// Width divided by height for corner drags: 1.0 keeps a square and 2.0 keeps width twice
        /// the height. _ChangeSelectArea divides by it, so it must be nonzero.
        /// </summary>
        private double _SelectorRatio = 1.0;

        /// <summary>
        /// 选择器codes
        /// <param name="ratio">ratio=width/height</param>
        /// </summary>
        public double SelectorRatio
        {
            get
            {
                return _SelectorRatio;
            }
            set
            {
                _SelectorRatio = value;
            }
        }




        /// <summary>
        /// 图片框中的图片,在控件尺寸中的rect
        /// </summary>
        public DoubleRectangle ImageRectangle
        {
            get
            {
                // The image's rectangle inside the control, computed from the brush image size and
                // the control's actual size. Dragging and cropping both measure against it.
                return Mivinex.Drawing.ImageHelper.GetThumbnailRectangle(
                    ImageBrush1.ImageSource.Width, ImageBrush1.ImageSource.Height
                    , this.ActualWidth
                    , this.ActualHeight);
            }
        }


        public System.Drawing.Image CropImage
        {
            get
            {
                return this.GetCropImage();
            }
        }



        /// <summary>
        /// 获取已经被剪切的图片。Position.XLeft YTop 为0,最大不超过图片宽高
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Image GetCropImage()
        {

            // Both rectangles are read before the file is opened, in the control's coordinate
            // space.
            DoubleRectangle imgRect = this.ImageRectangle;
            DoubleRectangle selRect = this.CurrentSelectedRect;


            using (System.Drawing.Image img = System.Drawing.Image.FromFile(this.imageSorcePath))
            {
                //对原图图片进行旋转
                Mivinex.Drawing.ImageHelper.RotateImage(img);
                //图片mini与原图片比例
                double ratio = img.Width / imgRect.Width;
                //对图片 rect进行 ratio 比例计算
                DoubleRectangle newrect = new DoubleRectangle()
                {
                    Top = (selRect.Top - imgRect.Top) * ratio,
                    Left = (selRect.Left - imgRect.Left) * ratio,
                    Width = selRect.Width * ratio,
                    Height = selRect.Height * ratio
                };

                // The crop is returned from inside the using block, so img is disposed after
                // CropImage has run.
                return Mivinex.Drawing.ImageHelper.CropImage(img, newrect);
            }

        }




        /// <summary>
        /// 将BitmapSource（Image.BmpBitmapEncoder.Encoder.BitmapSource） 转换成System.Drawing.Bitmap
        /// </summary>
        /// <param name="bitmapsource"></param>
        /// <returns></returns>
        private System.Drawing.Bitmap BitmapFromSource(System.Windows.Media.Imaging.BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // Encodes the WPF bitmap as BMP into memory and builds a GDI+ Bitmap from that
                // stream.
                System.Windows.Media.Imaging.BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
                enc.Save(stream);
                bitmap = new System.Drawing.Bitmap(stream);
            }
            return bitmap;
        }










        /// <summary>
                /// 根据鼠标选择执行绑定事件
                /// </summary>
        private void _BindMouseDrag()
        {

            // Locals captured by all three lambdas below, and they act as the drag state machine.
            bool isDown = false;


            // The handle name found at press. It stays null when the press misses the rectangle
            // and its corners, and then moves do nothing.
            string overedHandle = null;

            Point startMPoint = new Point();

            DoubleRectangle startRect = default(DoubleRectangle);



            this.MouseDown += (sender, e) =>
            {

                isDown = true;
                overedHandle = this._GetOveredHandle(e);

                // Snapshots taken at press, so each move is computed from the press origin rather
                // than from accumulated deltas.
                startRect = this.CurrentSelectedRect;
                startMPoint = e.GetPosition(this);
                // Capturing keeps MouseMove and MouseUp arriving when the pointer leaves the
                // control mid-drag.
                this.CaptureMouse();


            };

            this.MouseMove += (sender, e) =>
            {
                if (isDown && overedHandle != null)
                {
                    //拖动
                    this._DragDraw(e, overedHandle, startRect, startMPoint);
                }
                // The cursor only updates while no button is held, so it keeps the drag shape
                // during a drag.
                if (!isDown)
                {
                    //改变光标
                    this._ChangeCursor(e);
                }
            };


            this.MouseUp += (sender, e) =>
            {
                isDown = false;
                overedHandle = null;

                // Clears the snapshot so the next press starts fresh.
                startRect = default(DoubleRectangle);
                startMPoint = new Point();
                this.ReleaseMouseCapture();

            };


        }








        /// <summary>
        /// 获取鼠标位置处的手柄，
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private string _GetOveredHandle(MouseEventArgs e)
        {
            Point pos = e.GetPosition(this);

            // Corners are tested before the interior, so a press near a corner resizes rather than
            // moves. Handles reach half their size outside the rectangle, so they can be grabbed
            // just beyond its edge.
            var lt = this._GetHandleRect(CurrentSelectedRect.Left, CurrentSelectedRect.Top);//左上角
            if (lt.IsContain(pos.X, pos.Y))
            {
                return "left-top";
            }

            var rt = this._GetHandleRect(CurrentSelectedRect.Left + CurrentSelectedRect.Width, CurrentSelectedRect.Top);//右上角
            if (rt.IsContain(pos.X, pos.Y))
            {
                return "right-top";
            }

            var lb = this._GetHandleRect(CurrentSelectedRect.Left, CurrentSelectedRect.Top + CurrentSelectedRect.Height);//左下角
            if (lb.IsContain(pos.X, pos.Y))
            {
                return "left-bottom";
            }

            var rb = this._GetHandleRect(CurrentSelectedRect.Left + CurrentSelectedRect.Width, CurrentSelectedRect.Top + CurrentSelectedRect.Height);//右下角
            if (rb.IsContain(pos.X, pos.Y))
            {
                return "right-bottom";
            }

            if (CurrentSelectedRect.IsContain(pos.X, pos.Y))
            {
                return "inner";
            }

            // Null means the pointer is over neither a handle nor the selection.
            return null;

        }



        /// <summary>
        /// 手柄的宽度和高度为10像素
        /// </summary>
        private double handleWidth = 10;

        private double handleHeight = 10;

        /// <summary>
        /// Builds a handle square centred on the given point. For example, the point (100,50) gives
        /// the rectangle (95,45,10,10).
        /// </summary>
        private DoubleRectangle _GetHandleRect(double p1, double p2)
        {
            return new DoubleRectangle(p1 - this.handleWidth / 2, p2 - this.handleHeight / 2, handleWidth, handleHeight);
        }


        /// <summary>
        /// 当设定需要选择的矩形时候
        /// 设置frame区域的可见区域
        /// </summary>
        /// <param name="rect"></param>
        private void _SetSelectedRect(DoubleRectangle rect)
        {

            //设置 columns
            this.column1.Width = new GridLength(Convert.ToInt32(rect.Left), GridUnitType.Pixel);
            // Columns are the left margin, the selection width and the remainder. For example,
            // ActualWidth 500, Left 100 and Width 200 give 100/200/200. Each part is rounded
            // separately, and the remainder must not be negative, because GridLength rejects
            // negative sizes.
            this.column2.Width = new GridLength(Convert.ToInt32(rect.Width), GridUnitType.Pixel);
            this.column3.Width = new GridLength(Convert.ToInt32(this.ActualWidth) - Convert.ToInt32(rect.Width) - Convert.ToInt32(rect.Left), GridUnitType.Pixel);

            //设置 Rows
            this.row1.Height = new GridLength(Convert.ToInt32(rect.Top), GridUnitType.Pixel);
            this.row2.Height = new GridLength(Convert.ToInt32(rect.Height), GridUnitType.Pixel);
            // The rows follow the same scheme vertically: top margin, selection height and
            // remaining height.
            this.row3.Height = new GridLength(Convert.ToInt32(this.ActualHeight) - Convert.ToInt32(rect.Height) - Convert.ToInt32(rect.Top), GridUnitType.Pixel);


            // Stores the rectangle here too, so the grid and the field stay in step even if this
            // method is called alone.
            this._CurrentSelectedRect = rect;
        }








        private void _ChangeCursor(MouseEventArgs e)
        {
            // Maps the handle under the pointer to a cursor. Opposite corners share a diagonal:
            // NWSE for left-top and right-bottom, NESW for the other two.
            string handle = _GetOveredHandle(e);
            if (handle != null)
            {
                switch (handle)
                {
                    case "left-top":
                        _SetCursor(Cursors.SizeNWSE);
                        break;
                    case "right-top":
                        _SetCursor(Cursors.SizeNESW);
                        break;
                    case "left-bottom":
                        _SetCursor(Cursors.SizeNESW);
                        break;
                    case "right-bottom":
                        _SetCursor(Cursors.SizeNWSE);
                        break;
                    case "inner":
                        _SetCursor(Cursors.SizeAll);
                        break;
                    default:
                        // Only reached for a name outside the five that _GetOveredHandle returns.
                        throw new Exception("没有这个手柄");

                }


            }
            else
            {
                _SetCursor(Cursors.Arrow);
            }

        }





        /// <summary>
        /// 设置用户光标
        /// </summary>
        /// <param name="cursor"></param>
        private void _SetCursor(Cursor cursor)
        {
            // Only assigns when the cursor differs, so mouse moves don't reset it repeatedly.
            if (this.Cursor != cursor)
            {
                this.Cursor = cursor;
            }
        }







        /// <summary>
        /// 拖动绘图
        /// </summary>
        private void _DragDraw(MouseEventArgs e, string overedHandle, DoubleRectangle startRect, Point startMPoint)
        {
            Point pos = e.GetPosition(this);
            switch (overedHandle)
            {
                case "left-top":
                    // Each corner drag anchors the opposite corner of the rectangle captured at
                    // press and lets the pointer set the moving corner.
                    _ChangeSelectArea(startRect.Left + startRect.Width, startRect.Top + startRect.Height, pos);
                    break;
                case "right-top":
                    _ChangeSelectArea(startRect.Left, startRect.Top + startRect.Height, pos);
                    break;
                case "left-bottom":
                    _ChangeSelectArea(startRect.Left + startRect.Width, startRect.Top, pos);
                    break;
                case "right-bottom":
                    _ChangeSelectArea(startRect.Left, startRect.Top, pos);
                    break;
                case "inner":


                    // The new top-left is the start position plus the pointer's movement since the
                    // press.
                    double x = startRect.Left + pos.X - startMPoint.X;
                    double y = startRect.Top + pos.Y - startMPoint.Y;


                    // Clamps so the moved rectangle stays inside the image. For example, with the
                    // image left at 50, a width of 400 and a selection width of 100, x is held to
                    // the range 50 to 350.
                    if (x <= this.ImageRectangle.Left)
                    {
                        x = this.ImageRectangle.Left;
                    }
                    else if (x >= this.ImageRectangle.Left + this.ImageRectangle.Width - startRect.Width)
                    {
                        x = this.ImageRectangle.Left + this.ImageRectangle.Width - startRect.Width;
                    }
                    if (y <= this.ImageRectangle.Top)
                    {
                        y = this.ImageRectangle.Top;
                    }
                    else if (y >= this.ImageRectangle.Top + this.ImageRectangle.Height - startRect.Height)
                    {
                        y = this.ImageRectangle.Top + this.ImageRectangle.Height - startRect.Height;
                    }
                    // If the selection is larger than the image on an axis, the clamps cannot fit
                    // it, and this check leaves the selection unchanged.
                    if (this.ImageRectangle.IsContain(x, y) && this.ImageRectangle.IsContain(x + startRect.Width, y + startRect.Height))
                    {
                        this.CurrentSelectedRect = new DoubleRectangle(x, y, startRect.Width, startRect.Height);
                    }
                    break;
                default:
                    throw new Exception("没有这个手柄");

            }
        }





        /// <summary>
        /// 根据x,y坐标，mx,my坐标重绘区域
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="mx"></param>
        /// <param name="my"></param>
        private void _ChangeSelectArea(double x, double y, double mx, double my)
        {
            // Width covers whichever pointer distance is larger once the vertical distance is
            // scaled by the ratio, so the box reaches the pointer while keeping the ratio. For
            // example, with anchor (100,100), pointer (250,160) and ratio 1.5: 150 beats
            // 60*1.5=90, so width is 150 and height is 100.
            double width = Math.Max(Math.Abs(my - y) * this.SelectorRatio, Math.Abs(mx - x));
            double height = width / this.SelectorRatio;

            // The far corner goes toward the pointer's side of the anchor, which lets a drag cross
            // over the anchor and flip direction.
            double x2 = x > mx ? x - width : x + width;
            double y2 = y > my ? y - height : y + height;

            // Only the far corner is tested, since the anchor came from a selection already inside
            // the image. When the far corner falls outside, the previous selection stays.
            if (!this.ImageRectangle.IsContain(x2, y2))
            {
                return;
            }

            // Converts the anchor and far corner into a top-left origin, whichever direction the
            // drag went.
            double left = x < x2 ? x : x2;
            double top = y < y2 ? y : y2;

            this.CurrentSelectedRect = new DoubleRectangle(left, top, width, height);




        }

        private double _GetX(double x0, double y0, double x, double y, double y1)
        {
            return (x * y0 - x0 * y - y1 * x0 + y1 * x) / (y0 - y);
        }

        private double _GetY(double x0, double y0, double x, double y, double x1)
        {
            return (x * y0 - x0 * y - x1 * y + x1 * y0) / (x - x0);
        }


        private void _ChangeSelectArea(double x, double y, Point mpos)
        {
            // Unpacks the pointer position for the coordinate overload.
            _ChangeSelectArea(x, y, mpos.X, mpos.Y);
        }



    }
}
