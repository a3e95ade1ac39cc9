/*
 * Builds the global settings window as a tab control whose tabs are pruned in the constructor by
 * login mode and package feature flags; a starting tab is then selected from the requested
 * navigation item. Removal runs before selection, so the starting tab is chosen from the pruned
 * list. Each tab's panel content is created on first selection in the selection-changed handler
 * and kept afterwards. The window also supports dragging by its top strip, closing by a button,
 * and a helper that validates a music file's extension and size.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.IO;
using PelraVio;
using PelraVio.Main.Shop.Tag;
using PelraVio.Main.Music;
using PelraVio.SDK;
using PelraVio.Main.Passports;
using PelraVio.SDK.Models;
using PelraVio.Gift.Gift.Edits;
using PelraVio.Main.Account;
using PelraVio.WPFControls._Lib.Helper;
using PelraVio.Main.ShopType.View;
using PelraVio.Main.FeedBack;

namespace PelraVio.Main.SettingWindow
{
    /// <summary>
    /// 全局设置
    /// </summary>
    public partial class MainSetting : WPFControls._Lib.KWPFWindow
    {
        public MShopMusic music;

        /// <summary>
        /// nav picks the tab shown on open and defaults to the music tab.
        /// </summary>
        public MainSetting(NavItem nav = NavItem.MusicPanel)
        {
            InitializeComponent();
            // In account-login mode these six tabs are removed unconditionally and the package
            // flags are never consulted; otherwise InitPackageAccess applies the package and
            // feature rules.
            if (SoftEnv.IsAccountLogin)
            {
                ContentTabControl.Items.Remove(tab_music_setting); //音乐设置
                ContentTabControl.Items.Remove(tab_weishop);//微相本设置
                ContentTabControl.Items.Remove(tab_free_setting);//优惠套餐
                ContentTabControl.Items.Remove(tab_shop_setting);//门店信息
                ContentTabControl.Items.Remove(tab_account);//门店账户
                ContentTabControl.Items.Remove(tab_shop_type);//自定义分类
            }
            else
            {
                InitPackageAccess();
            }
            InitThemes();
            _SelectByNav(nav);
            
            this.Loaded += new RoutedEventHandler(MainSetting_Loaded);
        }

        /// <summary>
        /// 套餐的功能权限
        /// </summary>
        private void InitPackageAccess()
        {
            // The flag checks below still run for these three tabs, but a tab removed here stays
            // removed even when its flag is on, because the enabled branch only sets Visibility
            // and never re-adds the item.
            if (SoftEnv.Package == SoftEnv.EPackage.Free)
            {
                ContentTabControl.Items.Remove(tab_music_setting); //音乐设置
                ContentTabControl.Items.Remove(tab_free_setting);//优惠套餐
                ContentTabControl.Items.Remove(tab_account);//门店账户
            }
            //自定义分类
            if (SoftEnv.OpenCustomCType)
            {
                // Enabled features keep their tab and make it visible; disabled ones are removed
                // from Items rather than hidden, so they cannot be selected later.
                tab_shop_type.Visibility = Visibility.Visible;
            }
            else
            {
                ContentTabControl.Items.Remove(tab_shop_type);//自定义分类
            }
            if (SoftEnv.OpenGift)
            {
                tab_free_setting.Visibility = Visibility.Visible;
            }
            else
            {
                ContentTabControl.Items.Remove(tab_free_setting);//优惠套餐
            }
            // The music tab is kept if either of the two features is enabled.
            if (SoftEnv.OpenWeiXiangBen||SoftEnv.OpenInvitation)
            {
                tab_music_setting.Visibility = Visibility.Visible;
            }
            else
            {
                ContentTabControl.Items.Remove(tab_music_setting); //音乐设置
            }
            if (SoftEnv.OpenTag)
            {
                tab_weishop.Visibility = Visibility.Visible; //微相本设置
            }
            else
            {
                ContentTabControl.Items.Remove(tab_weishop);//微相本设置
            }
           
           
        }
        /// <summary>
        /// 通过导航定位窗口
        /// </summary>
        /// <param name="nav"></param>
        private void _SelectByNav(NavItem nav)
        {
            // Maps each nav value to its tab; values without a case fall back to whatever tab is
            // first after pruning.
            switch (nav)
            {
                case NavItem.MusicPanel:
                    this.ContentTabControl.SelectedItem = tab_music_setting;
                    break;
                case NavItem.FreePanel:
                    this.ContentTabControl.SelectedItem = tab_free_setting;
                    break;
                case NavItem.SettingPanel:
                    this.ContentTabControl.SelectedItem = tab_setting;
                    break;
                case NavItem.ShopSettingPanel:
                    this.ContentTabControl.SelectedItem = tab_shop_setting;
                    break;
                case NavItem.FeedBackPanel:
                    this.ContentTabControl.SelectedItem = tab_feedback;
                    break;
                case NavItem.ShopTypeSetting:
                    this.ContentTabControl.SelectedItem = tab_shop_type;
                    break;
                default:
                    this.ContentTabControl.SelectedItem = this.ContentTabControl.Items[0];
                    break;
            }
        }


        private void InitThemes()
        {
            // The window icon comes from an embedded resource converted to an image source.
            this.Icon =PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(PelraVio.Main.Properties.Resources.ico);
        }
       

        /// <summary>
        /// Registered in the constructor but does nothing.
        /// </summary>
        private void MainSetting_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is relative to the window, so only clicks in the top 30 units act as a
            // title bar for dragging; the event is marked handled either way.
            Point p = Mouse.GetPosition(this);
            if (p.Y > 0 && p.Y < 30)
            {
                this.DragMove();
            }
            e.Handled = true;
        }


        /// <summary>
        /// 检查音乐文件格式是否符合
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string CheckMusicFile(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            // An empty string means the file passed both checks.
            string msg = "";
            if (!this._CheckMusicType(System.IO.Path.GetExtension(fileName)))
            {
                msg = "音乐文件格式错误,请添加mp3的音频文件";
            }
            // The size check runs after the type check and overwrites its message, so a 6 MB .wav
            // reports only the size error; the limit is 5 × 1024 × 1024 = 5,242,880 bytes, and a
            // file of exactly that size passes.
            if (fileInfo.Length > 1024 * 1024 * 5)
            {
                msg = "文件大小不能超过5mb";
            }
            return msg;
        }
        /// <summary>
        /// 检查音乐类型
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        private bool _CheckMusicType(string ext)
        {
            var musicTypes = new string[] { "mp3" };
            // Leading and trailing dots are trimmed and the text lowercased, so ".MP3" becomes
            // "mp3" and matches; a file with no extension yields an empty string and fails.
            return musicTypes.Contains(ext.Trim('.').ToLower());
        }

        private void ContentTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each branch builds its control only when the panel has no children, so the control
            // is created once and keeps its state when the user returns to the tab.
            if (ContentTabControl.SelectedItem == tab_weishop)
            {
                if (this.WeiShopPanel.Children.Count==0)
                {
                    var tagMgr = new UCTagManager();
                    this.WeiShopPanel.Children.Add(tagMgr);
                }
            }
            else if (ContentTabControl.SelectedItem == tab_music_setting)
            {
                if (this.MusicPanel.Children.Count == 0)
                {
                    var musicsetting = new UCWPFMusicList();
                    this.MusicPanel.Children.Add(musicsetting);
                }
            }
            else if (ContentTabControl.SelectedItem == tab_free_setting)
            {
                if (this.PromotionPanel.Children.Count == 0)
                {
                    var promotionsetting = new WPFGiftEdit();
                    this.PromotionPanel.Children.Add(promotionsetting);
                }
            }
            else if (ContentTabControl.SelectedItem == tab_shop_setting)
            {
                if (this.ShopSettingPanel.Children.Count == 0)
                {
                    var shopsetting = new WPFEditShopInfo();
                    this.ShopSettingPanel.Children.Add(shopsetting);
                }
            }
            else if (ContentTabControl.SelectedItem == tab_account)
            {
                if (this.SettingAccountPanel.Children.Count == 0)
                {
                    var AccountPanel = new WPFAccountList();
                    this.SettingAccountPanel.Children.Add(AccountPanel);
                }
            }
            else if (ContentTabControl.SelectedItem == tab_shop_type)
            {
                if (this.SettingCustomerShopTypePanel.Children.Count == 0)
                {
                    var CTypePanel = new CustomerShopTypeListView();
                    this.SettingCustomerShopTypePanel.Children.Add(CTypePanel);
                }
            }
            else if (ContentTabControl.SelectedItem == tab_feedback)
            {
                if (this.FeedBackPanel.Children.Count == 0)
                {
                    var feedBackPanel = new WPFFeedBack();
                    this.FeedBackPanel.Children.Add(feedBackPanel);
                }
            }
            else if (ContentTabControl.SelectedItem == tab_setting)
            {
                if (this.SettingPanel.Children.Count == 0)
                {
                    var settingPanel = new Setting.WPFSetting();
                    this.SettingPanel.Children.Add(settingPanel);
                }
            }
            // SelectionChanged is a bubbling routed event, so selectors inside the tab panels also
            // reach this handler; the child-count checks make those extra calls harmless, and
            // marking the event handled stops it from climbing further.
            e.Handled = true;
        }

        
    }
}
