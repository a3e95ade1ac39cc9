/*
 * Shows the shop's gift summary and a paged list of invites, with buttons to search, refresh and
 * open settings. On load it sets the pager's page size, reads the gift on the UI thread to fill
 * name, remaining count and expiry, requests the first invite page on a thread-pool worker, and
 * then subscribes to pager and list events. Each invite request derives its offset from the page
 * index and returns to the UI thread to update the pager and the list. Settings requests are
 * passed to the host through SettingAction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelraVio.SDK.Models;
using Mivinex.Net.Restful;
using Mivinex.Threading;
using System.Windows.Threading;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.Shop.Remote;
using PelraVio.SDK;

namespace PelraVio.Gift.Gift
{
    /// <summary>
    /// 礼物调用列表
    /// 礼物管理 gift/GiftList.xaml
    /// </summary>
    public partial class GiftList : WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        
        #region 构造函数
        public GiftList()
            :base()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(GiftList_Loaded);
        }

        void GiftList_Loaded(object sender, RoutedEventArgs e)
        {
            // The pager and every invite request both use SoftEnv.PageSize, so pager pages and
            // server pages line up.
            _initDataPagerConfig();
            _InitGiftData();
            _InitInviteData();
            _InitControlsAction();
        }

        /// <summary>
        /// 每页显示的行数
        /// </summary>
        private void _initDataPagerConfig()
        {
            this.listPager.PageSize = SoftEnv.PageSize;
        }

        private void _InitControlsAction()
        {
            this.listPager.PageChanged += new WPFControls._Lib.Controls.Paging.DataPager.PageChangedRouteEventHandler(listPager_PageChanged);
            this.wpfCustomerList.RefeshListAction += new Action(wpfCustomerList_RefeshListAction);
 
        }

        private void listPager_PageChanged(object sender, WPFControls._Lib.Controls.Paging.PageChangedEventArgs e)
        {
            // A page change reloads only the invites, at the pager's new index.
            this._InitInviteData(this.listPager.PageIndex);
        }

        private void wpfCustomerList_RefeshListAction()
        {
            // A refresh request from the list reloads the summary and keeps the current page
            // rather than returning to page 1.
            _InitGiftData();
            _InitInviteData(this.listPager.PageIndex);
        }

        #endregion

        private void _InitControlsData(MGift mGift)
        {
            if (mGift != null)
            {
                tbGiftName.Text = mGift.name;
                // Remaining count works as on the edit page: total minus amount once amount is
                // set, otherwise total or 0; e.g. total 10 and amount 3 show 7.
                tbGiftAmount.Text = mGift.amount == null ? (mGift.total==null?0:mGift.total).ToString()
                   : (mGift.total-mGift.amount).ToString();
                long dateTimeLong = mGift.expire;
                DateTime time = new DateTime(1970, 1, 1);
                // expire is milliseconds after 1970-01-01 and is shown as a date only.
                time = time.AddMilliseconds(dateTimeLong);

                tbGiftExpire.Text = time.ToString("yyyy-MM-dd");


            }
        }

        #region 取得要显示的数据

        private void _InitGiftData()
        {
            string query = this.tbGiftQuery.Text;
            SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
            // This fetch runs synchronously on the UI thread; a failed or empty response leaves
            // the summary fields unchanged.
            var result = request.GET<MGift>("gift");
            if (result.success && result.data != null)
            {
                _InitControlsData(result.data);

            }

        }
        private void _InitInviteData()
        {
            _InitInviteData(1);        
        }
        /// <summary>
        /// 显示正在加载信息
        /// </summary>
        private void ShowBusy()
        {
            this.busyIndicator.IsBusy = true;
            // The list is hidden while loading so rows from the previous page do not show during
            // the request.
            this.wpfCustomerList.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 隐藏加载信息
        /// </summary>
        private void HideBusy()
        {
            this.busyIndicator.IsBusy = false;
            this.wpfCustomerList.Visibility = Visibility.Visible;

        }

        private void _InitInviteData(int pageIndex)
        {
            ShowBusy();
            // The query text is read here on the UI thread and captured for the worker.
            string query = this.tbGiftQuery.Text;
            ThreadPoolHelper.QueueUserWorkItem<GiftList, int>((ts, pi) =>
            {
               
                SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
                request.AddParameter("q", query);

                // offset counts the rows to skip; e.g. page 3 with a page size of 20 sends offset
                // 40 and limit 20.
                request.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                request.AddParameter("limit", SoftEnv.PageSize);

           
                var result = request.GET<MInvite[]>("/gift/invite");
                ts.Dispatcher.Invoke(new Action(() =>
                {
                       
                    this.HideBusy();
                    if (result.success && result.data != null)
                    {
                        // TotalCount comes from the response's total, not from the length of data,
                        // so the pager can count every page.
                        ts.listPager.TotalCount = result.total;
                        ts.listPager.PageIndex = pi;
                        _InitListControlsData(result.data);

                    }
                    else
                    {
                        SoftEnv.Logger.Error(result.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！");
                        // On failure the pager resets to page 1 with no rows, and the list is
                        // given whatever data came back, which may be null.
                        ts.listPager.TotalCount = 0;
                        ts.listPager.PageIndex = 1;
                        _InitListControlsData(result.data);

                    }



                }));
                
            }, this, pageIndex);

        }

        private void _InitListControlsData(MInvite[] mInvites)
        {
            wpfCustomerList.ItemsSource = mInvites;
        }
        #endregion

        #region 跳转

        public event Action SettingAction;
        /// <summary>
        /// Raises SettingAction only when it has subscribers; marking the event handled stops it
        /// from routing further.
        /// </summary>
        private void btnSettin_Click(object sender, RoutedEventArgs e)
        {
            if (SettingAction != null)
            {
                SettingAction();
            }
            e.Handled = true;
        }

        #endregion

        private void btSearch_Click(object sender, RoutedEventArgs e)
        {
            // A new search always starts at page 1.
            _InitInviteData();

            e.Handled = true;
        }

        private void setting_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single left-button press opens settings; double-clicks and other buttons are
            // ignored but still marked handled.
            if (e.ButtonState == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
            {
                if (SettingAction != null)
                {
                    SettingAction();
                }
            }
            e.Handled = true;
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            // Refresh reloads the summary and returns to page 1 of the invites.
            _InitGiftData();
            _InitInviteData(); 
        }
    }
}
