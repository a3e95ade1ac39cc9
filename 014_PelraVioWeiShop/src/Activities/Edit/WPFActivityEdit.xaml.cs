/*
 * Creates or edits an activity and its photos through a REST service, from a WPF user control. On
 * load it picks create or edit mode by whether an activity was passed in. In edit mode it fetches
 * the activity and then its photo list on a pool thread, and hands results back to the UI through
 * the Dispatcher. Saving validates the inputs and sends the basic fields with PUT or POST; only
 * after that succeeds does it push the photo panel's new uploads and, when editing, its deletions,
 * one request per photo. A shared failure flag set by those photo requests chooses the final
 * message before the owning form closes.
 */
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib.Validate;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib;
using PelraVio.SDK;
using PelraVio.Shop.Remote;

namespace PelraVio.WeiShop.Activities.Edit
{
    /// <summary>
    /// WPFActivityEdit.xaml 的交互逻辑
    /// </summary>
    public partial class WPFActivityEdit : KWPFUserControl
    {
        /// <summary>
        /// The activity given to the constructor; null means create mode. In edit mode it supplies
        /// the id used in URLs and the photo directory, while the form binds to the freshly fetched
        /// copy set as DataContext.
        /// </summary>
        public MActivity mActivity { get; set; }
        /// <summary>
        /// Set by _initData on each load; save_Click reads it to choose a PUT against the existing
        /// id or a POST to the collection.
        /// </summary>
        public PopMode EditMode { get; set; } //编辑状态
        /// <summary>
        /// Cleared at the start of each photo batch in _updatePhotos and set by either photo loop
        /// on any failed request, so one failure among several photos still changes the closing
        /// message.
        /// </summary>
        private bool photoSaveFailed;

        //关于活动中的照片需要手动提交，不能随着活动的基本信息的save 一起提交，因为instance photo 中的photo 批量的添加到数据库中。
        //需要在活动基本信息save 成功以后，按照成功后的活动ID添加照片
        public bool InsertedPhoto { get; set; } //是否正在添加照片
        public bool DeletedPhoto { get; set; } //是否正在删除照片

        public bool IsShowLoading { get; set; }//是否显示进度条

        /// <summary>
        /// Sent to the server only when creating, as index + 1; an index of 2 is posted as 3.
        /// </summary>
        public int index { get; set; } //主页模块中的index

        /// <summary>
        /// Both arguments are optional, so new WPFActivityEdit() opens in create mode; no data is
        /// loaded here, only once the Loaded event fires.
        /// </summary>
        public WPFActivityEdit(MActivity mActivity = null, int index = 0)
        {
            InitializeComponent();
            this.mActivity = mActivity;
            this.index = index;
            this.Loaded += WPFActivityEdit_Loaded;
        }

        /// <summary>
        /// WPF can raise Loaded more than once, so the directory and data setup run again each
        /// time, with the directory set first.
        /// </summary>
        void WPFActivityEdit_Loaded(object sender, RoutedEventArgs e)
        {
            _initEditPhotoPanelConfig(); //每次加载都设置照片目录
            _initData();
        }

        void _initData()
        {
            // A null activity means nothing exists on the server yet, so there is nothing to fetch
            // and a blank model is bound instead.
            if (this.mActivity == null)
            {
                this.EditMode = PopMode.Create;
                this._InitCreate();
            }
            else
            {
                this.EditMode = PopMode.Edit;
                this._InitEdit();
            }
        }

        /// <summary>
        /// For an activity whose _id is a1 the directory becomes activity\a1\; in create mode
        /// nothing is set because there is no id yet.
        /// </summary>
        void _initEditPhotoPanelConfig()
        {
            if (this.mActivity != null)
            {
                //目录格式：activity/{activity_id}/{photo_id}.jpg
                this.editPhotoPanel.SaveDerectory = "activity" + "\\" + mActivity._id + "\\";
            }
        }

        /// <summary>
        /// The busy indicator stays up across two chained requests: this GET, then the photo GET in
        /// _initActivityPhoto, which hides it when done.
        /// </summary>
        void _InitEdit()
        {
            this.busyIndicator.BusyContent = "正在加载数据,请稍后...";
            this.ShowBusy();

            ThreadPoolHelper.QueueUserWorkItem<WPFActivityEdit>(ts => {

                var restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                restRequest.AddUrlSegment("activity_id", ts.mActivity._id);
                var result = restRequest.GET<MActivity>("/activity/{activity_id}");

                ts.Dispatcher.Invoke(new Action(() => {
                    // The returned data is bound before the success check, so the form shows
                    // whatever came back even when success is false.
                    ts.DataContext = result.data;

                    // On success, hiding the busy indicator passes to the photo load; on failure
                    // it has to be hidden here or the save button stays disabled.
                    if (result.success && result.data != null)
                    {
                        this._initActivityPhoto(result.data);
                    }
                    else
                    {
                        this.HideBusy();
                    }
                }));
            }, this);
        }

