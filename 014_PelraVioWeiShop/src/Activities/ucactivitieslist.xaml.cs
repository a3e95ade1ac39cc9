/*
 * Shows a paged list of shop activities from the management REST service, with a busy indicator
 * while each fetch runs. Every load goes through _initData(pageIndex): it hides the list, then on
 * a pool thread it reads all activities, gives any with index 0 a position and finds the highest
 * index. It then reads one page filtered by the search box text and hands that page back to the UI
 * thread. The highest index is kept in lastIndex and passed to the add dialog. Search, refresh and
 * a successful add reload from page 1, while the pager and the list's own refresh action reload
 * the current page.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WeiShop.Activities.Edit;
using PelraVio.WeiShop.Activities.List;
using PelraVio.WPFControls._Lib.Controls.Paging;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelraVio.WeiShop.Activities
{
    /// <summary>
    /// UCActivitiesList.xaml 的交互逻辑
    /// </summary>
    public partial class UCActivitiesList : KWPFUserControl
    {
        /// <summary>
        /// Highest activity index found by the last successful first-pass fetch. It stays 0 until
        /// such a fetch, and btAdd_Click passes it to the edit dialog.
        /// </summary>
        public int lastIndex { get; set; }
        public UCActivitiesList()
        {
            InitializeComponent();
            this.InitThemes();
            this.Loaded += new RoutedEventHandler(UCActivitiesList_Loaded);
        }

        /// <summary>
        /// 初始化color
        /// </summary>
        private void InitThemes()
        {
        }

        /// <summary>
        /// listView加载完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UCActivitiesList_Loaded(object sender, RoutedEventArgs e)
        {
            // Once: the list is loaded again each time its tab is shown, and the handlers must be
            // attached once.
            this.Loaded -= new RoutedEventHandler(UCActivitiesList_Loaded);
            // The pager's page size is set before the first fetch, so it uses the same size that
            // _initData sends as limit.
            _initDataPagerConfig();
            _initAction();
            _initData();
        }

        /// <summary>
        /// 初始化分页配置
        /// </summary>
        private void _initDataPagerConfig()
        {
            this.listActivitiesPager.PageSize = SoftEnv.PageSize;
        }

        /// <summary>
        /// 初始化按钮事件
        /// </summary>
        private void _initAction()
        {
            // Both handlers reload the page the pager currently shows rather than returning to
            // page 1.
            this.listActivitiesPager.PageChanged += new DataPager.PageChangedRouteEventHandler(listActivitiesPager_PageChanged);
            this.listActivities.RefreshAction += new Action(listActivities_RefreshAction);
        }

        /// <summary>
        /// 点击分页按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listActivitiesPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            _initData(this.listActivitiesPager.PageIndex);
        }

        private void listActivities_RefreshAction()
        {
            _initData(this.listActivitiesPager.PageIndex);
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void _initData()
        {
            // Starts from page 1. Search, refresh and a successful add all come through here.
            _initData(1);
        }

        #region 搜索数据

        /// <summary>
        /// The list is hidden, not collapsed, so its layout space stays reserved while the
        /// indicator shows.
        /// </summary>
        private void ShowBusy()
        {
            this.busyIndicator.IsBusy = true;
            this.listActivities.Visibility = System.Windows.Visibility.Hidden;
        }

        private void HideBusy()
        {
            this.busyIndicator.IsBusy = false;
            this.listActivities.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="pageIndex"></param>
        private void _initData(int pageIndex)
        {
            ShowBusy();
            // Read here on the UI thread because the pool thread below may not touch WPF controls.
            // The control, query and page reach the lambda as its arguments ts, q and pi.
            var queryString = this.txtUserName.Text;
            ThreadPoolHelper.QueueUserWorkItem(new Action<UCActivitiesList, string, int>((ts, q, pi) =>
            {
                // First pass: fetches all activities in one request (limit 1000000) to number
                // unindexed ones and find the highest index. If it fails, the page fetch below
                // still runs.
                SRestRequest sr = PelraVioRemote.GetWeiShopManageRestRequest();
                sr.AddParameter("offset", 0);
                sr.AddParameter("limit", 1000000);
                IResult<MActivity[]> iResult = sr.GET<MActivity[]>("/activity");
                if (iResult != null && iResult.success && iResult.data != null)
                {
                    // Starts at 1, so a successful but empty result still gives lastIndex 1.
                    var MaxIndex = 1;
                    for (int i = 0; i < iResult.data.Length; i++)
                    {
                        if (iResult.data[i].index == 0)
                        {
                            var ru = PelraVioRemote.GetWeiShopManageRestRequest();
                            ru.AddUrlSegment("activity_id", iResult.data[i]._id);
                            // An activity with index 0 gets Length + 1 - i, stored locally and
                            // sent with a PUT. With 3 activities, one at i = 0 gets 4 and one at i
                            // = 2 gets 2, so earlier items get higher numbers.
                            iResult.data[i].index = iResult.data.Length + 1 - i;
                            ru.AddParameter("index", iResult.data.Length + 1 - i);
                            ru.PUT("/activity/{activity_id}");
                        }
                        if (MaxIndex < iResult.data[i].index)
                        {
                            MaxIndex = iResult.data[i].index;
                        }
                    }
                    if (iResult.data != null)
                    {
                        // The list's MaxIndex mirrors the same value.
                        lastIndex = MaxIndex;
                        listActivities.MaxIndex = lastIndex;
                    }
                }

                SRestRequest restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                restRequest.AddParameter("q", q);
                // Second pass: one page filtered by q. Page 3 with a page size of 20 asks for
                // offset 40 and limit 20.
                restRequest.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                restRequest.AddParameter("limit", SoftEnv.PageSize);
                IResult<MActivity[]> result = restRequest.GET<MActivity[]>("/activity");
                // Invoke runs the rest on the UI thread and blocks the pool thread until it
                // finishes.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    this.HideBusy();
                    if (result.success && result.data != null)
                    {
                        // total is the count for the whole query, not for this page, and PageIndex
                        // is set to the page just loaded.
                        ts.listActivitiesPager.TotalCount = result.total;
                        ts.listActivitiesPager.PageIndex = pi;
                        _initListData(result.data);
                    }
                    else
                    {
                        SoftEnv.Logger.Error(result.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！");
                        // On failure the pager resets to page 1 with no items, and the list gets
                        // whatever data came back, which may be null.
                        ts.listActivitiesPager.TotalCount = 0;
                        ts.listActivitiesPager.PageIndex = 1;
                        _initListData(result.data);
                    }
                }));
            }), this, queryString, pageIndex);
        }

        /// <summary>
        /// Each load replaces the whole ItemsSource; no items are merged.
        /// </summary>
        private void _initListData(MActivity[] mActivities)
        {
            listActivities.ItemsSource = mActivities;
        }

        #endregion 搜索数据

        /// <summary>
        /// 添加活动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            // null means a new activity, and lastIndex is the highest index from the last fetch.
            WPFActivityEdit edit = new WPFActivityEdit(null, lastIndex);
            // The dialog is owned by the application's first window. Its result is a nullable
            // bool, and only true reloads the list.
            var result = this.wpfHelper.ShowDModalWindow("添加活动信息", edit, Application.Current.Windows[0]);
            if (result != null && (bool)result)
            {
                this._initData();
            }
        }

        /// <summary>
        /// 搜索活动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btSearch_Click(object sender, RoutedEventArgs e)
        {
            // Goes back to page 1 because new filter text can change the number of pages.
            this._initData();
        }

        /// <summary>
        /// 刷新列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            // Also reloads from page 1, keeping the current search text.
            this._initData();
        }
    }
}
