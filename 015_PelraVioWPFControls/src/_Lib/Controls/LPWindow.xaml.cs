/*
 * Hosts user controls in a window with its own title text, a drag area, and minimize and close
 * buttons. The constructor centres the window, KTitle keeps the visible title and the window Title
 * in step, and AddContent places a control in ContentBox.
 */
using PelraVio.SDK;
using System.Windows;
using System.Windows.Input;

namespace PelraVio.WPFControls._Lib.Controls {
    /// <summary>
    /// LPWindow.xaml 的交互逻辑
    /// </summary>
    /// <remarks>
    ///     功能描述：
    ///     添加顶部栏、状态栏；
    ///     自动布局；
    ///     重绘：Frame
    /// </remarks>
    public partial class LPWindow : KWPFWindow {
        public LPWindow() {
            this.InitializeComponent();
            this.InitThemes();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Sets the render mode for the whole process, so every WPF window in it renders in
            // software after the first LPWindow is created.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

        }

        private void InitThemes() {




        }

        /// <summary>
        /// Setting this updates both the title text block and the window's Title, so the taskbar
        /// shows the same text.
        /// </summary>
        public string KTitle {
            get {
                return this.txtTitle.Text;
            }
            set {
                this.txtTitle.Text = value;
                this.Title = value;
            }
        }



        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                Point ePoint = Mouse.GetPosition(this);
                // Only a press within the top 30 pixels starts dragging the window.
                if (ePoint.Y > 0 && ePoint.Y < 30) {
                    this.DragMove();
                }
            } catch (System.Exception ex) {
                SoftEnv.Logger.Fatal("调用鼠标左键点击时出错", ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Swallows double-clicks so they go no further.
        /// </summary>
        private void KWPFWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e) {
            // Hides the window instead of closing it, so the same instance can be shown again.
            this.Hide();
        }

        /// <summary>
        /// 最小化按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void minButton_Click(object sender, RoutedEventArgs e) {
            this.WindowState = WindowState.Minimized;
        }

        internal void AddContent(PelraVio.WPFControls._Lib.WPFCommon.KWPFUserControl uc) {
            this.ContentBox.Children.Add(uc);
        }

        private void MoveWinToScreenCenter() {
            // Centres the window vertically on the primary screen only; Left is not changed.
            this.Top = (SystemParameters.PrimaryScreenHeight - this.Height) / 2;
        }



    }
}
