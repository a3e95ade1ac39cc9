/*
 * Rotates through a list of pictures in a list box, advancing the selected item on a
 * DispatcherTimer and wrapping from the last item back to the first. The timer is created and
 * started on Loaded and stopped on Unloaded. The interval is read only when the control loads, so
 * later changes take effect only after the next load. Releasing the left button on an item's grid
 * opens that item's link, and a failure is reported through the inherited wpfHelper together with
 * the link.
 */
using PelraVio.WPFControls._Lib.WPFCommon;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace PelraVio.WPFControls.PictureChange
{
    /// <summary>
    /// PictureChange.xaml 的交互逻辑
    /// </summary>
    public partial class PictureChange : KWPFUserControl
    {
        /// <summary>
        /// Milliseconds between advances. It is only read on Loaded.
        /// </summary>
        public int interval
        {
            get { return _interval; }
            set { _interval = value; }
        }
        public List<PicClass> pic
        {
            set
            {
                _pic = value;
                // Assigning a List gives no change notifications, so items added to the list later
                // don't appear until the list is assigned again.
                listBoxPic.ItemsSource = _pic;
            }
        }
        public int _interval = 5000;
        private List<PicClass> _pic;

        System.Windows.Threading.DispatcherTimer timer;

        public PictureChange()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A new timer is built on each load. For example, the default of 5000 advances every
            // five seconds.
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(_interval);
            timer.Tick += new EventHandler(timer_Tick);

            // Starts on the first item so the first tick moves to the second.
            listBoxPic.SelectedIndex = 0;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (listBoxPic.Items.Count > 0)
            {
                // Wraps to the first item. With three items, index 2 goes back to 0.
                if (listBoxPic.SelectedIndex == (listBoxPic.Items.Count - 1))
                {
                    listBoxPic.SelectedIndex = 0;
                }
                else
                {
                    listBoxPic.SelectedIndex += 1; ;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops ticking while the control is unloaded.
            timer.Stop();
        }

        private void Grid_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("aaaa");
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Grid grid = sender as System.Windows.Controls.Grid;
            // The grid's Tag must hold the PicClass for that item, or the cast throws.
            PicClass picture = (PicClass)grid.Tag;
            if (!string.IsNullOrEmpty(picture.link))
            {
                try
                {
                    // On failure, the message includes the link so the user can open it by hand.
                    System.Diagnostics.Process.Start(picture.link);
                }
                catch (Exception exex)
                {
                    wpfHelper.ShowMessage(exex.Message + "\r\n请打开浏览器访问" + picture.link, "错误提示");
                }
            }
        }
    }
    public class PicClass
    {
        private string _link;
        public string Image { get; set; }
        public string link
        {
            get
            {
                // Turns null into an empty string, so callers never see null from this getter.
                if (string.IsNullOrEmpty(_link))
                {
                    return "";
                }
                else
                {
                    return _link;
                }
            }
            set { _link = value; }
        }
    }
}