        /// <summary>
        /// Runs only after the activity itself has loaded. The panel is cleared before photos are
        /// added so a reload does not duplicate them; if the request fails the panel is left empty.
        /// </summary>
        void _initActivityPhoto(MActivity mActivity)
        {
            if (mActivity != null)
            {
                ThreadPoolHelper.QueueUserWorkItem<WPFActivityEdit, MActivity>((ts, a) => {
                    var restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                    restRequest.AddUrlSegment("activity_id", a._id);
                    var result = restRequest.GET<MPhoto[]>("/activity/{activity_id}/photo");

                    ts.Dispatcher.Invoke(new Action(() => {

                        this.HideBusy();
                        //加载活动的照片
                        ts.editPhotoPanel.ClearPhotosData();
                        if (result.success && result.data != null)
                        {
                            ts.editPhotoPanel.AddPhotos(result.data);
                        }
                    }));
                }, this, mActivity);
            }
        }

        /// <summary>
        /// Emptying the panel keeps photos from an earlier load out of a new activity.
        /// </summary>
        void _InitCreate()
        {
            this.DataContext = new MActivity();
            this.editPhotoPanel.ClearPhotosData();
        }


        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.wpfHelper.CloseOwnerForm();
        }

        /// <summary>
        /// Called on a pool thread from _updatePhotos and only in edit mode. Each DELETE names one
        /// photo through the activity_id and photo_id URL segments.
        /// </summary>
        private void _DeletePhotosToServer(MActivity activity, IEnumerable<MPhoto> delPhotos)
        {
            //批量删除照片
            if (delPhotos != null && delPhotos.Count() > 0)
            {
                // Each photo gets its own request; a failure is logged and recorded, and the loop
                // continues with the next one.
                for (int j = 0; j < delPhotos.Count(); j++)
                {
                    var restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                    restRequest.AddUrlSegment("activity_id", activity._id);

                    var delPhotoItem = delPhotos.ToArray()[j];
                    restRequest.AddUrlSegment("photo_id", delPhotoItem._id);
                    var result = restRequest.DELETE("/activity/{activity_id}/photo/{photo_id}");

                    if (result.success)
                    {
                        SoftEnv.Logger.Info("删除照片成功。");
                    }
                    else
                    {
                        SoftEnv.Logger.Error("删除照片出错。" + result.msg);
                        this.photoSaveFailed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Each photo is posted separately with its file from its local path plus width and height.
        /// In create mode the activity here is the server's response, because that object carries
        /// the new id.
        /// </summary>
        private void _InsertPhotosToServer(MActivity activity, List<MPhoto> newPhotos)
        {
            //批量添加照片
            if (newPhotos != null && newPhotos.Count() > 0)
            {
                for (int j = 0; j < newPhotos.Count; j++)
                {
                    var restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                    restRequest.AddUrlSegment("activity_id", activity._id);

                    var newPhotoItem = newPhotos.ToArray()[j];
                    restRequest.AddFile("file", newPhotoItem.path);
                    restRequest.AddParameter("width", newPhotoItem.width);
                    restRequest.AddParameter("height", newPhotoItem.height);

                    var result = restRequest.POST("/activity/{activity_id}/photo");
                    if (result.success)
                    {
                        SoftEnv.Logger.Info("上传照片成功。");
                    }
                    else
                    {
                        SoftEnv.Logger.Error("上传照片出错。" + result.msg);
                        this.photoSaveFailed = true;
                    }
                }
            }
        }


        /// <summary>
        /// Validation failure shows the first message and returns before the busy state is touched;
        /// otherwise the save button is disabled until every request has finished.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            var errorInfo = this.CheckInput();
            if (!string.IsNullOrEmpty(errorInfo))
            {
                SoftEnv.Logger.Warn("客户信息输入验证失败,提示信息：" + errorInfo + ".");
                this.wpfHelper.ShowMessage(errorInfo);
                return;
            }
            else
            {

                this.busyIndicator.BusyContent = "正在保存数据,请稍后...";
                this.ShowBusy();

                var restRequest = PelraVioRemote.GetWeiShopManageRestRequest();

                // Values come straight from the text boxes, not from the bound DataContext. The
                // begin and end parameters are read from model.begin and model.end after BeginTime
                // and EndTime are set.
                MActivity model = new MActivity {
                    name = this.tbName.Text ,
                    BeginTime = this.tbStartTime.Text ,
                    EndTime = this.tbEndTime.Text ,
                    description = this.tbDescription.Text ,
                    detail = this.tbDetail.Text
                };

                restRequest.AddParameter("name", model.name);
                restRequest.AddParameter("description", model.description);
                restRequest.AddParameter("detail", model.detail);
                restRequest.AddParameter("begin", model.begin);
                restRequest.AddParameter("end", model.end);

                IResult<MActivity> result;

                // Edit saves photos against the existing mActivity; create saves them against
                // result.data, since only the response knows the new id.
                if (this.EditMode == PopMode.Edit)
                {
                    restRequest.AddUrlSegment("activity_id", mActivity._id);
                    ThreadPoolHelper.QueueUserWorkItem<WPFActivityEdit>(ts => {
                        result = restRequest.PUT<MActivity>("/activity/{activity_id}");
                        ts.Dispatcher.Invoke(new Action(() => {
                            // Photos are sent only after the basic info succeeds; on failure the
                            // busy state is cleared so the user can retry.
                            if (result.success)
                            {
                                SoftEnv.Logger.Info("修改活动基础信息成功");
                                SoftEnv.Logger.Info("修改活动基础信息成功");
                                //更新相片
                                _updatePhotos(mActivity, false);
                            }
                            else
                            {
                                SoftEnv.Logger.Info("修改失败" + result.msg);
                                this.HideBusy();
                                this.wpfHelper.ShowMessage("修改未完成" + result.msg);
                            }
                        }));
                    }, this);

                }
                else
                {
                    restRequest.AddParameter("index", Convert.ToInt32(index + 1));
                    ThreadPoolHelper.QueueUserWorkItem<WPFActivityEdit>(ts => {
                        result = restRequest.POST<MActivity>("/activity"); //result.data 是保存成功以后返回的 instance
                        ts.Dispatcher.Invoke(new Action(() => {
                            // Passing true to _updatePhotos skips deletions, since a newly created
                            // activity has nothing on the server to delete.
                            if (result.success)
                            {
                                SoftEnv.Logger.Info("保存活动基础信息成功");
                                SoftEnv.Logger.Info("保存活动基础信息成功");
                                //更新相片
                                _updatePhotos(result.data, true);
                            }
                            else
                            {
                                SoftEnv.Logger.Info("保存失败" + result.msg);
                                this.HideBusy();
                                this.wpfHelper.ShowMessage("保存失败" + result.msg);
                            }
                        }));
                    }, this);
                }
            }
        }

        /// <summary>
        /// Re-enabling save here lets the user submit again after a failure or after loading.
        /// </summary>
        private void HideBusy()
        {
            this.busyIndicator.IsBusy = false;
            this.save.IsEnabled = true;
        }

        /// <summary>
        /// Disabling save stops a second submission while requests are still running.
        /// </summary>
        private void ShowBusy()
        {
            this.busyIndicator.IsBusy = true;
            this.save.IsEnabled = false;
        }

        /// <summary>
        /// The panel's NewPhotos and delPhotos are read on the UI thread and passed into the
        /// worker, so the pool thread does not touch the control's lists.
        /// </summary>
        private void _updatePhotos(MActivity mActivity, bool isCreate = false)
        {
            var newPhotos = this.editPhotoPanel.NewPhotos;
            var delPhotos = this.editPhotoPanel.delPhotos;

            ThreadPoolHelper.QueueUserWorkItem<MActivity, List<MPhoto>, IEnumerable<MPhoto>, WPFActivityEdit>((a, nps, dps, ts) => {
                // Reset here so a failure from an earlier save does not show up in this one.
                this.photoSaveFailed = false;
                this._InsertPhotosToServer(mActivity, nps);
                if (!isCreate)
                {
                    this._DeletePhotosToServer(mActivity, dps);
                }

                // Once all photo requests finish, the form closes on the UI thread; if any upload
                // or delete failed, the message says so instead of "保存成功".
                ts.Dispatcher.Invoke(new Action(() => {
                    // The form closes on both outcomes because the basic info is already saved by
                    // this point; failed photos only change the message.
                    this.HideBusy();
                    if (this.photoSaveFailed)
                    {
                        ts.wpfHelper.ShowMessage("部分照片保存失败");
                    }
                    else
                    {
                        ts.wpfHelper.ShowMessage("保存成功");
                    }
                    // Closing with true makes the list reload.
                    ts.wpfHelper.CloseOwnerForm(true);
                }));

            }, mActivity, newPhotos, delPhotos, this);
        }

        /// <summary>
        /// Each check runs only while str is still empty, so the first failing check supplies the
        /// message. With an empty name, the name message comes back and the date and photo checks
        /// are skipped. Order: required fields, date format, the start/end comparison, then at
        /// least one photo.
        /// </summary>
        private string CheckInput()
        {
            string str = "";
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckRequire(this.tbName.Text, "标题") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckRequire(this.tbStartTime.Text, "活动开始时间") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckRequire(this.tbEndTime.Text, "活动截至日期") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckIsDate(this.tbStartTime.Text, "活动开始时间") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckIsDate(this.tbEndTime.Text, "活动截至日期") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckDateIsLaterThanAnotherOne(this.tbStartTime.Text, "活动开始时间", this.tbEndTime.Text, "活动截至日期") : str;
            // A zero or negative photo count in the panel fails validation, so an activity cannot
            // be saved without at least one photo.
            str = string.IsNullOrEmpty(str) ? (this.editPhotoPanel.PhotoCount <= 0 ? "必须设置照片" : str) : str;
            return str;

        }
    }
}
