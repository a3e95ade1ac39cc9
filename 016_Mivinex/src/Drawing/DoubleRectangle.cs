/*
 * Value types for rectangles and sizes measured in doubles. DoubleRectangle tests whether a point
 * or a single coordinate falls within its edges, and it counts the edges as inside.
 */
namespace Mivinex.Drawing
{
    public struct DoubleRectangle
    {
        /// <summary>
        /// 顶部
        /// </summary>
        public double Top;
        /// <summary>
        /// 左
        /// </summary>
        public double Left;
        /// <summary>
        /// 宽度
        /// </summary>
        public double Width;
        /// <summary>
        /// 高度
        /// </summary>
        public double Height;

        /// <summary>
        /// Arguments come left first, then top, which is not the field order.
        /// </summary>
        public DoubleRectangle(double left,double top,double width,double height)
        {
            this.Top = top;
            this.Left = left;
            this.Width = width;
            this.Height = height;
        }
        public bool IsContain(double x, double y)
        {
            // Top is the smaller y, so y grows downward, and a rectangle (0, 0, 10, 5) contains
            // (10, 5). A negative width or height contains no point.
            return (Top <= y && Top + Height >= y && Left <= x && Left + Width >= x);
        }
        public bool IsContainY(double y)
        {
            return(Top <= y && Top + Height >= y);
        }
        public bool IsContainX(double x)
        {
            return (Left <= x && Left + Width >= x);
        }
    }
    public struct DoubleSize
    {
        /// <summary>
        /// 宽度
        /// </summary>
        public double Width;
        /// <summary>
        /// 高度
        /// </summary>
        public double Height;
        public DoubleSize(double w, double h)
        {
            this.Width = w;
            this.Height = h;
        }
    }
}
