/*
 * Runs the settings home page. On load it shows the passport name and a version string, and hooks
 * the back action of the shared SettingWindowPanel to the studio page. Most buttons reuse that one
 * panel field: they set its title and inner control, then hand it to the main window through
 * AddPageControl under the settings page. The password button first reads the shop record from
 * ShopDAL. The quit button asks for confirmation and warns about albums still building
 * automatically. It then clears the remembered login flags and closes all windows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mivinex.Drawing;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using Mivinex.Resources;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls;
using PelraVio.Shop.Remote;
using Mivinex.Net.Restful;
using PelraVio.Main.PortalView;
namespace PelraVio.Main.Portal
{
    /// <summary>
    /// 设置主页
    /// </summary>
    public partial class SettingMainPage : KWPFUserControl
    {
        public SettingMainPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SettingMainPage_Loaded);
        }
        void SettingMainPage_Loaded(object sender, RoutedEventArgs e)
        {
            //获取喜昵称
            this.tbNickName.Text = wpfHelper.Passport.name;
            //版本信息
            this.tbVersion.Text = SoftEnv.Version.name + " " + SoftEnv.Version.version.Major + "." + SoftEnv.Version.version.Minor + "." + SoftEnv.Version.version.Build;
            this._initSettingWindowPanelBasicConfig();
        }
        /// <summary>
        /// 初始化二级页面框架
        /// </summary>
        void _initSettingWindowPanelBasicConfig()
        {
            // swp is created by its field initializer when the page is constructed, so it already
            // exists here. A handler is added each time Loaded fires.
            swp.GoToMainAction+=new Action(swp_GoToMainAction);
        }

        void swp_GoToMainAction()
        {
            WPFHelper._RegisteredMainWindow.ShowPage(FormPage.StudioPage);
        }
        /// <summary>
        /// 调回喜相册页
        /// </summary>
        private void ibtnToPelraVio_Click(object sender, RoutedEventArgs e)
        {
            WPFHelper._RegisteredMainWindow.ShowPage(FormPage.StudioPage);
            e.Handled = true;
        }
        /// <summary>
        /// 调到手机配置页
        /// </summary>
        private void ibtnToMobile_Click(object sender, RoutedEventArgs e)
        {
            WPFHelper._RegisteredMainWindow.ShowPage(FormPage.MoblePage);
            e.Handled = true;
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        private void btnSettingPassword_Click(object sender, RoutedEventArgs e)
        {
            // The login's own record (Passport is the shop), as the login stored it in the local
            // database.
            var rst = wpfHelper.ShopDAL.ShopGetByID(wpfHelper.Passport._id);
            if (rst.success)
            {
                // Either an email or a mobile number on the record is enough. With neither one
                // set, the user only sees a message and no sub-page is opened.
                if (!string.IsNullOrEmpty(rst.data.email)||!string.IsNullOrEmpty(rst.data.mobile))
                {
                    swp.CurrentTitle = "修改密码";
                    // The flag passed to WPFUpdatePassport is true when the login has no password
                    // yet, false when one is already set.
                    if (!string.IsNullOrEmpty(rst.data.password))
                        swp.ItemControl = new Passports.WPFUpdatePassport(false);
                    else
                        swp.ItemControl = new Passports.WPFUpdatePassport(true);
                    // The same swp instance is passed on every call. Its title and inner control
                    // are overwritten just before, so it shows whichever sub-page was chosen last.
                    WPFHelper._RegisteredMainWindow.AddPageControl(FormPage.SettingPage, swp);
                    e.Handled = true;
                }
                else
                {
                    wpfHelper.ShowMessage("未绑定邮箱或手机号无法修改密码", "");
                }
            }
            else
            {
                // A failed lookup shows the data layer's own message instead of opening the
                // password page.
                wpfHelper.ShowMessage(rst.msg, "");
            }
        }
        /// <summary>
        /// 绑定分享帐号
        /// </summary>
        private void btnBindShareAccount_Click(object sender, RoutedEventArgs e)
        {
            swp.CurrentTitle = "帐号绑定";
            swp.ItemControl = new PelraVio.Main.Account.WPFAccount();
            WPFHelper._RegisteredMainWindow.AddPageControl(FormPage.SettingPage, swp);
            e.Handled = true;
        }
        /// <summary>
        /// 意见反馈
        /// </summary>
        private void btnFeedBack_Click(object sender, RoutedEventArgs e)
        {
            swp.CurrentTitle = "意见反馈";
            swp.ItemControl = new PelraVio.Main.FeedBack.WPFFeedBack();
            WPFHelper._RegisteredMainWindow.AddPageControl(FormPage.SettingPage, swp);
            e.Handled = true;
        }
        /// <summary>
        /// 背景音乐设置
        /// </summary>
        private void btnMusic_Click(object sender, RoutedEventArgs e)
        {
            swp.CurrentTitle = "音乐管理";
            swp.ItemControl = new APPBuilder.Music.UCWPFMusicList();
            // Only the music list gets an explicit margin of 80 left and right and 30 top and
            // bottom. The other sub-pages set none here.
            swp.ItemControl.Margin = new Thickness(80, 30, 80, 30);
            WPFHelper._RegisteredMainWindow.AddPageControl(FormPage.SettingPage, swp);
            e.Handled = true;
        }
        /// <summary>
        /// 安全退出
        /// </summary>
        private void ibtnSafeQuit_Click(object sender, RoutedEventArgs e)
        {

            if (wpfHelper.ShowConfirm("确定要退出吗？"))
            {
                // Asks for albums marked for automatic build. A failed query, a null array or an
                // empty array all count as nothing in progress, so quitting continues after a
                // single confirmation.
                var rstAlbum = wpfHelper.ShopDAL.AlbumGetAllByIsAutoBuild(true, null);
                if (rstAlbum.success&&rstAlbum.data!=null&&rstAlbum.data.Length>0)
                {
                    if (wpfHelper.ShowConfirm("您有微相本正在制作，退出可能导致制作中止，是否继续退出？"))
                    {
                        this.ClearMemberLoginSetting();
                    }
                    else
                    {
                        // Declining the second prompt returns before the login flags are cleared
                        // and before the windows close.
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    this.ClearMemberLoginSetting();
                }

                e.Handled = true;
                // Reached on every confirmed path, and only after the login settings have been
                // cleared.
                WPFHelper._RegisteredMainWindow.CloseALL();
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// 退出时清除登录设置
        /// </summary>
        void ClearMemberLoginSetting()
        {
            // The check reads the in-memory SoftEnv.Shop, but the update below goes to the stored
            // record fetched again by the passport's id. If remember is false, nothing is written.
            if (SoftEnv.Shop.remember)
            {
                var rst_member = wpfHelper.ShopDAL.ShopGetByID(wpfHelper.Passport._id);
                // A failed lookup or a null record is skipped silently, so quitting still goes
                // ahead.
                if (rst_member.success)
                {
                    if (rst_member.data!=null)
                    {
                        // Both flags are reset so the next start neither signs in automatically
                        // nor pre-fills this shop.
                        rst_member.data.autoLogin = false;
                        rst_member.data.remember = false;
                        wpfHelper.ShopDAL.UpdateShop(rst_member.data);
                    }

                }

            }
        }
        /// <summary>
        /// 门店信息
        /// </summary>
        private void btninfo_Click(object sender, RoutedEventArgs e)
        {
            swp.CurrentTitle = "门店信息";
            swp.ItemControl = new PelraVio.Main.Passports.WPFEditShopInfo();
            WPFHelper._RegisteredMainWindow.AddPageControl(FormPage.SettingPage, swp);
            e.Handled = true;
        }

        public static bool isAllowBuild=true;

        public string allowMessage = "";



        /// <summary>
        /// This single panel hosts every settings sub-page opened from this page, and its back
        /// action is hooked once on each load.
        /// </summary>
        private PelraVio.Main.PortalView.SettingWindowPanel swp=new PelraVio.Main.PortalView.SettingWindowPanel();

        /// <summary>
        /// 推广代言: opens the promotion page (SoftEnv.PromotionUrl) in the browser.
        /// </summary>
        private void btnInvite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(SoftEnv.PromotionUrl);
            }
            catch (Exception ex)
            {
                // If the launch throws, the message also gives the promotion address so the user
                // can open it by hand in a browser.
                wpfHelper.ShowMessage(ex.Message + "\r\n请打开浏览器访问" + SoftEnv.PromotionUrl, "错误提示");
            }
        }



    }
}
