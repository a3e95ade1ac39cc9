/*
 * HotArea makes a rectangle inside a parent control act as its own mouse target. The constructor
 * subscribes to five of the parent's mouse events. Each handler reads the current cursor position,
 * converts it to the parent's client coordinates, tests it against Rectangle, and raises the
 * matching HotArea event with this instance as its argument. The _IsMouseDown and _IsMouseOver
 * flags carry state between events: they turn press and release into clicks, and moves into enter
 * and leave transitions. Until Dispose is called, the parent's event delegates keep this instance
 * reachable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivinex.WinForm {
    public class HotArea : IDisposable {
        /// <summary>
        /// Rectangle is a struct, so the other area's bounds are copied here, and later changes to
        /// that area do not affect this one.
        /// </summary>
        public HotArea(Control parent, HotArea area, Object tag)
            : this(parent, area.Rectangle, tag) { }
        public HotArea(Control parent, HotArea area)
            : this(parent, area.Rectangle, null) { }
        public HotArea(Control parent, Rectangle rectangle)
            : this(parent, rectangle, null) { }
        /// <summary>
        /// Every overload ends here. A null parent throws on the first subscription. Each instance
        /// adds five handlers to the parent, which Dispose removes.
        /// </summary>
        public HotArea(Control parent, Rectangle rectangle, Object tag) {
            Parent = parent;
            Rectangle = rectangle;
            Tag = tag;
            Parent.MouseDown += new MouseEventHandler(Parent_MouseDown);
            Parent.MouseUp += new MouseEventHandler(Parent_MouseUp);
            Parent.MouseMove += new MouseEventHandler(Parent_MouseMove);
            Parent.DoubleClick += new EventHandler(Parent_DoubleClick);
            Parent.MouseLeave += new EventHandler(Parent_MouseLeave);
        }

        #region Properties

        public bool IsMouseOver { get { return _IsMouseOver; } }

        public bool IsMouseDown { get { return _IsMouseDown; } }

        public Control Parent { get; private set; }

        /// <summary>
        /// Holds client coordinates of Parent, since every hit test compares it with a point passed
        /// through PointToClient.
        /// </summary>
        public Rectangle Rectangle { get; set; }

        public Object Tag { get; set; }

        #endregion

        #region Events

        public delegate void HotAreaClickHandler(HotArea hotArea);

        public event HotAreaClickHandler MouseClick;

        public event HotAreaClickHandler MouseDown;

        public event HotAreaClickHandler MouseUp;

        public event HotAreaClickHandler MouseMove;

        public event HotAreaClickHandler DoubleClick;

        public event HotAreaClickHandler MouseEnter;

        public event HotAreaClickHandler MouseLeave;

        #endregion

        #region Event Handlers

        /// <summary>
        /// A click requires the press to have started inside the rectangle and the release to land
        /// inside it too. MouseUp itself fires for any release over the parent, and the pressed
        /// state is cleared either way.
        /// </summary>
        void Parent_MouseUp(Object sender, MouseEventArgs e) {
            if (Parent == null || Parent.IsDisposed) { return; }
            if (_IsMouseDown) {
                if (Rectangle.Contains(Parent.PointToClient(Control.MousePosition))) {
                    if (MouseClick != null) { MouseClick(this); }
                }
            }
            _IsMouseDown = false;
            if (MouseUp != null) { MouseUp(this); }
        }

        /// <summary>
        /// Presses outside the rectangle leave _IsMouseDown unchanged and raise nothing.
        /// </summary>
        void Parent_MouseDown(Object sender, MouseEventArgs e) {
            if (Parent == null || Parent.IsDisposed) { return; }
            if (Rectangle.Contains(Parent.PointToClient(Control.MousePosition))) {
                _IsMouseDown = true;
                if (MouseDown != null) { MouseDown(this); }
            }
        }

        /// <summary>
        /// The cursor can leave the parent without a final move outside the rectangle, so this
        /// closes the hover state that Parent_MouseMove would otherwise leave set.
        /// </summary>
        void Parent_MouseLeave(Object sender, EventArgs e) {
            if (_IsMouseOver) {
                if (MouseLeave != null) { MouseLeave(this); }
                _IsMouseOver = false;
            }
        }

        void Parent_DoubleClick(Object sender, EventArgs e) {
            if (Parent == null || Parent.IsDisposed) { return; }
            if (Rectangle.Contains(Parent.PointToClient(Control.MousePosition))) {
                if (DoubleClick != null) { DoubleClick(this); }
            }
        }

        void Parent_MouseMove(Object sender, MouseEventArgs e) {
            if (Parent == null || Parent.IsDisposed) { return; }
            if (Rectangle.Contains(Parent.PointToClient(Control.MousePosition))) {
                if (MouseMove != null) { MouseMove(this); }
                // On the first move inside, MouseMove is raised before MouseEnter.
                if (_IsMouseOver == false) {
                    if (MouseEnter != null) { MouseEnter(this); }
                    _IsMouseOver = true;
                }
            } else {
                if (_IsMouseOver) {
                    if (MouseLeave != null) { MouseLeave(this); }
                    _IsMouseOver = false;
                }
            }
        }

        #endregion

        #region Properties

        public Size Size {
            get { return Rectangle.Size; }
            set { Rectangle = new Rectangle(Location, value); }
        }

        public Point Location {
            get { return Rectangle.Location; }
            set { Rectangle = new Rectangle(value, Size); }
        }

        /// <summary>
        /// The getter uses integer halving: Left 10 with Width 5 gives 10 + 2 = 12. The setter
        /// subtracts the same halves, so setting the centre back to 12 restores Left 10. It only
        /// moves the area and keeps its size.
        /// </summary>
        public Point CenterPoint {
            get { return new Point(Left + Width / 2, Top + Height / 2); }
            set {
                value.Offset(-Width / 2, -Height / 2);
                Location = value;
            }
        }

        public int Width { get { return Rectangle.Width; } }

        public int Height { get { return Rectangle.Height; } }

        public int Top { get { return Rectangle.Top; } }

        public int Left { get { return Rectangle.Left; } }

        public int Right { get { return Rectangle.Right; } }

        public int Bottom { get { return Rectangle.Bottom; } }

        #endregion

        #region IDisposable

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;

        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates compare equal by
        /// target and method. When called from the finalizer, the code does not touch Parent.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    if (Parent != null) {
                        Parent.MouseDown -= new MouseEventHandler(Parent_MouseDown);
                        Parent.MouseUp -= new MouseEventHandler(Parent_MouseUp);
                        Parent.MouseMove -= new MouseEventHandler(Parent_MouseMove);
                        Parent.DoubleClick -= new EventHandler(Parent_DoubleClick);
                        Parent.MouseLeave -= new EventHandler(Parent_MouseLeave);
                    }
                }
                disposed = true;
            }
        }

        ~HotArea() { Dispose(false); }

        #endregion

        /// <summary>
        /// Returns the Euclidean distance to CenterPoint, rounded. For example, a point at (0,0)
        /// and a centre at (3,4) give 5. Math.Round rounds exact halves to even, so 2.5 becomes 2.
        /// </summary>
        public int DistanceToPoint(Point point) {
            Point thatCenterPoint = this.CenterPoint;
            return Convert.ToInt32(System.Math.Round(System.Math.Sqrt(System.Math.Pow(point.Y - thatCenterPoint.Y, 2) + System.Math.Pow(point.X - thatCenterPoint.X, 2))));
        }

        private Boolean _IsMouseDown = false;
        private Boolean _IsMouseOver = false;
    }
}
