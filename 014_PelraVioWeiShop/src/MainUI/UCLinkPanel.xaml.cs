/*
 * Opens one of three web addresses from SoftEnv in the default browser, chosen by the button that
 * was clicked. If the start fails, the error is shown together with the address, so the user can
 * open it by hand.
 */
using System;
using System.Windows;
using PelraVio.SDK;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.WeiShop.MainUI
{
    /// <summary>
    /// 微嗨的链接页：在浏览器中打开微店的管理网站、推广页和帮助页（SoftEnv.WeiShopUrl、
    /// PromotionUrl、HelpUrl，由主程序设置）
    /// </summary>
    public partial class UCLinkPanel : KWPFUserControl
    {
        public UCLinkPanel()
        {
            InitializeComponent();
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            // Any source other than the two named buttons opens HelpUrl.
            string url = e.Source == btnWeiShop ? SoftEnv.WeiShopUrl : e.Source == btnPromotion ? SoftEnv.PromotionUrl : SoftEnv.HelpUrl;
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                wpfHelper.ShowMessage(ex.Message + "\r\n请打开浏览器访问" + url, "错误提示");
            }
            e.Handled = true;
        }
    }
}
