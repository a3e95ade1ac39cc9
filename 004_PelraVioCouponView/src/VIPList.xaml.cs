/*
 * Loads one page of users from the shop's REST endpoint and shows them in a list with a pager. On
 * Loaded it binds the nested view model, sets the pager's page size, hooks page changes and
 * fetches page 1. Each fetch hides the list behind a busy indicator and runs the GET on a thread
 * pool worker. The results are then marshalled back through the Dispatcher to update the pager
 * totals, the view model count and the list items. A page change runs the same fetch again with
 * the pager's current index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Controls.Paging;
using PelraVio.SDK;
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using Mivinex.Threading;
using PelraVio.Shop.Remote;
using Mivinex.Net.Restful;
using Mivinex.Resources;
namespace PelraVio.Coupon.View
{
    public partial class VIPList : KWPFUserControl
    {
        /// <summary>
        /// Becomes the DataContext on Loaded; it holds the shop and the total user count and raises
        /// change notifications for both.
        /// </summary>
        public VIPViewModel vipViewModel = new VIPViewModel();
        /// <summary>
        /// 构造函数。
        /// </summary>
        public VIPList()
        {
            InitializeComponent();
            this.Loaded += VIPList_Loaded;
        }

        /// <summary>
        /// Loaded 事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VIPList_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = vipViewModel;
            _initDataPagerConfig();
            _initAction();
            _initData();

        }

        #region 私有 方法
        #region View数据源页面事件
        /// <summary>
        /// 初始化列表操作。
        /// </summary>
        private void _initAction()
        {
            this.listVIPPager.PageChanged += new DataPager.PageChangedRouteEventHandler(listVIPPager_PageChanged);//分页操作
        }
        #endregion

        #region View数据源页面数据
        /// <summary>
        /// 初始化分页插件配置。
        /// </summary>
        private void _initDataPagerConfig()
        {
            // The pager has to use the same page size as the offset and limit built in _initData,
            // or its page numbers would not match the rows fetched.
            this.listVIPPager.PageSize = SoftEnv.PageSize;//同步服务器分页大小
        }
        /// <summary>
        /// 分页改变事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void listVIPPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Fetches again for the page the pager now shows.
            _initData(this.listVIPPager.PageIndex);//刷新页面数据源页面
        }
        /// <summary>
        /// 查询数据源页面数据
        /// </summary>
        /// <param name="pageIndex"></param>
        private void _initData(int pageIndex=1)
        {
            ShowBusy();//开启Busy
            vipViewModel._Shop = this.wpfHelper.Passport;
            this.busyIndicator.IsBusy = true;
            // The control and page index go in as state (ts, pi), so the blocking GET runs off the
            // UI thread.
            ThreadPoolHelper.QueueUserWorkItem<VIPList, int>((ts, pi) => 
            {
                SRestRequest restRequest = PelraVioRemote.GetShopClientRestRequest(); ;
                // Example: page 3 with a page size of 20 gives offset 40 and limit 20, i.e. rows
                // 41 to 60.
                restRequest.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                restRequest.AddParameter("limit", SoftEnv.PageSize);
                IResult<MUser[]> iResult = restRequest.GET<MUser[]>("/user");
                // WPF elements may only be touched on their dispatcher thread; Invoke runs this
                // block there and waits for it to finish.
                ts.Dispatcher.Invoke(new Action(() => 
                {
                    HideBusy();//关闭Busy
                    if (iResult.success && iResult.data != null)
                    {
                        // total is the count across all pages, which the pager needs to work out
                        // the number of pages.
                        ts.listVIPPager.TotalCount = iResult.total;
                        ts.vipViewModel._Count = iResult.total;
                        ts.listVIPPager.PageIndex = pi;
                        _initListData(iResult.data);
                    }
                    else {
                        // On failure or null data, logs the message, tells the user, and resets
                        // the count and the pager to page 1.
                        SoftEnv.Logger.Error(iResult.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                        ts.listVIPPager.TotalCount = 0;
                        ts.vipViewModel._Count = 0;
                        ts.listVIPPager.PageIndex = 1;
                        _initListData(iResult.data);
                    }
                })); 
            }, this, pageIndex);
        }
        /// <summary>
        /// 初始化数据源页面数据
        /// </summary>
        /// <param name="mUsers"></param>
        private void _initListData(MUser[] mUsers)
        {
            // Replaces the whole item set; a null array leaves the list empty.
            listVIP.ItemsSource = mUsers;
        }
        /// <summary>
        /// Collapses the list while loading so old rows stay hidden; HideBusy restores it.
        /// </summary>
        private void ShowBusy() {
            this.busyIndicator.IsBusy = true;
            this.listVIP.Visibility = Visibility.Collapsed;
        }
        private void HideBusy()
        {
            this.busyIndicator.IsBusy = false;
            this.listVIP.Visibility = Visibility.Visible;
        }
        #endregion
        #endregion

        public object listVIP_RefreshAction { get; set; }

        #region VIPViewModel
        /// <summary>
        /// Nested view model whose setters raise OnPropertyChanged with the public property name,
        /// so bindings to _Shop and _Count refresh.
        /// </summary>
        public class VIPViewModel : KKNotifyPropertyChanged
        {
            private MShop shop { get; set; }
            public MShop _Shop
            {
                get { return shop; }
                set
                {
                    shop = value;
                    this.OnPropertyChanged("_Shop");
                }
            }
            private int count { get; set; }
            public int _Count
            {
                get { return count; }
                set
                {
                    count = value;
                    this.OnPropertyChanged("_Count");
                }
            }
        }
        #endregion

    }
}
