/*
 * Main navigation panel whose visible content depends on SoftEnv.OpenWeiXiangBen: when it is set
 * the navSP button stack shows, otherwise the noAccess element does. The buttons open the customer
 * or voucher-user list as Main pages of the registered main window, open the settings window on
 * its music panel, open a web page, or start the quick app-creation dialog. Starting a build is
 * gated first by free disk space and then by ShopHasMusic, which lets the dialog open only when
 * the shop's remote music list is non-empty.
 */
using System;
using System.Collections.Generic;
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
    /// MainNavigate.xaml 的交互逻辑
    /// </summary>
    public partial class MainNavigate : KWPFUserControl
    {
        public string allowMessage = "";
        public static bool isAllowBuild = true;
        public MainNavigate()
        {
            this.InitializeComponent();
            // InitAccess must run after InitializeComponent because it uses navSP, noAccess and
            // btnMainSetting from the XAML.
            this.InitAccess();
        }
        private void InitAccess()
        {
            if (SoftEnv.OpenWeiXiangBen)
            {
                this.navSP.Visibility = System.Windows.Visibility.Visible;
                this.noAccess.Visibility = System.Windows.Visibility.Collapsed;
                if (SoftEnv.IsAccountLogin)
                {
                    // For account logins the settings button is removed from navSP's children
                    // rather than hidden, so it cannot be shown again in this instance.
                    this.navSP.Children.Remove(this.btnMainSetting);
                }
            }
            else
            {
                this.navSP.Visibility = System.Windows.Visibility.Collapsed;
                this.noAccess.Visibility = System.Windows.Visibility.Visible;
            }
        }
        private void btnCustomerList_Click(object sender, RoutedEventArgs e)
        {
            PelraVio.APPBuilder.Customers.UcWPFCustomerList ucWpfCustomerList = new PelraVio.APPBuilder.Customers.UcWPFCustomerList();
            // Unlike MainMovieNavigate, the list is built without a constructor argument and added
            // under FormPage.Main.
            _RegisteredMainWindow.AddPageControl(FormPage.Main, ucWpfCustomerList);
            e.Handled = true;
        }

        private void btnStartBuild_Click(object sender, RoutedEventArgs e)
        {
            if (!DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace))
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作", "");
                e.Handled = true;
                return;
            }
            try
            {
                // When ShopHasMusic returns false, either for an empty list or a failed request,
                // no dialog opens and e.Handled stays false.
                if (ShopHasMusic())
                {
                    // A single false argument is passed here, whereas MainMovieNavigate passes
                    // (false, true).
                    PelraVio.APPBuilder.CreateApp.MainCreateAppContainer piContainer = new APPBuilder.CreateApp.MainCreateAppContainer(false);
                    var dr = wpfHelper.ShowDModalWindow("快速制作APP", piContainer, Application.Current.Windows[0]);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Error("错误", ex);
            }
        }

        private bool ShopHasMusic()
        {
            SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
            // Only the first 100 tracks are requested, and any non-empty result counts as having
            // music.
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
                    // The message switches to asking the main account when an AccountPassport
                    // exists, the same condition that later keeps the settings window closed.
                    if (wpfHelper.AccountPassport != null)
                    {
                        mSG = "你的店铺未设置音乐，请联系主帐号设置音乐后重新操作？";
                    }
                    System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(mSG, "系统提示", System.Windows.Forms.MessageBoxButtons.OK);
                    // The settings window opens modally only without an AccountPassport, and false
                    // is returned either way so the build dialog does not open.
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
                // The request error is logged, and the user is told to retry later.
                SoftEnv.Logger.Error(result.msg);
                wpfHelper.ShowMessage("网络访问出错,请稍后重试！", "");
            }
            return false;
        }

        private void btnMainSetting_Click(object sender, RoutedEventArgs e)
        {
            // This is the same modal settings window ShopHasMusic opens, starting on the music
            // panel and blocking until it is closed.
            SettingWindow.MainSetting settting = new SettingWindow.MainSetting(SettingWindow.NavItem.MusicPanel);
            settting.Owner = Window.GetWindow(this);
            settting.ShowInTaskbar = false;
            settting.ShowDialog();
            e.Handled = true;
        }

        private void ShowDetail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start with a web address hands it to the default browser, and if that
                // throws, the user is shown the exception text with the address to open manually.
                System.Diagnostics.Process.Start(@"http://www.photo-album.example?from=pcclient");
            }
            catch (Exception ex)
            {
                wpfHelper.ShowMessage(ex.Message+"\r\n请打开浏览器访问http://www.photo-album.example/", "错误提示");
            }
        }

        private void btnVoucherUser_Click(object sender, RoutedEventArgs e)
        {
            // Voucher users are shown as a Main page of the registered main window, like the
            // customer list.
            Main.VoucherUser.UCWPFVoucherUserList piContainer = new Main.VoucherUser.UCWPFVoucherUserList();
            _RegisteredMainWindow.AddPageControl(FormPage.Main, piContainer);
            e.Handled = true;
        }
    }
}
