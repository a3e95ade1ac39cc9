/*
 * Navigation panel whose customer-list button opens UcWPFCustomerList as a FormMovie page of the
 * registered main window, and whose build button checks free disk space before showing the
 * app-creation container as a modal dialog. ShopHasMusic asks the shop's remote music endpoint for
 * tracks. When none come back, it tells the user and may open the settings window on its music
 * panel. It returns true only when at least one track is returned.
 */
using System;
using System.Windows;
using PelraVio.WPFControls._Lib.WPFCommon;
using static PelraVio.WPFControls._Lib.WPFHelper;
using PelraVio.SDK;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib;
using PelraVio.Shop.Remote;
using Mivinex.Net.Restful;
using PelraVio.SDK.Models;
using Mivinex.Resources;

namespace PelraVio.Main.Portal
{
    /// <summary>
    /// MainMovieNavigate.xaml 的交互逻辑
    /// </summary>
    public partial class MainMovieNavigate : KWPFUserControl
    {
        public string allowMessage = "";
        public static bool isAllowBuild = true;
        public MainMovieNavigate()
        {
            this.InitializeComponent();
        }
        private void btnCustomerList_Click(object sender, RoutedEventArgs e)
        {
            // The list is built with a true argument, while MainNavigate builds it without one and
            // files it under FormPage.Main.
            PelraVio.APPBuilder.Customers.UcWPFCustomerList ucWpfCustomerList = new PelraVio.APPBuilder.Customers.UcWPFCustomerList(true);
            
            _RegisteredMainWindow.AddPageControl(FormPage.FormMovie, ucWpfCustomerList);
            // Marking the routed Click as handled stops it from bubbling to ancestor elements.
            e.Handled = true;
        }

        private void btnStartBuild_Click(object sender, RoutedEventArgs e)
        {
            // When free space is below SoftEnv.MinDriveFreeSpace, the user gets a message and
            // nothing is opened.
            if (!DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace))
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作", "");
                e.Handled = true;
                return;
            }
            // Exceptions from building or showing the dialog are only logged, so the user sees no
            // error and e.Handled stays unset.
            try
            {
                // This path opens the container without calling ShopHasMusic first and passes
                // (false, true) to its constructor.
                PelraVio.APPBuilder.CreateApp.MainCreateAppContainer piContainer = new PelraVio.APPBuilder.CreateApp.MainCreateAppContainer(false, true);
                // The application's first window becomes the dialog owner, and the returned result
                // is not inspected.
                var dr = wpfHelper.ShowDModalWindow("制作微动像", piContainer, Application.Current.Windows[0]);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Error("错误", ex);
            }
        }

        private bool ShopHasMusic()
        {
            // Only the first 100 tracks are requested, and only whether any came back matters, so
            // a shop with 250 tracks still yields true.
            SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
            request.AddParameter("offset", 0);
            request.AddParameter("limit", 100);
            var result = request.GET<MShopMusic[]>("/music");
            if (result.success)
            {
                if (result.data != null && result.data.Length > 0)
                {
                    return true;
                }
                else
                {
                    string mSG = "你还未设置音乐，制作的APP中将无背景音乐\r\n请设置音乐后重新操作？";
                    // The wording switches to asking the main account to set music when
                    // SoftEnv.IsAccountLogin is set.
                    if (SoftEnv.IsAccountLogin)
                    {
                        mSG = "你的店铺未设置音乐，请联系主帐号设置音乐后重新操作？";
                    }
                    System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(mSG, "系统提示", System.Windows.Forms.MessageBoxButtons.OK);
                    // Settings open only when there is no AccountPassport, and the method returns
                    // false either way because the user must start the operation again.
                    if (dr == System.Windows.Forms.DialogResult.OK && wpfHelper.AccountPassport == null)
                    {
                        SettingWindow.MainSetting settting = new SettingWindow.MainSetting(SettingWindow.NavItem.MusicPanel);
                        settting.Owner = Window.GetWindow(this);
                        settting.ShowInTaskbar = false;
                        settting.ShowDialog();
                        return false;
                    }
                    return false;
                }
            }
            else
            {
                // On a failed request, the server message is logged, the user sees a generic
                // network error, and the method falls through to return false.
                SoftEnv.Logger.Error(result.msg);
                wpfHelper.ShowMessage("网络访问出错,请稍后重试！", "");
            }
            return false;
        }
    }
}
