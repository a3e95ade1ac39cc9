/*
 * Edits the shop's single gift record and its photos against the shop REST service. Loading
 * fetches the gift from /gift on a thread-pool worker, then on the UI thread binds it as
 * DataContext, fills the remaining-count and expiry fields, and chains a second background fetch
 * of its photos into editPhotoPanel. Saving validates the form, PUTs the gift fields, reads the
 * gift again to get its id, then on a worker uploads the panel's new photos and deletes its
 * removed ones before reloading everything. The busy indicator is switched on at the start of each
 * flow and off at its last step or on an early exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PelraVio.SDK.Models;
using Mivinex.Net.Restful;
using System.Windows.Threading;
using PelraVio.Shop.Remote;
using Mivinex.Resources;
using PelraVio.SDK;
using Mivinex.Threading;

namespace PelraVio.Gift.Gift.Edits
{
    /// <summary>
    /// 礼物管理 gift/edits/WPFGiftEdit.xaml
    /// </summary>
    public partial class WPFGiftEdit : WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        public const int PHOTOCOUNT = 5;
        public WPFGiftEdit()
            :base()
        {
            
            InitializeComponent();
            Loaded += new RoutedEventHandler(WPFGiftEdit_Loaded);
        }

        void WPFGiftEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing true makes the load also fetch photos, so the busy indicator stays on until
            // the photo request finishes.
            _initGiftData (true);
            
        }

        private void _initEditPhotoPanelConfig()
        {

        }
        private void _initGiftData(bool isInitPhoto)
        {
            busyIndicator.BusyContent = "正在加载数据,请稍后...";
            busyIndicator.IsBusy = true;
            // The GET runs on a thread-pool worker; the control is handed in as ts and every
            // control access goes back through ts.Dispatcher.Invoke, since WPF controls may only
            // be touched on their UI thread.
            ThreadPoolHelper.QueueUserWorkItem<WPFGiftEdit>((ts)=>
            {
                SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
                ///去加载界面上的数据
                IResult<MGift> gift = request.GET<MGift>("/gift");
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    if (gift.success && gift.data != null)
                    {
                        ts.DataContext = gift.data;
                        // Shows what is left: total minus amount once amount is set, otherwise
                        // total or 0; e.g. total 10 and amount 3 display 7.
                        ts.lbTotal.Text = (gift.data.amount == null ? (gift.data.total == null ? 0 : gift.data.total).ToString() : (gift.data.total - gift.data.amount).ToString());
                        _initControlsData(gift.data);
                        // When photos are requested, turning off the busy indicator is left to the
                        // callback in _initGiftPhoto.
                        if (isInitPhoto)
                        {
                            _initGiftPhoto(gift.data);
                        }
                        else
                        {
                            ts.busyIndicator.IsBusy = false;
                        }
                    }
                    else
                    {
                        tbTotal.Text = "";
                        ts.busyIndicator.IsBusy = false;
                    }
                }));
            },this);
        }
        /// <summary>
        /// Synchronous fetch on the caller's thread that returns the response data without checking
        /// success; a null result makes _updatePhotos stop.
        /// </summary>
        private MGift _GetThisShopGiftData()
        {
            SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
            ///去加载界面上的数据
            IResult<MGift> gift = request.GET<MGift>("/gift");
            
            return gift.data;
        }

        private void _initControlsData(MGift mGift)
        {
            _initEditPhotoPanelConfig(mGift);

            // expire holds milliseconds after 1970-01-01, added to that base with no time-zone
            // conversion; e.g. 86400000 shows as 1970-01-02.
            long dateTimeLong = mGift.expire;
            DateTime time = new DateTime(1970,1,1);
            time = time.AddMilliseconds(dateTimeLong);


            tbExpire.Text =time.ToString("yyyy-MM-dd");
           
        }

        private void _initEditPhotoPanelConfig(MGift mGift)
        {
            if (mGift != null && !string.IsNullOrEmpty(mGift._id))
            {
                // Photos are saved under a folder named after the gift id, e.g. gift\abc\; with no
                // id the panel keeps whatever folder it had before.
                editPhotoPanel.SaveDerectory = "gift\\" + mGift._id + "\\";
            }
        }
        private void _initGiftPhoto(MGift mGift)
        {
            ThreadPoolHelper.QueueUserWorkItem<WPFGiftEdit, MGift>((ts, g) =>
            {
                SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
                request.AddUrlSegment("gift_id", g._id);
                IResult<MPhoto[]> gift = request.GET<MPhoto[]>("/gift/{gift_id}/photo");
                ServerPhotos = new List<MPhoto>();
                if (gift.success && gift.data != null)
                {
                    
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        this.editPhotoPanel.ClearPhotosData();
                        // The panel is cleared first, so a reload after saving replaces the old
                        // photo set instead of appending to it.
                        this.editPhotoPanel.AddPhotos(gift.data, false);
                        ts.busyIndicator.IsBusy = false;
                    }));
                }
                else
                {
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        // On failure the panel is still emptied, so no photos from an earlier load
                        // remain.
                        wpfHelper.ShowMessage("获取照片失败！");

                        this.editPhotoPanel.ClearPhotosData();
                        ts.busyIndicator.IsBusy = false;
                    }));
                }
            }, this, mGift);
        }
        public bool IsShowLoading = false;
       



        #region 保存账户相关

        public List<MPhoto> ServerPhotos = new List<MPhoto>();
        /// <summary>
        /// Validation, count parsing, the PUT and the second read of the gift all run on the UI
        /// thread; only the photo uploads and deletes in _updatePhotos are queued to a worker.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            string strError = CheckInput();
            if (!string.IsNullOrEmpty(strError))
            {
                SoftEnv.Logger.Warn("客户信息输入验证失败,提示信息：" + strError + ".");
                wpfHelper.ShowMessage(strError);
                return;
            }
            busyIndicator.BusyContent = "正在保存数据,请稍后...";
            busyIndicator.IsBusy = true;
            int total = 0;
            try
            {
                // An empty count box is saved as 0; non-numeric text ends the save after the
                // indicator is released.
                total = Convert.ToInt32(string.IsNullOrEmpty(tbTotal.Text) ? "0" : tbTotal.Text);
            }
            catch (Exception)
            {

                busyIndicator.IsBusy = false;
                wpfHelper.ShowMessage("数量必须为数字！");
                return;
            }
            // CheckInput has already run its numeric check on tbPrice before the conversion below.
            MGift gift = new MGift()
            {
                _id = tbID.Text,
                name = tbName.Text,
                price = Convert.ToDouble(tbPrice.Text),
                description = tbDescription.Text,
                online = Convert.ToBoolean(ckOnline.IsChecked),
                expire = _GetExpire(tbExpire.Text),
                total =total
            };
            SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
            request.AddParameter("name", gift.name);
            request.AddParameter("price", gift.price);
            request.AddParameter("description", gift.description);
            // bool.ToString gives True or False, lowered here to true or false for the request.
            request.AddParameter("online", gift.online.ToString().ToLower());
            request.AddParameter("expire", gift.expire);
            request.AddParameter("total", gift.total);
            IResult<MGift> result = request.PUT<MGift>("/gift");
            
            if (result.success)
            {
                // The gift is read again so the photo requests use the id from the server's record
                // rather than the text in tbID.
                _updatePhotos(_GetThisShopGiftData());
            }
            else
            {
                busyIndicator.IsBusy = false;
                // In Debug mode the raw response body is logged and no message is shown; otherwise
                // the server's msg is logged and shown.
                if (SoftEnv.DebugModel == SoftEnv.EDebugModel.Debug)
                {
                    SoftEnv.Logger.Debug(result.content);
                }
                else
                {
                    SoftEnv.Logger.Error(result.msg);
                    wpfHelper.ShowMessage(result.msg);
                }
            }
        }
        
        private void _updatePhotos(MGift gift)
        {
            if (gift == null)
            {
                busyIndicator.IsBusy = false;
                return;
            }

            // Both photo lists are read here on the UI thread and passed to the worker as
            // arguments.
            var newPhotos = editPhotoPanel.NewPhotos;
            var delPhotos = editPhotoPanel.delPhotos;

            ThreadPoolHelper.QueueUserWorkItem<List<MPhoto>, IEnumerable<MPhoto>, MGift, WPFGiftEdit>((nps, dps, g,ts) =>
            {
                // Uploads run before deletes, one request per photo; a failed request is only
                // logged, so the success message below appears either way.
                _InsertPhotosToServer(g, nps);
                _DeletePhotosToServer(g, dps);
                ts.busyIndicator.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    ts.wpfHelper.ShowMessage("保存成功");


                    // Reloading with true fetches the gift and its photos again, replacing the
                    // panel contents with the server's list.
                    ts._initGiftData(true);
                }));
            }, newPhotos, delPhotos, gift, this);
        }

        /// <summary>
        /// Inverse of the display conversion: parses the date text and returns milliseconds after
        /// 1970-01-01; e.g. 1970-01-02 gives 86400000. Text that cannot be parsed is logged and
        /// becomes 0.
        /// </summary>
        private long _GetExpire(string p)
        {
            //String to DateTime;
                DateTime dt;
                try
                {
                       dt = DateTime.Parse(p);
                       DateTime unixTimeStampStartTime = new System.DateTime(1970, 1, 1);
                       return Convert.ToInt64((dt-unixTimeStampStartTime).TotalMilliseconds);
                }
                catch (Exception e)
                {

                    SoftEnv.Logger.Fatal("输入的日期不正确",e);
                    return 0;
            
                }

        }

        private void _DeletePhotosToServer(MGift gift, IEnumerable<MPhoto> delPhotos)
        {
            if (delPhotos != null && delPhotos.Count() > 0)
            {
                for (int i = 0; i < delPhotos.Count(); i++)
                {
                    // A new request is built for each photo because each call adds its own URL
                    // segments.
                    SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
                    request.AddUrlSegment("gift_id", gift._id);
                    MPhoto photo = delPhotos.ToArray()[i];
                    request.AddUrlSegment("photo_id", photo._id);

                    IResult delResult = request.DELETE("/gift/{gift_id}/photo/{photo_id}");
                    if (delResult.success)
                    {
                        SoftEnv.Logger.Info("删除照片成功。");
                    }
                    else
                    {
                        SoftEnv.Logger.Error("删除照片出错。"+delResult.msg);
                    }
                }
            }
        }

        private void _InsertPhotosToServer(MGift gift, List<MPhoto> newPhotos)
        {
            //插入图片
            if (newPhotos != null && newPhotos.Count() > 0)
            {
                for (int i = 0; i < newPhotos.Count; i++)
                {
                    SRestRequest request = PelraVioRemote.GetShopClientRestRequest();
                    request.AddUrlSegment("gift_id", gift._id);

                    MPhoto photo = newPhotos.ToArray()[i];
                    // Each photo is sent as a file read from its local path under the form field
                    // file, with its width and height as extra parameters.
                    request.AddFile("file", photo.path);
                    request.AddParameter("width", photo.width);
                    request.AddParameter("height", photo.height);
                    IResult upResult = request.POST("/gift/{gift_id}/photo");
                    if (upResult.success)
                    {
                        SoftEnv.Logger.Info("上传照片成功。");
                    }
                    else
                    {
                        SoftEnv.Logger.Error("上传照片出错。");
                    }
                }
            }

        }
        /// <summary>
        /// Each check runs only while no earlier one has failed, so the first failing message is
        /// returned. The order is: name, price and expiry present, then price and count numeric,
        /// then expiry a date. A null or empty result means the input passed.
        /// </summary>
        private string CheckInput()
        {
            string strError = "";
            strError = string.IsNullOrEmpty(strError) ? WPFControls._Lib.Validate.KKWPFControlsValidator.CheckRequire(tbName.Text, "标题") : strError;
            strError = string.IsNullOrEmpty(strError) ? WPFControls._Lib.Validate.KKWPFControlsValidator.CheckRequire(tbPrice.Text, "价格") : strError;
            strError = string.IsNullOrEmpty(strError) ? WPFControls._Lib.Validate.KKWPFControlsValidator.CheckRequire(tbExpire.Text, "截至日期") : strError;
            strError = string.IsNullOrEmpty(strError) ? WPFControls._Lib.Validate.KKWPFControlsValidator.CheckIsNumber(tbPrice.Text, "价格") : strError;
            strError = string.IsNullOrEmpty(strError) ? WPFControls._Lib.Validate.KKWPFControlsValidator.CheckIsNumber(tbTotal.Text, "数量") : strError;
            strError = string.IsNullOrEmpty(strError) ? WPFControls._Lib.Validate.KKWPFControlsValidator.CheckIsDate(tbExpire.Text, "截至时间") : strError;
            return strError;
        }


        #endregion


    }
}
