/*
 * Creates or edits one series and its photos in a pop-up form. On load it picks Create when no
 * series was passed and Edit otherwise; Edit fetches the series and then its photo list from the
 * server on pool threads, applying each result on the UI thread through Dispatcher.Invoke. Saving
 * validates the fields, sends the base fields with POST (create) or PUT (edit), and only on
 * success runs a second pool-thread pass that uploads new photos and, in edit mode, deletes
 * removed ones. The busy indicator stays on and the save button off across that whole chain until
 * a final UI callback reports the result and closes the owner form. photoSaveFailed is shared
 * between the photo pass and that callback.
 */
namespace PelraVio.WeiShop.Series.Edit
{
    using PelraVio.SDK;
    using PelraVio.SDK.Models;
    using PelraVio.Shop.Remote;
    using PelraVio.WPFControls._Lib;
    using PelraVio.WPFControls._Lib.Controls;
    using PelraVio.WPFControls._Lib.Validate;
    using PelraVio.WPFControls._Lib.WPFCommon;
    using Microsoft.Windows.Controls;
    using Mivinex.Resources;
    using Mivinex.Threading;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    public partial class WPFSeriesEdit : KWPFUserControl
    {
        public bool DeletedPhoto { get; set; }
        public PelraVio.WPFControls._Lib.PopMode EditMode { get; set; }
        public bool InsertedPhoto { get; set; }
        public bool IsShowLoading { get; set; }
        /// <summary>
        /// Used only when creating: the new series is sent with index + 1, so a value of 2 sends 3.
        /// </summary>
        public int index { get; set; }
        /// <summary>
        /// Null selects Create mode; in Edit mode its _id is the series_id in every request URL.
        /// </summary>
        public PelraVio.SDK.Models.MSeries mSeries { get; set; }
        /// <summary>
        /// Reset at the start of each photo pass and set by any failed upload or delete, then read
        /// by the UI callback that picks the result message.
        /// </summary>
        private bool photoSaveFailed;

        public WPFSeriesEdit(PelraVio.SDK.Models.MSeries mSeries = null, int index = 0)
        {
            this.InitializeComponent();
            this.mSeries = mSeries;
            this.index = index;
            base.Loaded += new RoutedEventHandler(this.WPFSeriesEdit_Loaded);
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            base.wpfHelper.CloseOwnerForm(false);
        }

        /// <summary>
        /// Returns the first failing message or an empty string. Each step runs only while str is
        /// still empty, so checks stop at the first error. Example: blank title and blank price
        /// return only the title message. Order is required fields, then numeric prices, then at
        /// least one photo.
        /// </summary>
        private string CheckInput()
        {
            string str = "";
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckRequire(this.tbName.Text, "标题") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckRequire(this.tbMarketPrice.Text, "市场价格") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckRequire(this.tbPrice.Text, "当前价格") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckIsNumber(this.tbMarketPrice.Text, "市场价格") : str;
            str = string.IsNullOrEmpty(str) ? KKWPFControlsValidator.CheckIsNumber(this.tbPrice.Text, "当前价格") : str;
            return (string.IsNullOrEmpty(str) ? ((this.editPhotoPanel.PhotoCount <= 0) ? "必须设置照片" : str) : str);
        }

        private void _DeletePhotosToServer(PelraVio.SDK.Models.MSeries series, IEnumerable<MPhoto> delPhotos)
        {
            // Count() and ToArray() enumerate delPhotos again on every pass. The sequence must
            // give the same items each time, and each request uses the item at position index.
            if ((delPhotos != null) && (delPhotos.Count<MPhoto>() > 0))
            {
                // This local index hides the index property inside the loop.
                int index = 0;
                while (index < delPhotos.Count<MPhoto>())
                {
                    Mivinex.Net.Restful.SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                    request.AddUrlSegment("series_id", series._id);
                    MPhoto photo = delPhotos.ToArray<MPhoto>()[index];
                    request.AddUrlSegment("photo_id", photo._id);
                    // Each deletion is a separate request. A failure is logged and recorded, and the
                    // loop moves on to the remaining photos.
                    IResult result = request.DELETE("/series/{series_id}/photo/{photo_id}");
                    if (result.success)
                    {
                        SoftEnv.Logger.Info("删除照片成功。");
                    }
                    else
                    {
                        SoftEnv.Logger.Error("删除照片出错。" + result.msg);
                        this.photoSaveFailed = true;
                    }
                    index++;
                }
            }
        }

        private void _InitCreate()
        {
            // A fresh empty series as DataContext makes the bound fields start blank, and the
            // photo panel is emptied to match.
            base.DataContext = new PelraVio.SDK.Models.MSeries();
            this.editPhotoPanel.ClearPhotosData();
        }

        private void _initData()
        {
            if (this.mSeries == null)
            {
                this.EditMode = PelraVio.WPFControls._Lib.PopMode.Create;
                this._InitCreate();
            }
            else
            {
                this.EditMode = PelraVio.WPFControls._Lib.PopMode.Edit;
                this._InitEdit();
            }
        }

        private void _initEditPhotoPanelConfig()
        {
            if (this.mSeries != null)
            {
                // Photos of an existing series go under a folder named after its id, e.g. id abc
                // gives series\abc\. For a new series no folder is set.
                this.editPhotoPanel.SaveDerectory = ("series\\" + this.mSeries._id) + @"\";
            }
        }

        private void _InitEdit()
        {
            this.busyIndicator.BusyContent = "正在加载数据,请稍后...";
            this.ShowBusy();
            // The series GET runs on a pool thread. DataContext is replaced with result.data even
            // when the request failed. On success the photo load is chained and the busy indicator
            // stays on until it finishes; on failure it is hidden here.
            ThreadPoolHelper.QueueUserWorkItem<WPFSeriesEdit>(delegate (WPFSeriesEdit ts) {
                Mivinex.Net.Restful.SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                request.AddUrlSegment("series_id", ts.mSeries._id);
                IResult<PelraVio.SDK.Models.MSeries> result = request.GET<PelraVio.SDK.Models.MSeries>("/series/{series_id}");
                ts.Dispatcher.Invoke(new Action(delegate {
                    ts.DataContext = result.data;
                    if (result.success && (result.data != null))
                    {
                        this._initSeriesPhoto(result.data);
                    }
                    else
                    {
                        this.HideBusy();
                    }
                }));
            }, this);
        }

        private void _initSeriesPhoto(PelraVio.SDK.Models.MSeries mSeries)
        {
            if (mSeries != null)
            {
                // Second request for the series' photo list. The panel is emptied before adding,
                // so it ends up holding only what the server returned, or nothing if the request
                // failed.
                ThreadPoolHelper.QueueUserWorkItem<WPFSeriesEdit, PelraVio.SDK.Models.MSeries>(delegate (WPFSeriesEdit ts, PelraVio.SDK.Models.MSeries a) {
                    Mivinex.Net.Restful.SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                    request.AddUrlSegment("series_id", a._id);
                    IResult<MPhoto[]> result = request.GET<MPhoto[]>("/series/{series_id}/photo");
                    ts.Dispatcher.Invoke(new Action(delegate {
                        this.HideBusy();
                        ts.editPhotoPanel.ClearPhotosData();
                        if (result.success && (result.data != null))
                        {
                            ts.editPhotoPanel.AddPhotos(result.data, false);
                        }
                    }));
                }, this, mSeries);
            }
        }

        /// <summary>
        /// Uploads run one after another on the calling pool thread; each builds its own request,
        /// since URL segments and the file are added per photo.
        /// </summary>
        private void _InsertPhotosToServer(PelraVio.SDK.Models.MSeries series, List<MPhoto> newPhotos)
        {
            if ((newPhotos != null) && (newPhotos.Count<MPhoto>() > 0))
            {
                int index = 0;
                while (index < newPhotos.Count)
                {
                    Mivinex.Net.Restful.SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                    request.AddUrlSegment("series_id", series._id);
                    MPhoto photo = newPhotos.ToArray<MPhoto>()[index];
                    // Each upload is one multipart POST carrying the local file and its
                    // dimensions. A failure is logged and recorded.
                    request.AddFile("file", photo.path);
                    request.AddParameter("width", photo.width);
                    request.AddParameter("height", photo.height);
                    IResult result = request.POST("/series/{series_id}/photo");
                    if (result.success)
                    {
                        SoftEnv.Logger.Info("上传照片成功。");
                    }
                    else
                    {
                        SoftEnv.Logger.Error("上传照片出错。" + result.msg);
                        this.photoSaveFailed = true;
                    }
                    index++;
                }
            }
        }

        private void _updatePhotos(PelraVio.SDK.Models.MSeries mSeries, bool isCreate = false)
        {
            // Both photo lists are read here on the UI thread before the work is queued, and the
            // pool thread uses these captured lists.
            List<MPhoto> newPhotos = this.editPhotoPanel.NewPhotos;
            IEnumerable<MPhoto> delPhotos = this.editPhotoPanel.delPhotos;
            ThreadPoolHelper.QueueUserWorkItem<PelraVio.SDK.Models.MSeries, List<MPhoto>, IEnumerable<MPhoto>, WPFSeriesEdit>(delegate (PelraVio.SDK.Models.MSeries a, List<MPhoto> nps, IEnumerable<MPhoto> dps, WPFSeriesEdit ts) {
                this.photoSaveFailed = false;
                this._InsertPhotosToServer(mSeries, newPhotos);
                // A newly created series has no photos on the server yet, so deletions run only
                // when editing.
                if (!isCreate)
                {
                    this._DeletePhotosToServer(mSeries, delPhotos);
                }
                // Runs after every upload and delete request has returned, so the message reflects
                // the whole pass.
                ts.Dispatcher.Invoke(new Action(delegate {
                    this.HideBusy();
                    if (this.photoSaveFailed)
                    {
                        this.wpfHelper.ShowMessage("部分照片保存失败", "");
                    }
                    else
                    {
                        this.wpfHelper.ShowMessage("保存成功", "");
                    }
                    // Closing with true makes the list reload.
                    this.wpfHelper.CloseOwnerForm(true);
                }));
            }, mSeries, newPhotos, delPhotos, this);
        }

        /// <summary>
        /// Flow: validate, parse prices, send base fields on a pool thread, then on success hand
        /// over to _updatePhotos, which hides the busy indicator and closes the form. On any
        /// failure the busy state is cleared and the form stays open.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            string msg = this.CheckInput();
            if (!string.IsNullOrEmpty(msg))
            {
                SoftEnv.Logger.Warn("输入验证失败,提示信息：" + msg + ".");
                this.wpfHelper.ShowMessage(msg, "");
            }
            else
            {
                this.busyIndicator.BusyContent = "正在保存数据,请稍后...";
                this.ShowBusy();
                // The base fields are saved on a pool thread, and the result is handled on the UI
                // thread.
                Mivinex.Net.Restful.SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                // Prices are parsed as whole numbers; input such as 12.5 or one out of Int32 range
                // makes Convert.ToInt32 throw, which is caught below and reported before any
                // request is sent.
                int marketPrice = 0;
                int salePrice = 0;
                try
                {
                    marketPrice = string.IsNullOrEmpty(this.tbMarketPrice.Text) ? 0 : Convert.ToInt32(this.tbMarketPrice.Text);
                    salePrice = string.IsNullOrEmpty(this.tbPrice.Text) ? 0 : Convert.ToInt32(this.tbPrice.Text);
                }
                catch (Exception)
                {
                    this.HideBusy();
                    this.wpfHelper.ShowMessage("价格必须为数字！", "");
                    return;
                }
                // The series object only carries the values into the request parameters; it is not
                // sent itself.
                PelraVio.SDK.Models.MSeries series = new PelraVio.SDK.Models.MSeries {
                    name = this.tbName.Text,
                    description = this.tbDescription.Text,
                    detail = this.tbDetail.Text,
                    market_price = marketPrice,
                    price = salePrice
                };
                request.AddParameter("name", series.name);
                request.AddParameter("description", series.description);
                request.AddParameter("detail", series.detail);
                request.AddParameter("market_price", series.market_price);
                request.AddParameter("price", series.price);
                // Edit sends PUT to the existing series id; Create sends POST with the position
                // index. The request built above is captured by the queued lambda.
                if (this.EditMode == PelraVio.WPFControls._Lib.PopMode.Edit)
                {
                    request.AddUrlSegment("series_id", this.mSeries._id);
                    ThreadPoolHelper.QueueUserWorkItem<WPFSeriesEdit>(ts => {
                        IResult<PelraVio.SDK.Models.MSeries> result = request.PUT<PelraVio.SDK.Models.MSeries>("/series/{series_id}");
                        ts.Dispatcher.Invoke(new Action(() => {
                            if (result.success)
                            {
                                SoftEnv.Logger.Info("修改套系基础信息成功");
                                SoftEnv.Logger.Info("修改套系基础信息成功");
                                // The photo pass uses this.mSeries for the URLs, and the busy
                                // indicator stays on until that pass finishes.
                                this._updatePhotos(this.mSeries, false);
                            }
                            else
                            {
                                SoftEnv.Logger.Info("修改失败" + result.msg);
                                this.HideBusy();
                                this.wpfHelper.ShowMessage("修改未完成" + result.msg, "");
                            }
                        }));
                    }, this);
                }
                else
                {
                    request.AddParameter("index", Convert.ToInt32(this.index + 1));
                    ThreadPoolHelper.QueueUserWorkItem<WPFSeriesEdit>(ts => {
                        IResult<PelraVio.SDK.Models.MSeries> result2 = request.POST<PelraVio.SDK.Models.MSeries>("/series");
                        ts.Dispatcher.Invoke(new Action(() => {
                            if (result2.success)
                            {
                                SoftEnv.Logger.Info("保存套系基础信息成功");
                                SoftEnv.Logger.Info("保存套系基础信息成功");
                                // The photo URLs take the id of the series returned by the POST,
                                // and isCreate true skips the delete step.
                                this._updatePhotos(result2.data, true);
                            }
                            else
                            {
                                SoftEnv.Logger.Info("保存失败" + result2.msg);
                                this.HideBusy();
                                this.wpfHelper.ShowMessage("保存失败" + result2.msg, "");
                            }
                        }));
                    }, this);
                }
            }
        }

        /// <summary>
        /// Paired with HideBusy; disabling save while busy keeps a second save from starting during
        /// the chain of requests.
        /// </summary>
        private void ShowBusy()
        {
            this.busyIndicator.IsBusy = true;
            this.save.IsEnabled = false;
        }

        private void HideBusy()
        {
            this.busyIndicator.IsBusy = false;
            this.save.IsEnabled = true;
        }

        /// <summary>
        /// Clears a lone 0 so the user can type a price without deleting it first.
        /// </summary>
        private void tbPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box.Text.Equals("0"))
            {
                box.Clear();
            }
        }

        private void tbPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            // A blank or whitespace-only price is put back to 0, e.g. three spaces become 0.
            if (string.IsNullOrEmpty(box.Text) || string.IsNullOrWhiteSpace(box.Text))
            {
                box.Text = "0";
            }
        }

        /// <summary>
        /// SaveDerectory is set before the data load starts, so photos added later in edit mode
        /// land in the series folder.
        /// </summary>
        private void WPFSeriesEdit_Loaded(object sender, RoutedEventArgs e)
        {
            this._initEditPhotoPanelConfig();
            this._initData();
        }
    }
}
