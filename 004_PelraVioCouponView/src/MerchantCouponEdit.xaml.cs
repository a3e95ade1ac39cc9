/*
 * Provides a WPF form for creating a new coupon or editing an existing one, along with its photos,
 * against a REST service. A null coupon passed to the constructor selects create mode. Otherwise,
 * once the control has loaded, the coupon and then its photos are fetched on pool threads and
 * shown through Dispatcher.Invoke, while the coupon-type list is fetched separately to fill the
 * combo box. Saving validates the fields and sends them with POST or PUT on the calling thread. It
 * then hands the photo panel's added and removed photos to a pool thread, which uploads and
 * deletes them before closing the owner window with true. The busy indicator and the save button's
 * enabled state are shared across these steps, and the failure paths of save restore both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using PelraVio.SDK;
using PelraVio.Shop.Remote;
using PelraVio.SDK.Models;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Serializable;
using System.Windows.Threading;
using Mivinex.Threading;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Validate;
using Mivinex.DateTimes;


namespace PelraVio.Coupon.View
{
    public partial class MerchantCouponEdit : KWPFUserControl
    {

        /// <summary>
        /// Coupon given to the constructor, where null means create mode. In edit mode its _id
        /// drives the load requests, and its type and index are reused when the type list arrives
        /// and again on save.
        /// </summary>
        public MCoupon Mcoupon
        {
            get;
            set;
        }

        public PopMode EditMode
        {
            get;
            set;
        }

        /// <summary>
        /// Type to preselect in create mode. A null value or the ALL_COUPON id falls back to the
        /// first entry of the list.
        /// </summary>
        public MCouponType couponType
        {
            get;
            set;
        }
        public int index
        {
            get;
            set;
        }

        /// <summary>
        /// Id from the coupon that the edit-mode load returned, used as the PUT URL segment. It
        /// stays empty in create mode and when that load fails.
        /// </summary>
        private string editId = "";
        public MerchantCouponEdit(MCoupon coupon=null,MCouponType type=null,int index=0)
        {
            InitializeComponent();
            Mcoupon = coupon;
            this.index = index;
            this.couponType = type;
            this.Loaded += WPFCouponEdit_Loaded;
        }

        void WPFCouponEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the photo directory before _initData can start the photo fetch. It is only set
            // for an existing coupon and is keyed by its id.
            _initEditPhotoPanelConfig();    		
            _initData();
        }

        private void _initData()
        {
            if(Mcoupon==null)
            {
                EditMode = PopMode.Create;
                _InitCreate();            
            }
            else
            {
                EditMode = PopMode.Edit;
                _InitEdit();            
            }
            // Runs in both modes with no ordering against the coupon fetch, because each request
            // completes on its own pool thread.
            GetCouponTypeList();
            
        }
        private void GetCouponTypeList()
        {
            ThreadPoolHelper.QueueUserWorkItem(() =>
            {
                SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                var result = request.GET<MCouponType[]>("/coupon_type");
                // Results are applied on the UI thread because ItemsSource and the selection
                // belong to WPF controls. On failure the combo box is left without items.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!result.success)
                    {
                        SoftEnv.Logger.Error(result.msg);
                        Microsoft.Windows.Controls.MessageBox.Show("数据查询出错");
                        return;
                    }
                    List<MCouponType> couponTypelist = result.data.ToList();
                    cmbCouponType.ItemsSource = couponTypelist;
                    if (EditMode == PopMode.Create)
                    {
                        // ALL_COUPON is treated like no type, so the combo box selects index 0.
                        // Any other id is matched through SelectedValue.
                        if (couponType != null && !couponType._id.Equals("ALL_COUPON"))
                        {
                            cmbCouponType.SelectedValue = couponType._id;
                        }
                        else
                        {
                            cmbCouponType.SelectedIndex = 0;
                        }
                    }
                    else if (EditMode == PopMode.Edit)
                    {
                        // Uses the type of the constructor's coupon, not the type of the coupon
                        // returned by the edit fetch.
                        cmbCouponType.SelectedValue = Mcoupon.type._id;

                    }
                }));
            });


          
        }
 

        private void _initEditPhotoPanelConfig()
        {
            if (Mcoupon != null)
            {
                editPhotoPanel.SaveDerectory = "coupon\\" + Mcoupon._id + "\\";
            }
        }
        private void _InitEdit()
        {
            // The indicator stays on until _initCouponPhoto finishes, or it is cleared below if
            // the coupon fetch fails.
            busyIndicator.BusyContent = "正在加载数据,请稍后...";
            busyIndicator.IsBusy = true;
            // The control is passed in as ts, so the pool thread reaches Dispatcher and the child
            // controls through it.
            ThreadPoolHelper.QueueUserWorkItem((MerchantCouponEdit ts) =>
            {
                SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                request.AddUrlSegment("coupon_id", ts.Mcoupon._id);
                var result = request.GET<MCoupon>("/coupon/{coupon_id}");
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    if (result.success && result.data != null)
                    {
                        // The fetched coupon replaces the data context, while the date text boxes
                        // are filled directly from StartTime and EndTime. The photo fetch starts
                        // only after this succeeds.
                        ts.DataContext = result.data;
                        editId = result.data._id;
                        tbEndTime.Text = result.data.EndTime;
                        tbStartTime.Text = result.data.StartTime;
                        _initCouponPhoto(result.data);
                    }
                    else
                    {
                        ts.busyIndicator.IsBusy = false;
                    }
                }));
            }, this);
        }

        void _initCouponPhoto(MCoupon coupon)
        {
            if (coupon != null)
            {
                ThreadPoolHelper.QueueUserWorkItem((MerchantCouponEdit ts, MCoupon a) =>
                {
                    SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                    request.AddUrlSegment("coupon_id", a._id);
                    var result = request.GET<MPhoto[]>("/coupon/{coupon_id}/photo");
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        // The panel is cleared before adding, so a failed photo request leaves it
                        // empty. The busy indicator is turned off in either case.
                        ts.editPhotoPanel.ClearPhotosData();
                        if (result.success && result.data != null)
                        {
                            ts.editPhotoPanel.AddPhotos(result.data,false);
                        }
                    }));
                }, this, coupon);
            }
        }

        private void _InitCreate()
        {
            // A fresh, empty coupon becomes the binding source for the create form.
            DataContext = new MCoupon();
            this.editPhotoPanel.ClearPhotosData();
        }

        void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the owner window with false, unlike the true passed after a successful save.
            this.wpfHelper.CloseOwnerForm(false);
        }

        private void _DeletePhotosToServer(MCoupon coupon, IEnumerable<MPhoto> delPhotos)
        {
            // Runs on the pool thread started by _updatePhotos. Each photo is removed with its own
            // DELETE request. A failure is only logged and the loop goes on with the next photo,
            // so some deletions can succeed while others do not.
            if (delPhotos != null && delPhotos.Count() > 0)
            {
                for (int i = 0; i < delPhotos.Count(); i++)
                {
                    SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                    request.AddUrlSegment("coupon_id", coupon._id);
                    MPhoto photo = delPhotos.ToArray()[i];
                    request.AddUrlSegment("photo_id", photo._id);
                    IResult result = request.DELETE("/coupon/{coupon_id}/photo/{photo_id}");
                    if (result.success)
                    {
                        SoftEnv.Logger.Info("删除照片成功。");
                    }
                    else
                    {
                        SoftEnv.Logger.Error("删除照片出错。" + result.msg);
                    }
                }
            }
            
        }

        private void _InsertPhotosToServer(MCoupon coupon, List<MPhoto> newPhotos) 
        {
            // Each new photo is uploaded as a multipart field named file, with its width and
            // height as parameters. As with deletions, failures are logged and neither stop the
            // loop nor reach the user.
            if (newPhotos != null && newPhotos.Count() > 0)
            {
                for (int i = 0; i < newPhotos.Count(); i++)
                {
                    SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
                    request.AddUrlSegment("coupon_id", coupon._id);
                    MPhoto photo = newPhotos.ToArray()[i];
                    request.AddFile("file", photo.path);
                    request.AddParameter("width", photo.width);
                    request.AddParameter("height", photo.height);
                    IResult result = request.POST("/coupon/{coupon_id}/photo");
                    if (result.success)
                    {
                        SoftEnv.Logger.Info("上传照片成功。");
                    }
                    else
                    {
                        SoftEnv.Logger.Error("上传照片出错。" + result.msg);
                    }
                }
            }
           
        }

        void save_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first so that a second click cannot send the same coupon twice while
            // saving. Every exit below re-enables it, and on success that happens in
            // _updatePhotos.
            save.IsEnabled = false;
            // CheckInput returns an empty string when every check passes, otherwise the message of
            // the first check that failed.
            string retMessage = CheckInput();
            if (!string.IsNullOrEmpty(retMessage))
            {
                SoftEnv.Logger.Warn("客户信息输入验证失败,提示信息：" + retMessage + ".");
                this.wpfHelper.ShowMessage(retMessage, "");
                save.IsEnabled = true;
                return;
            }
            busyIndicator.BusyContent = "正在保存数据,请稍后...";
            busyIndicator.IsBusy = true;
            // The coupon request below runs inside this UI-thread handler and returns only when
            // the server answers. Only the photo work is moved to a pool thread.
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            // end moves the parsed end date to its last whole second. A date-only text parses to
            // midnight T, so end = T + 86,400,000 − 1,000 = T + 86,399,000 ms, which is 23:59:59
            // that day. begin stays at the parsed start. These parses rely on CheckInput having
            // checked both dates and the count.
            MCoupon coupon = new MCoupon
            {
                name = tbName.Text,
                begin =DateTimeHelper.GetUnixTimeMilliseconds(DateTime.Parse(tbStartTime.Text)),
                end = DateTimeHelper.GetUnixTimeMilliseconds( DateTime.Parse(tbEndTime.Text))+86400*1000-1*1000,
                content = tbDetail.Text,
                title = tbTitle.Text,
                type=cmbCouponType.SelectedItem as MCouponType,
                over = Convert.ToInt32(tbCouponNumber.Text)
               
            };
            request.AddParameter("name", coupon.name);
            request.AddParameter("content", coupon.content);
            request.AddParameter("title", coupon.title);
            request.AddParameter("begin", coupon.begin);
            request.AddParameter("end", coupon.end);
            request.AddParameter("total", coupon.over);
            // The type is sent as the JSON of the whole selected MCouponType object, not just its
            // id.
            request.AddParameter("type",JsonHelper.Serialize(coupon.type));    
            
            if (EditMode == PopMode.Edit)
            {
                coupon._id = editId;
                // Edit mode also sends the index of the original coupon and puts editId into the
                // URL.
                request.AddParameter("index", Mcoupon.index);             
                request.AddUrlSegment("coupon_id", editId);
                var result = request.PUT<MCoupon>("/coupon/{coupon_id}");
                if (result.success)
                {
                    SoftEnv.Logger.Info("修改活动基础信息成功");
                    SoftEnv.Logger.Info("修改活动基础信息成功");
                    this._updatePhotos(coupon, false);
                }
                else
                {
                    SoftEnv.Logger.Info("修改失败" + result.msg);
                    busyIndicator.IsBusy = false;
                    this.wpfHelper.ShowMessage("修改未完成" + result.msg, "");
                    save.IsEnabled = true;
                }
            }
            else
            {
                var result = request.POST<MCoupon>("/coupon");
                if (result.success)
                {
                    SoftEnv.Logger.Info("保存活动基础信息成功");
                    SoftEnv.Logger.Info("保存活动基础信息成功");
                    // The coupon from the response is passed on, so photo uploads use the id the
                    // server assigned to it.
                    this._updatePhotos(result.data, true);
                }
                else
                {
                    SoftEnv.Logger.Info("保存失败" + result.msg);
                    busyIndicator.IsBusy = false;
                    this.wpfHelper.ShowMessage("保存失败" + result.msg, "");
                    save.IsEnabled = true;
                }
            }
            


        }



        /// <summary>
        /// 更新相片
        /// </summary>
        private void _updatePhotos(MCoupon coupon, bool isCreate = false)
        {
            // Reads the panel's lists on the UI thread before passing them to the pool thread.
            List<MPhoto> newPhotos = editPhotoPanel.NewPhotos;
            IEnumerable<MPhoto> delPhotos = editPhotoPanel.delPhotos;

            ThreadPoolHelper.QueueUserWorkItem(
                (MCoupon a, List<MPhoto> nps, IEnumerable<MPhoto> dps, MerchantCouponEdit ts) =>
            {
                _InsertPhotosToServer(coupon, nps);
                // Uploads run before deletions. A newly created coupon has no photos on the server
                // yet, so deletions are skipped in that case.
                if (!isCreate)
                {
                    _DeletePhotosToServer(coupon, dps);
                }

                // Success is reported only after all uploads and deletions have returned.
                // Individual photo failures were only logged.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    ts.wpfHelper.ShowMessage("保存成功", "");
                    save.IsEnabled = true;
                    // Closes with true, so the caller reloads its list and a second save cannot
                    // create the coupon again.
                    ts.wpfHelper.CloseOwnerForm(true);
                }));
            }, coupon, newPhotos, delPhotos, this);
        }


        private string CheckInput()
        {
            // Each step runs only while message is still empty, so the first failing check sets
            // the result and later checks are skipped. The order is name, title, both dates
            // present, both parsing as dates, start-versus-end order, count present and numeric, a
            // type selected, and at least one photo.
            string message = "";

            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(tbName.Text, "大礼包名称") : message;
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(tbTitle.Text, "大礼包大礼包副标题") : message;
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(tbStartTime.Text, "大礼包开始时间") : message;
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(tbEndTime.Text, "大礼包截至日期") : message;
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckIsDate(tbStartTime.Text, "大礼包开始时间") : message;
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckIsDate(tbEndTime.Text, "大礼包截至日期") : message;
            if (string.IsNullOrEmpty(message) ) { message = KKWPFControlsValidator.CheckDateIsLaterThanAnotherOne(tbStartTime.Text, "大礼包开始时间", tbEndTime.Text, "大礼包截至日期"); }
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(tbCouponNumber.Text, "添加大礼包数量") : message;
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckIsNumber(tbCouponNumber.Text, "添加大礼包数量") : message;
            if (string.IsNullOrEmpty(message) && (cmbCouponType.SelectedIndex < 0))
            {
                message = "添加大礼包商家为空";
            }

            // PhotoCount must be at least 1 for the form to pass.
            if (string.IsNullOrEmpty(message) && this.editPhotoPanel.PhotoCount <= 0)
            {
                message = "添加照片数量不能小于0";
            }

            return message;
        }




        public bool InsertedPhoto { get; set; }
        public bool DeletedPhoto { get; set; }

        public bool IsShowLoading
        {
            get;
            set;
        }
    }
}
