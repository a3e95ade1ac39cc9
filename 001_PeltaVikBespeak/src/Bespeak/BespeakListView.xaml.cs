/*
 * Shows a paged list of bespeak records fetched from the shop service. On load it sets the pager's
 * page size, requests page 1, then wires the pager's page change and the child list's refresh
 * event so that each reloads the current page. Each load runs on a thread-pool worker. The results
 * are marshalled back through the Dispatcher, where the busy indicator is hidden and the pager and
 * list are updated.
 */
using PelraVio.SDK;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Threading;
using System;
using System.Windows;

namespace PeltaVik.Bespeak.Bespeak
{
    /// <summary>
    /// BespeakListView.xaml 的交互逻辑
    /// </summary>
    public partial class BespeakListView : KWPFUserControl
    {
        public BespeakListView()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(BespeakListView_Loaded);
        }

        private void BespeakListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Page size is set before the first request so the pager and the request's offset and
            // limit use the same SoftEnv.PageSize.
            _initDataPagerConfig();
            _InitData();
            _InitControlsAction();
        }

        private void _initDataPagerConfig()
        {
            listPager.PageSize = SoftEnv.PageSize;
        }

        private void _InitData()
        {
            _InitData(1);
        }

        private void _InitData(int pageIndex)
        {
            ShowBusy();
            // The view and the page index are passed in as state, so the worker reaches the
            // controls only through ts and the page only through pi.
            ThreadPoolHelper.QueueUserWorkItem<BespeakListView, int>((ts, pi) =>
            {

                var request = PelraVioRemote.GetShopClientRestRequest();
                // Page numbers are 1-based, so page 3 with a page size of 20 gives offset 40.
                request.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                request.AddParameter("limit", SoftEnv.PageSize);
                var _remoteResult = request.GET<PelraVio.SDK.Models.MBespeak[]>("/bespeak");
                // The controls may only be touched on the UI thread, so all result handling is
                // posted back through the view's Dispatcher.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    HideBusy();
                    // A successful call with null data is treated as a failure too.
                    if (_remoteResult.success && _remoteResult.data != null)
                    {
                        ts.listPager.TotalCount = _remoteResult.total;

                        ts.listPager.PageIndex = pi;
                        _InitListControlsData(_remoteResult.data);

                    }
                    else
                    {
                        SoftEnv.Logger.Error(_remoteResult.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                        ts.listPager.TotalCount = 0;
                        ts.listPager.PageIndex = 1;
                        // Data here may be null, in which case the child list shows its empty
                        // message instead of rows.
                        _InitListControlsData(_remoteResult.data);
                    }

                }));


            }, this, pageIndex);
        }

        private void _InitListControlsData(PelraVio.SDK.Models.MBespeak[] mBespeak)
        {
            wpfCustomerList.ItemsSource = mBespeak;
        }

        private void ShowBusy()
        {
            busyIndicator.IsBusy = true;
            // The list is hidden while loading and shown again by HideBusy once the result
            // arrives.
            wpfCustomerList.Visibility = Visibility.Hidden;
        }

        private void HideBusy()
        {
            busyIndicator.IsBusy = false;
            wpfCustomerList.Visibility = Visibility.Visible;
        }

        private void _InitControlsAction()
        {
            listPager.PageChanged += new global::PelraVio.WPFControls._Lib.Controls.Paging.DataPager.PageChangedRouteEventHandler(listPager_PageChanged);

            wpfCustomerList.RefeshListAction += new Action(wpfCustomerList_RefeshListAction);
        }

        private void listPager_PageChanged(object sender, global::PelraVio.WPFControls._Lib.Controls.Paging.PageChangedEventArgs e)
        {
            _InitData(listPager.PageIndex);
        }

        /// <summary>
        /// A refresh from the child list reloads whichever page the pager currently shows.
        /// </summary>
        private void wpfCustomerList_RefeshListAction()
        {
            _InitData(listPager.PageIndex);
        }
    }
}
