/*
 * Shows a list of activities with thumbnails and lets the user take an activity online or offline,
 * edit it, move it up or down, or move it to the top. Setting ItemsSource either shows the empty
 * message or gives each item an image path: a cached local file, or a placeholder while a
 * background download runs. Clicks bubble up to a Grid whose Tag holds the activity, and the
 * clicked element's Name picks the action. Each successful change made on the server raises
 * RefreshAction, so the owner must reload the list. TopOne depends on the owner setting MaxIndex
 * first.
 */
using System.Linq;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.Shop.Remote;
using PelraVio.WeiShop.Activities.Edit;
namespace PelraVio.WeiShop.Activities.List
{
    public partial class WPFActivitiesList : KWPFUserControl
    {
        public event Action RefreshAction;
        /// <summary>
        /// Runs on a thread-pool thread. It does nothing if the file already exists, for example
        /// when another queued job has already fetched it. It first tries the sized variant of the
        /// last photo and then falls back to the full image. On success it sets v.path on the
        /// control's dispatcher thread instead of on the pool thread.
        /// </summary>
        private static Action<WPFActivitiesList, string, MActivity> _imgCK = (ts, savePath, v) =>
        {
            if (!File.Exists(savePath))
                if (v != null)
                    if (v.photos.Length>0)
                    {
                        // The last photo is used so the download matches the file name that
                        // InitImageForData built from the last photo's _id.
                        string path = v.photos[v.photos.Count() - 1].path;
                        SRestRequest req = new SRestRequest(SoftEnv.ShopClientResourceURL);
                        //读取图片
                        //根据图片文件是否存在判断下载哪个图片
                        try
                        {
                            // A photo path "p" is requested as "p/100". The result is written
                            // straight to savePath in the activity's cache folder.
                            req.Download(path + "/" + 100, savePath);
                            ts.Dispatcher.Invoke(new Action(() => v.path = savePath));
                        }
                        catch (Exception ex)
                        {
                            SoftEnv.Logger.Fatal("下载缩略图失败", ex);
                            // The fallback writes the full-size image to the same savePath. If
                            // that also fails, it is only logged and the placeholder stays.
                            try
                            {
                                SoftEnv.Logger.Fatal("开始下载原图");
                                req.Download(path, savePath);
                                ts.Dispatcher.Invoke(new Action(() => { v.path = savePath; }));
                            }
                            catch (Exception ef)
                            {
                                SoftEnv.Logger.Fatal("下载原图失败", ef);
                            }
                        }
                    }
        };
        public WPFActivitiesList()
        {
            InitializeComponent();
        }

