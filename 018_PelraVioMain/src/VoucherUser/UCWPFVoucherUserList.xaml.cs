/*
 * Shows the users of the shop's heart card in a paged list. When the control loads it sets the
 * pager's page size and wires the pager and list events. It then fetches the shop's vouchers on a
 * worker thread, keeps the first one in mVoucher, and loads page 1 of that voucher's users. Each
 * query runs on the thread pool and switches back to the UI thread through the Dispatcher to
 * update the busy indicator, pager and list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelraVio.WPFControls;
using Mivinex.Net;
using Mivinex.Net.Restful;
using PelraVio.SDK;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.SDK.Models;
using PelraVio;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Controls.Paging;

namespace PelraVio.Main.VoucherUser
{
    /// <summary>
    /// UCWPFVoucherUserList.xaml 的交互逻辑
    /// </summary>
    public partial class UCWPFVoucherUserList : KWPFUserControl
    {
        /// <summary>
        /// The voucher whose users are listed. _initVoucher sets it from the first voucher
        /// returned, and _initData refuses to query while it is null or has an empty _id.
        /// </summary>
        public MVoucher mVoucher;
        /// <summary>
        /// 构造函数
        /// </summary>
        public UCWPFVoucherUserList()
        {
            InitializeComponent();
            //初始化主题
            this.InitThemes();
            //加载成功的时候－
            this.Loaded += UCWPFMusicList_Loaded;
        }
        void UCWPFMusicList_Loaded(object sender, RoutedEventArgs e)
        {
            // The page size is set before the first query so the pager and the request limit use
            // the same SoftEnv.PageSize.
            _initDataPagerConfig();
            _initAction();
            // This voucher lookup starts the first page load itself once it succeeds.
            _initVoucher(1);
        }

        /// <summary>
        /// 初始化心意卡数据
        /// </summary>
        /// <param name="pageIndex"></param>
        void _initVoucher(int pageIndex = 1)
        {
            this.busyIndicator.BusyContent = "正在查询心意卡数据，请稍后...";
            this.busyIndicator.IsBusy = true;
            // The control is passed as ts and pageIndex as pi. The lookup always asks for the
            // first SoftEnv.PageSize vouchers at offset 0.
            Mivinex.Threading.ThreadPoolHelper.QueueUserWorkItem((ts, pi) =>
            {
                //创建请求对象
                SRestRequest request = PelraVioRemote.GetShopClientRestRequest(); request.Clear();
                request.AddParameter("offset", 0);
                request.AddParameter("limit", SoftEnv.PageSize);
                //获取数据
                var result = request.GET<MVoucher[]>(string.Format("/v1/shop/{0}/voucher", SoftEnv.Shop._id));
                if (result.success && result.data != null)
                {
                    //获取第一个心意卡
                    if (result.data.Length > 0)
                    {
                        // The field is set on the worker thread before Invoke, so _initData
                        // running inside the callback sees it.
                        ts.mVoucher = result.data[0];
                        // The busy indicator, the message box and _initData touch UI elements, so
                        // they must run on the Dispatcher thread.
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            //隐藏等待..
                            this.busyIndicator.IsBusy = false;
                            //初始化心意卡数据
                            _initData(1);
                        }));
                    }
                    else
                    {
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            //隐藏等待..
                            this.busyIndicator.IsBusy = false;
                            ts.wpfHelper.ShowMessage(string.Format("你未设置心意卡,请联系客服设置后重试！"), "");
                        }));
                    }
                }
                else
                {
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        //隐藏等待..
                        this.busyIndicator.IsBusy = false;
                        ts.wpfHelper.ShowMessage(string.Format("查询数据出错,请稍后重试！"), "");
                    }));
                }
            }, this, pageIndex);
        }

        /// <summary>
        /// 初始化事件
        /// </summary>
        void _initAction()
        {
            listPager.PageChanged += new DataPager.PageChangedRouteEventHandler(listPager_PageChanged);
            listVoucherUser.RefreshAction += new Action(listSeries_RefreshAction);
        }

        void listVoucherUser_RefreshAction()
        {
            _initData(listPager.PageIndex);
        }

        void _initData(int pageIndex = 1)
        {
            // Without a voucher id the request path cannot be built, so a message is shown and no
            // query is started.
            if (mVoucher == null || string.IsNullOrEmpty(mVoucher._id))
            {
                wpfHelper.ShowMessage(string.Format("你暂时未设置心意卡功能,请联系客服设置后使用！"), "");
                return;
            }

            this.busyIndicator.BusyContent = "正在加载数据，请稍后...";
            this.busyIndicator.IsBusy = true;
            // The HTTP call runs off the UI thread. The control and the requested page travel as
            // ts and pi.
            Mivinex.Threading.ThreadPoolHelper.QueueUserWorkItem((ts, pi) =>
            {
                //创建请求对象
                SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
                // Page numbers start at 1. If PageSize were 20, page 3 gives offset (3 - 1) * 20 =
                // 40.
                request.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                request.AddParameter("limit", SoftEnv.PageSize);
                //获取数据
                var result = request.GET<MVoucherUser[]>(string.Format("/v1/voucher/{0}/user", ts.mVoucher._id));
                //更新UI
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    //隐藏等待..
                    this.busyIndicator.IsBusy = false;
                    // On success the pager takes the server's total and the requested page, so its
                    // page count matches the rows shown.
                    if (result.success && result.data != null)
                    {
                        //设置分页
                        listPager.TotalCount = result.total;
                        listPager.PageIndex = pi;
                        _initListData(result.data);
                    }
                    else
                    {
                        // On failure the server message is logged before the user sees a generic
                        // error.
                        SoftEnv.Logger.Error(result.msg);
                        ts.wpfHelper.ShowMessage(string.Format("查询数据出错,请稍后重试！"), "");
                        //设置分页
                        listPager.TotalCount = 0;
                        listPager.PageIndex = 1;
                        // The pager is reset to zero records on page 1. The list receives
                        // result.data as it is, which may be null.
                        _initListData(result.data);
                    }
                }));
            }, this, pageIndex);
        }
        private void _initListData(MVoucherUser[] mVoucherUser)
        {
            this.listVoucherUser.ItemSource = mVoucherUser;
        }
        /// <summary>
        /// This handler is attached to the list's RefreshAction and reloads from page 1.
        /// </summary>
        void listSeries_RefreshAction()
        {
            _initData(1);
        }

        /// <summary>
        /// 分页事件处理
        /// </summary>
        void listPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            // The page number is read from the pager, not from the event arguments.
            _initData(listPager.PageIndex);
        }

        /// <summary>
        /// 初始化默认每页记录数
        /// </summary>
        void _initDataPagerConfig()
        {
            listPager.PageSize = SoftEnv.PageSize;
        }

        #region 各种事件处理
        /// <summary>
        /// 初始化主题
        /// </summary>
        void InitThemes()
        {
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            // Refresh restarts at page 1 with the stored voucher, without looking the voucher up
            // again.
            _initData(1);
        }
        private void btSearch_Click(object sender, RoutedEventArgs e)
        {
            // The search sends no filter criteria, so it reloads page 1 just as refresh does.
            _initData(1);
        }
        private void btReturn_Click(object sender, RoutedEventArgs e)
        {
            // Goes back through the main window that WPFHelper has registered.
            WPFHelper._RegisteredMainWindow.BackPageControl(FormPage.NULL);
        }
        #endregion
    }
}
