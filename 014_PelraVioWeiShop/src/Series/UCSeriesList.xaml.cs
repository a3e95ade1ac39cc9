/*
 * Hosts the series list, loads data on a thread-pool thread and applies it on the UI thread. Each
 * load first fetches every series, gives any with index 0 a new index, and records the largest
 * index as LastIndex, which is passed to the child as MaxIndex. It then fetches the requested
 * page, filtered by the search text, and updates the pager and the child list. Paging and the
 * child's RefreshAction reload the current page, while search, refresh and adding a series reload
 * from page 1.
 */
using System;
using Microsoft.Windows.Controls;
using PelraVio.WPFControls;

using PelraVio.SDK;
using PelraVio.SDK.Models;
using Mivinex.Net.Restful;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Controls.Paging;
using Mivinex.Resources;
using PelraVio.WPFControls._Lib.Validate;
using Mivinex.Threading;
using System.Windows.Media.Animation;
using PelraVio.Shop.Remote;
using PelraVio.WeiShop.Series.Edit;

namespace PelraVio.WeiShop.Series
{
    /// <summary>
    /// UCSeriesList.xaml 的交互逻辑
    /// </summary>
    public partial class UCSeriesList : KWPFUserControl
    {
        public UCSeriesList()
        {
            InitializeComponent();
            InitThemes();
            this.Loaded += UCSeriesList_Loaded;
        }

        private void InitThemes()
        {
        }

        private void UCSeriesList_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Once: the list is loaded again each time its tab is shown, and the handlers must be
            // attached once.
            this.Loaded -= UCSeriesList_Loaded;
            _initDataPagerConfig();
            _initAction();
            _initData();
        }

        private void _initDataPagerConfig()
        {
            listPager.PageSize = SoftEnv.PageSize;
            listPager.PageChanged += listPager_PageChanged;
        }

        private void _initAction()
        {
            listSeries.RefreshAction += listSeries_RefreshAction;
        }

        /// <summary>
        /// Reloads at the pager's index so the current page is kept.
        /// </summary>
        private void listPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            _initData(listPager.PageIndex);
        }

        private void listSeries_RefreshAction()
        {
            _initData(listPager.PageIndex);
        }

        /// <summary>
        /// 设置默认的
        /// </summary>
        private void _initData()
        {
            // Starts at page 1; search, refresh and add all come through here.
            _initData(1);
        }

        private void ShowBusy()
        {
            busyIndicator.IsBusy = true;
            listSeries.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void HideBusy()
        {
            busyIndicator.IsBusy = false;
            listSeries.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 每次加载数据
        /// </summary>
        private void _initData(int pageIndex)
        {
            ShowBusy();
            // The search text is read here on the UI thread, before the work is queued.
            string query = txtUserName.Text;
            ThreadPoolHelper.QueueUserWorkItem<UCSeriesList, string, int>((ts, q, pi) =>
                {
                    SRestRequest http = PelraVioRemote.GetWeiShopManageRestRequest();
                    http.AddParameter("offset", 0);
                    // Offset 0 with this limit fetches all series in one request, so the index
                    // pass sees every item.
                    http.AddParameter("limit", 1000000);
                    var _result = http.GET<MSeries[]>("/series");
                    if (_result != null && _result.success == true && _result.data != null)
                    {

                        // Starts at 1, so LastIndex is 1 when there are no series.
                        int max = 1;
                        for (int i = 0; i < _result.data.Length; i++)
                        {
                            if (_result.data[i].index == 0)
                            {
                                SRestRequest http_ = PelraVioRemote.GetWeiShopManageRestRequest();
                                http_.AddUrlSegment("series_id", _result.data[i]._id);
                                // Assigns Length + 1 - i locally and on the server: with 5 series,
                                // a zero index at position 0 becomes 6 and at position 4 becomes
                                // 2. The local value lets the max check below count it.
                                _result.data[i].index = _result.data.Length + 1 - i;
                                http_.AddParameter("index", _result.data.Length + 1 - i);
                                http_.PUT("/series/{series_id}");
                            }
                            if (max < _result.data[i].index)
                            {
                                max = _result.data[i].index;
                            }
                        }
                        if (_result.data != null)
                        {
                            // LastIndex changes only when the full fetch succeeds; otherwise it
                            // keeps its previous value.
                            this.LastIndex = max;
                            listSeries.MaxIndex = LastIndex;
                        }
                    }
                    SRestRequest rest=PelraVioRemote.GetWeiShopManageRestRequest();
                    rest.AddParameter("q", query);
                    // One-based page to offset: page 3 with page size 20 gives offset 40.
                    rest.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                    rest.AddParameter("limit", SoftEnv.PageSize);
                    var result=rest.GET<MSeries[]>("/series");
                    // Busy state, pager and list are touched only inside this dispatcher call, on
                    // the UI thread.
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        HideBusy();
                        if (result.success && result.data != null)
                        {
                            ts.listPager.TotalCount = result.total;
                            ts.listPager.PageIndex = pi;
                            _initListData(result.data);
                        }
                        else
                        {
                            SoftEnv.Logger.Error(result.msg);
                            ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！","");
                            // On failure the pager goes back to page 1 with no items, and the
                            // child gets whatever data came back, which may be null, so it shows
                            // its empty message.
                            ts.listPager.TotalCount = 0;
                            ts.listPager.PageIndex = 1;
                            _initListData(result.data);
                        }
                    }));
                }, this, query, pageIndex);
        }

        private void _initListData(MSeries[] mSeries)
        {
            listSeries.ItemsSource = mSeries;
        }

        #region 按钮事件

        private void btAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           
            // The dialog gets LastIndex; the list reloads afterwards whatever the dialog returns.
            WPFSeriesEdit ucform = new WPFSeriesEdit(null,LastIndex);
            wpfHelper.ShowDModalWindow("添加套系信息", ucform, App.Current.Windows[0]);
            _initData();
            _initData();
        }

        /// <summary>
        /// Largest series index from the last successful full fetch, also given to the child as
        /// MaxIndex.
        /// </summary>
        public int LastIndex { get; set; }

        private void btSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _initData();
        }

        private void btReflash_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _initData();
        }

        #endregion
    }
}