        #region 所需属性
        /// <summary>
        /// The getter returns null when the list's ItemsSource is not an MActivity array. A null or
        /// empty value collapses the list and shows tbEmptyMsg instead.
        /// </summary>
        public MActivity[] ItemsSource
        {
            get
            {
                return lsDataList.ItemsSource as MActivity[];
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    lsDataList.Visibility = System.Windows.Visibility.Collapsed;
                    tbEmptyMsg.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lsDataList.ItemsSource = InitImageForData(value);
                    tbEmptyMsg.Visibility = System.Windows.Visibility.Collapsed;
                    lsDataList.Visibility = System.Windows.Visibility.Visible;
                }

            }
        }
        /// <summary>
        /// TopOne uses this as the ceiling, moving the chosen activity to MaxIndex + 1.
        /// </summary>
        public int MaxIndex { get; set; }
        #endregion
        #region 元素方法
        /// <summary>
        /// 给图片赋值
        /// </summary>
        private MActivity[] InitImageForData(MActivity[] value) {
            string path = "pack://application:,,,/PelraVio.WeiShop;component/Resources/nophoto.gif";
            for (int i = 0; i < value.Count(); i++)
            {
                if (value[i].photos.Count() > 0)
                {
                    string _impath = SoftEnv.BaseDirectory + "activity\\" + value[i]._id + "\\" + value[i].photos[value[i].photos.Count() - 1]._id + ".jpg";
                    if (File.Exists(_impath))
                    {
                        value[i].path = _impath;
                    }
                    else
                    {
                        value[i].path = path;
                        // The item shows the placeholder until _imgCK finishes and replaces path
                        // with the downloaded file.
                        ThreadPoolHelper.QueueUserWorkItem<WPFActivitiesList, string, MActivity>(_imgCK, this, _impath, value[i]);
                    }
                }
                else
                {
                    value[i].path = path;
                }

            }
            return value;
        }
        #endregion
        #region 触发事件
        /// <summary>
        /// 按钮点击事件
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The handler is attached to the Grid, so sender is the row and e.Source is the button
            // actually clicked. Marking the event Handled stops it from bubbling further.
            Grid g = sender as Grid;
            FrameworkElement f = e.Source as FrameworkElement;
            MActivity ctxObj = (sender as Grid).Tag as MActivity;
            switch (f.Name)
            {
                case "btnOnline":
                    _OnlineInfo(ctxObj, g);
                    break;

                case "btEdit":
                    _EditInfo(ctxObj, g);
                    break;
                case "btUp":
                    UpOne(ctxObj,g);
                    break;
                case "btDown":
                    DownOne(ctxObj, g);
                    break;
                case "btTop":
                    TopOne(ctxObj, g);
                    break;
                default:
                    break;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Sends a single POST from the current index to MaxIndex + 1. For example, index 3 with
        /// MaxIndex 10 becomes "/activity/from/3/to/11". The list updates only through
        /// RefreshAction.
        /// </summary>
        private void TopOne(MActivity MActivity, Grid grid)
        {
            SRestRequest paramReq = PelraVioRemote.GetWeiShopManageRestRequest();
            IResult result = paramReq.POST("/activity/from/" + MActivity.index + "/to/" + (MaxIndex + 1));
            if (result.success)
            {
                if (RefreshAction != null)
                    RefreshAction();
            }
            else
            {
                SoftEnv.Logger.Info("套系" + result.msg + "失败");
                wpfHelper.ShowMessage("置顶失败", "");
            }
        }
        private void DownOne(MActivity MActivity, Grid grid)
        {
            // Finds the activity by _id in the current ItemsSource and swaps its index with the
            // next item's. If the items at positions 2 and 3 have indexes 5 and 4, they end with 4
            // and 5. The local swap happens before either request is sent.
            for (int i = 0; i < ItemsSource.Length; i++)
            {
                MActivity item = ItemsSource[i];
                if (item._id == MActivity._id)
                {
                    if (i == ItemsSource.Length - 1)
                    {
                        wpfHelper.ShowMessage("已经是最后一个了。", "");
                        return;
                    }
                    MActivity downOne = ItemsSource[i + 1];
                    //交换他们的序列
                    int index = downOne.index;
                    downOne.index = item.index;
                    item.index = index;

                    // Each item is saved with its own PUT, so two requests are made and each
                    // carries only its new index.
                    SRestRequest paramReq = PelraVioRemote.GetWeiShopManageRestRequest();
                    paramReq.AddUrlSegment("activity_id", downOne._id);
                    paramReq.AddParameter("index", downOne.index);
                    IResult result = paramReq.PUT("/activity/{activity_id}");
                    //提交到服务器去
                    SRestRequest paramReq1 = PelraVioRemote.GetWeiShopManageRestRequest();
                    paramReq1.AddUrlSegment("activity_id", item._id);
                    paramReq1.AddParameter("index", item.index);
                    IResult result1 = paramReq1.PUT("/activity/{activity_id}");
                    // The list is refreshed only when both PUTs succeed. The log records only the
                    // first request's message.
                    if (result.success && result1.success)
                    {
                        if (RefreshAction != null)
                            RefreshAction();
                    }
                    else
                    {
                        SoftEnv.Logger.Info("活动" + result.msg + "失败");
                        wpfHelper.ShowMessage("修改排序失败", "");
                    }
                    break;
                }
            }
        }
        private void UpOne(MActivity MActivity, Grid grid)
        {
            // Mirrors DownOne but swaps with the previous item. The first row is refused with a
            // message instead of being sent.
            for (int i = 0; i < ItemsSource.Length; i++)
            {
                MActivity item = ItemsSource[i];
                if (item._id == MActivity._id)
                {
                    if (i == 0)
                    {
                        wpfHelper.ShowMessage("已经是第一个了。", "");
                        return;
                    }
                    MActivity upOne = ItemsSource[i - 1];
                    //交换他们的序列
                    int index = upOne.index;
                    upOne.index = item.index;
                    item.index = index;
                    //提交到服务器去
                    SRestRequest paramReq = PelraVioRemote.GetWeiShopManageRestRequest();
                    paramReq.AddUrlSegment("activity_id", upOne._id);
                    paramReq.AddParameter("index", upOne.index);
                    IResult result = paramReq.PUT("/activity/{activity_id}");
                    //提交到服务器去
                    SRestRequest paramReq1 = PelraVioRemote.GetWeiShopManageRestRequest();
                    paramReq1.AddUrlSegment("activity_id", item._id);
                    paramReq1.AddParameter("index", item.index);
                    IResult result1 = paramReq1.PUT("/activity/{activity_id}");
                    if (result.success && result1.success)
                    {
                        if (RefreshAction != null)
                            RefreshAction();
                    }
                    else
                    {
                        SoftEnv.Logger.Info("活动" + result.msg + "失败");
                        wpfHelper.ShowMessage("修改排序失败", "");
                    }
                    break;
                }
            }
        }
        private void _OnlineInfo(MActivity MActivity, Grid grid)
        {
            if (MActivity != null)
            {
                SRestRequest paramReq = PelraVioRemote.GetWeiShopManageRestRequest();
                paramReq.AddUrlSegment("activity_id", MActivity._id);
                // Sends the negated flag as lowercase text, "true" or "false", which is the form
                // bool.ToString() gives after ToLower.
                paramReq.AddParameter("online", (!MActivity.online).ToString().ToLower());
                string replayName = "";
                // The action word is chosen from the state before the change, so an online
                // activity reports going offline.
                if (MActivity.online)
                {
                    replayName = "下线";
                }
                else
                {
                    replayName = "上线";
                }

                IResult result = paramReq.PUT("/activity/{activity_id}");
                if (result.success)
                {
                    SoftEnv.Logger.Info("活动" + MActivity._id + replayName + "成功");
                    // The local flag is flipped only after the server accepts the change, so a
                    // failed request leaves the item as it was.
                    MActivity.online = !MActivity.online;
                    wpfHelper.ShowMessage("活动" + replayName + "成功", "");
                    if (RefreshAction != null)
                        RefreshAction();
                }
                else
                {
                    SoftEnv.Logger.Info("活动" + MActivity._id + replayName + "失败");
                    wpfHelper.ShowMessage("活动" + replayName + "失败", "");
                }

            }
        }
        private void _EditInfo(MActivity mActivity, Grid grid)
        {
            // Opens the edit view as a modal dialog owned by the application's first window.
            WPFActivityEdit api = new WPFActivityEdit(mActivity,0);
            var resutl = wpfHelper.ShowDModalWindow("编辑活动信息", api, Application.Current.Windows[0]);
            // ShowDModalWindow returns a nullable result. Only an explicit true triggers a
            // refresh; false or null leaves the list unchanged.
            if (resutl == true)
            {
                if(RefreshAction != null)
                    RefreshAction();
            }
        }
        #endregion
    }
}
