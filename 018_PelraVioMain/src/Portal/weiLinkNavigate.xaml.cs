/*
 * User control whose two button handlers each try to open a fixed web page; when launching fails,
 * a message box shows the error and the address to visit by hand.
 */
using PelraVio.Main.Portal;
using PelraVio.WPFControls._Lib.WPFCommon;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelraVio.Main.Portal
{
    /// <summary>
    /// WeiLinkNavigate.xaml 的交互逻辑
    /// </summary>

    public partial class WeiLinkNavigate : KWPFUserControl
    {
        public WeiLinkNavigate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any exception from starting the page is caught here, so a failed click shows its error
        /// text instead of escaping the event handler.
        /// </summary>
        private void btnPrireLorLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.photo-album.example/");
            }
            catch (Exception ex)
            {
                wpfHelper.ShowMessage(ex.Message + "\r\n请打开浏览器访问http://www.photo-album.example/", "错误提示");
            }
        }

        /// <summary>
        /// Same launch-or-report pattern as the first handler, for a second address.
        /// </summary>
        private void btnWeiWanFaLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.play-ideas.example/");
            }
            catch (Exception ex)
            {
                wpfHelper.ShowMessage(ex.Message + "\r\n请打开浏览器访问http://www.play-ideas.example/", "错误提示");
            }
        }

    }
}
