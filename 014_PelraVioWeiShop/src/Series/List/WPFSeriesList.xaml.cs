/*
 * Shows series as a list whose rows have buttons to toggle online state, edit, move up or down,
 * and move to top. Setting ItemsSource either shows the empty message or binds the array after
 * giving each series a cover path. The cover is the cached jpg of the series' last photo if
 * present; otherwise the default image is shown while a thread-pool task downloads the cover. Row
 * actions call the shop management REST API and, on success, raise RefreshAction so the host
 * reloads. The host also sets MaxIndex, which move-to-top uses as its target.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using PelraVio.WPFControls;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using Mivinex.Net.Restful;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Controls.Paging;
using Mivinex.Resources;
using PelraVio.WPFControls._Lib.Validate;
using Mivinex.Threading;
using System.Windows.Media.Animation;
using System.IO;

using PelraVio.WeiShop.Series.Edit;

namespace PelraVio.WeiShop.Series.List
{
    /// <summary>
    /// WPFSeriesList.xaml 的交互逻辑
    /// </summary>
    public partial class WPFSeriesList : KWPFUserControl
    {
        /// <summary>
        /// 每一次刷新需要触发的事件
        /// </summary>
        public event Action RefreshAction;
        public WPFSeriesList()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The getter returns the bound array, which is the same array last assigned, because
        /// InitImageForData edits elements in place and returns its argument; a null or empty value
        /// only switches visibility and leaves the earlier binding in place.
        /// </summary>
        public MSeries[] ItemsSource
        {
            get
            {
                return (MSeries[])lsDataList.ItemsSource;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    tbEmptyMsg.Visibility = System.Windows.Visibility.Visible;
                    lsDataList.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                lsDataList.ItemsSource = InitImageForData(value);
                tbEmptyMsg.Visibility = System.Windows.Visibility.Collapsed;
                lsDataList.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 最大序号
        /// </summary>
        public int MaxIndex { get; set; }

        /// <summary>
        /// Loops over every series and sets its path to a local file, the default image, or the
        /// default image plus a queued download that later replaces it.
        /// </summary>
        private MSeries[] InitImageForData(MSeries[] value)
        {
            string default_img = @"pack://application:,,,/PelraVio.WeiShop;component/Resources/nophoto.gif";
            for (int i = 0; i < value.Count(); i++)
            {

                //设置封面，判定为套系照片最后一张
                if (value[i].photos.Count() > 0)
                {
                    // Example: series id S whose last photo has id P maps to BaseDirectory +
                    // "series\S\P.jpg"; the last photo is taken as the cover.
                    string path = SoftEnv.BaseDirectory + "series\\" + value[i]._id + "\\" + value[i].photos[value[i].photos.Count() - 1]._id + ".jpg";
                    if (File.Exists(path))
                    {
                        value[i].path = path;
                        continue;
                    }
                    else
                    {
                        //下载
                        value[i].path = default_img;
                        // The control, save path and series are passed in as ts, savePath and v.
                        ThreadPoolHelper.QueueUserWorkItem((ts, savePath, v) =>
                        {
                            // Checked again because the work item runs later, and the file may
                            // have appeared meanwhile.
                            if (File.Exists(savePath) == false && v != null && v.photos.Length > 0)
                            {
                                string thumbnail_url = v.photos[v.photos.Count() - 1].path;
                                SRestRequest http = new SRestRequest(SoftEnv.ShopClientResourceURL);
                                try
                                {
                                    // Tries the thumbnail form first by appending "/100" to the
                                    // photo path; if that throws, the catch downloads the full
                                    // image at the plain path into the same file.
                                    http.Download(thumbnail_url+"/100", savePath);
                                    // The path is assigned through the parent's dispatcher so the
                                    // change happens on the UI thread rather than the pool thread.
                                    ts.Parent.Dispatcher.Invoke(new Action(() =>
                                    {
                                        v.path = savePath;
                                    }));
                                }
                                catch (Exception ex)
                                {
                                    SoftEnv.Logger.Fatal("下载缩略图失败", ex);
                                    try
                                    {
                                        SoftEnv.Logger.Fatal("开始下载原图");
                                        http.Download(thumbnail_url, savePath);
                                        ts.Parent.Dispatcher.Invoke(new Action(() =>
                                        {
                                            v.path = savePath;
                                        }));
                                    }
                                    catch (Exception ex2)
                                    {
                                        SoftEnv.Logger.Fatal("下载原图失败", ex2);
                                    }
                                }
                            }
                        }, this, path, value[i]);
                    }
                }
                else
                {
                    value[i].path = default_img;
                    continue;
                }
            }
            return value;
        }

        /// <summary>
        /// Attached to the row Grid: sender is the Grid, whose Tag holds the row's series, and
        /// e.Source is the button pressed, chosen by its Name. Unknown names do nothing, and the
        /// event is always marked handled so it stops bubbling.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            var elementPressed = e.Source as System.Windows.FrameworkElement;
            MSeries MSeries = (MSeries)grid.Tag;
            switch (elementPressed.Name)
            {
                case "btnOnline":
                    //上下架
                    _OnlineInfo(MSeries, grid);
                    break;
                case "btEdit":
                    //编辑信息
                    _EditInfo(MSeries, grid);
                    break;
                case "btUp":
                    UpOne(MSeries, grid);
                    break;
                case "btDown":
                    DownOne(MSeries, grid);
                    break;
                case "btTop":
                    TopOne(MSeries, grid);
                    break;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Asks the server to move the series from its current index to one past MaxIndex, e.g.
        /// index 3 with MaxIndex 10 posts /series/from/3/to/11; the new order comes from the reload
        /// that RefreshAction triggers.
        /// </summary>
        private void TopOne(MSeries MSeries, Grid grid)
        {
            SRestRequest http = PelraVioRemote.GetWeiShopManageRestRequest();
            IResult result = http.POST("/series/from/" + MSeries.index + "/to/" + (MaxIndex + 1));
            if (result.success)
            {
                if (RefreshAction != null)
                {
                    RefreshAction();
                }
            }
            else
            {
                SoftEnv.Logger.Info("套系" + result.msg + "失败");
                wpfHelper.ShowMessage("置顶失败", "");
            }
        }

        /// <summary>
        /// Finds the row by _id, swaps its index with the next row's, and PUTs each series' new
        /// index; the list reloads only if both PUTs succeed. Example: indexes 5 then 4 become 4
        /// then 5.
        /// </summary>
        private void DownOne(MSeries MSeries, Grid grid)
        {
            for (int i = 0; i < ItemsSource.Length; i++)
            {
                var item = ItemsSource[i];
                if (item._id == MSeries._id)
                {
                    // The last row has no row below it, so nothing is sent.
                    if (i == ItemsSource.Length - 1)
                    {
                        wpfHelper.ShowMessage("已经是最后一个了。","");
                        return;
                    }
                    MSeries next_album = ItemsSource[i + 1];
                    var change = next_album.index;
                    next_album.index = item.index;
                    item.index = change;
                    SRestRequest http = PelraVioRemote.GetWeiShopManageRestRequest();
                    http.AddUrlSegment("series_id", next_album._id);
                    http.AddParameter("index", next_album.index);
                    var result = http.PUT("/series/{series_id}"); 
                    
                    SRestRequest http2 = PelraVioRemote.GetWeiShopManageRestRequest();
                    http2.AddUrlSegment("series_id", item._id);
                    http2.AddParameter("index", item.index);
                    var result2 = http2.PUT("/series/{series_id}");
                    if (result.success && result2.success)
                    {
                        if (RefreshAction != null)
                        {
                            RefreshAction();
                        }
                        break;
                    }
                    else
                    {
                        SoftEnv.Logger.Info(result.msg);
                        wpfHelper.ShowMessage("修改排序失败", "");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of DownOne that swaps with the previous row; the first row is refused.
        /// </summary>
        private void UpOne(MSeries MSeries, Grid grid)
        {
            for (int i = 0; i < ItemsSource.Length; i++)
            {
                var item = ItemsSource[i];
                if (item._id == MSeries._id)
                {
                    if (i == 0)
                    {
                        wpfHelper.ShowMessage("已经是第一个了。","");
                        return;
                    }
                    MSeries next_album = ItemsSource[i - 1];
                    var change = next_album.index;
                    next_album.index = item.index;
                    item.index = change;
                    SRestRequest http = PelraVioRemote.GetWeiShopManageRestRequest();
                    http.AddUrlSegment("series_id", next_album._id);
                    http.AddParameter("index", next_album.index);
                    var result = http.PUT("/series/{series_id}"); 

                    SRestRequest http2 = PelraVioRemote.GetWeiShopManageRestRequest();
                    http2.AddUrlSegment("series_id", item._id);
                    http2.AddParameter("index", item.index);
                    var result2 = http2.PUT("/series/{series_id}");
                    if (result.success && result2.success)
                    {
                        if (RefreshAction != null)
                        {
                            RefreshAction();
                        }
                        break;
                    }
                    else
                    {
                        SoftEnv.Logger.Info("套系" + result.msg + "失败");
                        wpfHelper.ShowMessage("修改排序失败", "");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 上下架事件
        /// </summary>
        /// <param name="MSeries"></param>
        /// <param name="grid"></param>
        private void _OnlineInfo(MSeries MSeries, Grid grid)
        {
            if (MSeries != null)
            {
                SRestRequest http = PelraVioRemote.GetWeiShopManageRestRequest();
                http.AddUrlSegment("series_id", MSeries._id);
                // Sends the negated flag as lowercase "true" or "false".
                http.AddParameter("online", (!MSeries.online).ToString().ToLower());
                string msg = "";
                // The message word is picked from the state before the request; the local flag is
                // flipped only after the server reports success.
                if (MSeries.online)
                {
                    msg = "下架";
                }
                else
                {
                    msg = "上架";
                }
                var result = http.PUT("/series/{series_id}");
                if (result.success)
                {
                    SoftEnv.Logger.Info("套系" + MSeries._id + msg + "成功");
                    MSeries.online = !MSeries.online;
                    wpfHelper.ShowMessage("套系" + msg + "成功", "");
                    if (RefreshAction != null)
                    {
                        RefreshAction();
                    }
                }
                else
                {
                    SoftEnv.Logger.Info("套系" + MSeries._id + msg + "失败");
                    wpfHelper.ShowMessage("套系" + msg + "失败", "");
                }
            }
        }
        #region 编辑信息

        /// <summary>
        /// 给予指定对象编辑
        /// </summary>
        /// <param name="mSeries"></param>
        /// <param name="grid"></param>
        private void _EditInfo(MSeries mSeries, Grid grid)
        {
            // Opens the edit dialog modally, owned by the application's first window; the list
            // reloads only when the dialog returns true.
            var form = new WPFSeriesEdit(mSeries, 0);
            var dialogResult = wpfHelper.ShowDModalWindow("编辑套系信息", form, App.Current.Windows[0]);
            if (dialogResult == true && RefreshAction != null)
            {
                RefreshAction();
            }
        }

        #endregion
    }
}
