/*
 * Shows a paged list of shop friends fetched from the remote shop management REST service. When
 * the control loads, it sets the pager size, subscribes to pager and list events, then requests
 * page 1. Each fetch runs on a thread-pool worker and returns through the Dispatcher to update the
 * pager and list. Paging, the list's refresh callback, the add dialog and the refresh button all
 * go through the same loader.
 */
using System.Windows;
using PelraVio.SDK;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Threading;
using PelraVio.Main.Shop.Friend.Editors;

namespace PelraVio.Main.Shop.Friend
{
    /// <summary>
    /// UCWPFFriendList.xaml 的交互逻辑
    /// </summary>
    public partial class UCWPFFriendList : KWPFUserControl
    {
        public UCWPFFriendList()
        {
            InitializeComponent();

            Loaded += UCWPFFriendList_Loaded;
        }

        private void UCWPFFriendList_Loaded(object sender, RoutedEventArgs e)
        {

            // The pager size is set before the first fetch so that the pager's page count and the
            // request's limit both use SoftEnv.PageSize.
            _initDataPagerConfig();
            _initAction();
            _initData();
        }

        /// <summary>
        /// 获取列表数据
        /// </summary>
        /// <param name="pageIndex"></param>
        private void _initData(int pageIndex = 1)
        {
            // The busy indicator is switched on here on the UI thread and switched off only inside
            // the dispatched callback, on both success and failure.
            busyIndicator.BusyContent = "正在加载数据，请稍后...";
            busyIndicator.IsBusy = true;
            // The control and the page index are passed to the worker as arguments, and the
            // delegate reaches the UI only through ts.Dispatcher.
            ThreadPoolHelper.QueueUserWorkItem<UCWPFFriendList, int>(delegate( UCWPFFriendList ts, int pi)
                                                                             {


                                                                                 //通过微商城获取朋友列表

                                                       var client = PelraVioRemote.GetWeiShopManageRestRequest();

                                                                                 // Offset is the zero-based index of the page's first
                                                                                 // row: page 3 with a page size of 20 gives offset
                                                                                 // (3-1)*20 = 40 and limit 20, so rows 40 to 59 are
                                                                                 // requested.
                                                                                 client.AddParameter("offset", (pi-1) * SoftEnv.PageSize);
                                                                                 client.AddParameter("limit", SoftEnv.PageSize);
                                                                                 var result = client.GET<PelraVio.SDK.Models.Shop.MShopFriend[]>("/friend");


                                                                                 // The request completes on the worker, and Invoke
                                                                                 // runs the result handling on the UI thread, where
                                                                                 // the controls may be touched.
                                                                                 ts.Dispatcher.Invoke(() =>
                                                                                                          {
                                                                                                              ts.busyIndicator.IsBusy = false;
                                                                                                              if (result.success && result.data != null)
                                                                                                              {
                                                                                                                  // The total reported by the server, not the length
                                                                                                                  // of the returned array, drives the pager's page
                                                                                                                  // count.
                                                                                                                  ts.listPager.TotalCount = result.total;
                                                                                                                  ts.listPager.PageIndex = pi;
                                                                                                                  _initListData(result.data);
                                                                                                              }
                                                                                                              else
                                                                                                              {
                                                                                                                  // On failure the error message is logged and shown,
                                                                                                                  // and the pager is reset to an empty first page.
                                                                                                                  SoftEnv.Logger.Error(result.msg);
                                                                                                                  //请求数据出错，通知客户
                                                                                                                  ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                                                                                                                  ts.listPager.TotalCount = 0;
                                                                                                                  ts.listPager.PageIndex = 1;
                                                                                                                  _initListData(result.data);
                                                                                                              }
                                                                                                          });

                                                                             }, this, pageIndex);
            
        }


        /// <summary>
        /// 将数据应用到列表
        /// </summary>
        /// <param name="mShopFriend"></param>
        private  void _initListData(SDK.Models.Shop.MShopFriend[] mShopFriend)
        {
            // The array replaces the list's items as a whole, with nothing merged from the
            // previous page.
            listMusic.ItemSource = mShopFriend;
        }


        private void _initAction()
        {
            // Both events reload data: a page change keeps the chosen page, while the list's
            // refresh callback restarts at page 1.
            listPager.PageChanged += listPager_PageChanged;
            listMusic.RefreshAction += listSeries_RefreshAction;
        }

        /// <summary>
        /// 列表保存后重新加载数据
        /// </summary>
        private void listSeries_RefreshAction()
        {
            _initData();
        }


        /// <summary>
        /// 翻页触发列表数据刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listPager_PageChanged(object sender, PelraVio.WPFControls._Lib.Controls.Paging.PageChangedEventArgs e)
        {
            // Reads the page index from the pager itself rather than from the event arguments.
            _initData(listPager.PageIndex);
        }

        /// <summary>
        /// 初始化分页控件配置
        /// </summary>
        private void _initDataPagerConfig()
        {
            listPager.PageSize = SoftEnv.PageSize;
        }



        /// <summary>
        /// 添加按钮回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btAdd_Click(object sender, RoutedEventArgs e)
        {

            // The editor is created with null, and the list reloads from page 1 only when the
            // modal window returns true; false or null leaves the list as it is.
            var addEditor = new UCFriendEditor(null);

            var res = this.wpfHelper.ShowDModalWindow("添加地址信息", addEditor, Application.Current.Windows[0]); 

            if (res==true)
            {
                _initData();
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            // Reloads page 1, not the page currently shown.
            _initData();
        }
    }
}
