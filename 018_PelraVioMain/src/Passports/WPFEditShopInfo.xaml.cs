/*
 * Edits the logged-in shop's profile and its gallery photos, and shows the account's remaining
 * quota and expiry. On load it points the photo panel's save directory at the shop, binds the shop
 * record as DataContext, finds or creates the gallery named shop in the background to fill the
 * panel, and starts a 30-second poll of the account status. Saving validates the input, PUTs the
 * text fields, copies them into the ShopDAL record, then uploads new photos and deletes removed
 * ones in the background before reloading everything. The gallery property is written by the
 * loading work and read by the photo saves, and photoSaveFailed carries failures from those saves
 * to the final message.
 */
using PelraVio.Main.Shop.Address;
using PelraVio.Main.Shop.Friend;
using PelraVio.Main.Shop.Logo;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Controls;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using Microsoft.Windows.Controls;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace PelraVio.Main.Passports
{
    public partial class WPFEditShopInfo : KWPFUserControl
    {
        /// <summary>
        /// Gallery that photo uploads and deletions target. It is null until the background load
        /// finds or creates it, and an upload attempted before then is refused and marked as
        /// failed.
        /// </summary>
        public MGallery gallery { get; set; }
        /// <summary>
        /// Set by the upload and delete helpers on any failed request and reset at the start of
        /// each photo save, so it covers only the latest save.
        /// </summary>
        private bool photoSaveFailed;

        public WPFEditShopInfo()
        {
            InitializeComponent();

            Loaded += WPFEditShopInfo_Loaded;
        }

        private void WPFEditShopInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // All three steps use the logged-in passport's shop id. The save directory is set
            // first so it is in place before InitControlData starts loading gallery photos into
            // the panel.
            string shopId = wpfHelper.Passport._id;
            _initEditPhotoPanelConfig(shopId);
            InitControlData(shopId);
            //获取账户到期时间
            StartTimeOutTimer();
        }

        private void StartTimeOutTimer()
        {
            // A Windows Forms timer raises Tick on the UI thread that created it, and the handler
            // hands the request to background work. The interval is 30 × 1000 ms = 30 seconds.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 30 * 1000;
            t.Tick += timer_Tick;
            t.Start();
            // Runs the first check now instead of waiting for the first 30-second tick. Passing
            // the timer lets the check stop it.
            ShowTimerOut(this, t);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            System.Windows.Forms.Timer timer = sender as System.Windows.Forms.Timer;
            ShowTimerOut(this, timer);
        }

        /// <summary>
        /// Fetches the shop record in queued background work and updates the account panel on the
        /// UI thread through Dispatcher.Invoke. A failed request or missing data leaves the panel
        /// as it is, and while the timer runs the next tick tries again.
        /// </summary>
        private void ShowTimerOut(WPFEditShopInfo thisControl, System.Windows.Forms.Timer t = null)
        {
            ThreadPoolHelper.QueueUserWorkItem((ts, timer) =>
            {
                //显示关闭店铺账户到期时间的显示
                SRestRequest restGroup = PelraVioRemote.GetWeiShopManageRestRequest();
                restGroup.AddUrlSegment("shop_id", wpfHelper.Passport._id);
                var result = restGroup.GET<MShop>("/shop/{shop_id}");
                Dispatcher.Invoke(new Action(() =>
                {
                    //true 开启（默认） false 关闭 
                    if (result.success && result.data != null)
                    {
                        // account_show is nullable: null counts as on, like true. Only an explicit
                        // false hides the panel and stops the polling.
                        if (result.data.account_show == true || result.data.account_show == null)
                        {
                            //开启账户到期时间显示
                            ts.accountTimeoutPanel.Visibility = System.Windows.Visibility.Visible;
                            // A zero or null income hides the remaining-count line. Otherwise the
                            // line shows income minus expenditure, e.g. income 100 and expenditure
                            // 30 shows 70.
                            if (result.data.income == 0 || result.data.income == null)
                            {
                                ts.quantity.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                ts.quantity.Text = string.Format("剩余制作量{0}个", result.data.income - result.data.expenditure);
                            }
                            if (result.data.expire == null)
                            {
                                ts.expiration.Visibility = System.Windows.Visibility.Collapsed;

                            }
                            else
                            {
                                // expire is converted to a DateTime and shown as a year-month-day
                                // date. A null expire hides this line instead.
                                ts.expiration.Text = string.Format("帐号过期时间：{0}", Convert.ToDateTime(result.data.expire).ToString("yyyy-MM-dd"));

                            }

                        }
                        else//关闭账户到期时间
                        {
                            // Stopping the timer ends the polling, and no further check runs until
                            // a new timer is started on a later Loaded.
                            if (timer != null)
                            {
                                timer.Stop();
                            }
                            ts.accountTimeoutPanel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }));
            }, thisControl, t);
        }

        private void _initEditPhotoPanelConfig(string shopId)
        {
            if (shopId != null)
            {
                // Photos are saved under a per-shop directory, e.g. id abc gives shop\abc\. A null
                // id leaves the panel's directory unchanged.
                this.editPhotoPanel.SaveDerectory = string.Format("shop\\{0}\\", shopId);
            }
        }

        private void InitControlData(string shopId)
        {
            // Runs synchronously on the calling thread. It is also called through the UI
            // dispatcher after a save, to reload the form.
            var result = wpfHelper.ShopDAL.ShopGetByID(shopId);
            if (result.success)
            {
                MShop shop = result.data;

                // The email box is filled directly. The rest of the form can bind to the shop
                // through the DataContext set next.
                RegEmail.Text = shop.email;

                this.DataContext = shop;

                // Gallery photos load only after the shop record was found. On failure the panel
                // keeps the photos it already has.
                _initGalleryPhoto();
            }
            else
            {
                wpfHelper.ShowMessage("未找到要修改的商户信息 ,请稍后重试！");
            }
        }

        private void _initGalleryPhoto()
        {
            // All gallery requests run in queued background work. Only the panel update goes back
            // to the UI thread.
            ThreadPoolHelper.QueueUserWorkItem((ts) =>
            {
                SRestRequest restGroup = PelraVioRemote.GetWeiShopManageRestRequest();
                var result = restGroup.GET<MGallery[]>("/gallery");
                if (result.success)
                {
                    //获取现有的画廊
                    MGallery currentGallery = new MGallery();
                    // Takes the first gallery whose name equals shop exactly, with case counting.
                    // Any later gallery with that name is ignored.
                    foreach (var gal in result.data)
                    {
                        if (gal.name.Equals("shop"))
                        {
                            currentGallery = gal;
                            break;
                        }
                    }
                    // A matched gallery is named shop, so only the unmatched placeholder can reach
                    // this branch, and only when its name is empty. A new gallery is then created;
                    // it is not searched for photos, and the panel is not touched.
                    if (currentGallery == null || string.IsNullOrEmpty(currentGallery.name))
                    {
                        //为用户创建商户画廊--用于显示/编辑商家图片
                        SRestRequest restGroup2 = PelraVioRemote.GetWeiShopManageRestRequest();
                        restGroup2.AddParameter("name", "shop");
                        var result2 = restGroup2.POST<MGallery>("/gallery");
                        if (result2.success)
                        {
                            // If the creation fails, gallery keeps its earlier value (null on the
                            // first load), so later uploads are refused and logged.
                            gallery = result2.data;
                        }
                    }
                    else
                    {
                        //直接使用现有画廊
                        gallery = currentGallery;

                        //根据画廊获取照片
                        SRestRequest restGroup3 = PelraVioRemote.GetWeiShopManageRestRequest();
                        restGroup3.AddUrlSegment("gallery_id", currentGallery._id);
                        var result3 = restGroup3.GET<MPhoto[]>("/gallery/{gallery_id}/photo");
                        if (result3.success)
                        {
                            try
                            {
                                // The panel is cleared and refilled inside one Invoke on the UI
                                // thread. An exception thrown there comes back through Invoke and
                                // is logged here instead of ending the worker.
                                Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.editPhotoPanel.ClearPhotosData();
                                        this.editPhotoPanel.AddPhotos(result3.data, false);
                                    }));
                            }
                            catch (Exception ex)
                            {
                                SoftEnv.Logger.Fatal("初始化画廊照片出错", ex);
                            }
                        }
                    }
                }
            }, this);
        }

        /// <summary>
        /// Deletes each photo from the current gallery one request at a time. A failure is logged
        /// and recorded, and does not stop the remaining deletions.
        /// </summary>
        private void _DeletePhotosToServer(IEnumerable<MPhoto> delPhotos)
        {
            // A null or empty list sends no requests and leaves photoSaveFailed untouched.
            if (delPhotos != null && delPhotos.Count() > 0)
            {
                for (int i = 0; i < delPhotos.Count(); i++)
                {
                    var p = delPhotos.ToArray()[i];

                    SRestRequest restGroup = PelraVioRemote.GetWeiShopManageRestRequest();
                    // Each photo gets its own freshly built request, with the gallery and photo
                    // ids filled into the URL.
                    restGroup.AddUrlSegment("gallery_id", this.gallery._id);
                    restGroup.AddUrlSegment("photo_id", p._id);
                    var result = restGroup.DELETE("/gallery/{gallery_id}/photo/{photo_id}");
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
        /// Uploads each new photo's file from its local path, along with its width and height.
        /// A failure is logged and recorded, so the final message tells that some photos were not
        /// saved.
        /// </summary>
        private void _InsertPhotosToServer(List<MPhoto> newPhotos)
        {
            if (newPhotos != null && newPhotos.Count() > 0)
            {
                // With no gallery loaded, the whole batch is skipped and counted as one failure
                // before any file is read.
                if (this.gallery == null)
                {
                    SoftEnv.Logger.Error("上传照片出错。画廊未加载。");
                    this.photoSaveFailed = true;
                    return;
                }
                for (int i = 0; i < newPhotos.Count; i++)
                {
                    var p = newPhotos.ToArray()[i];

                    SRestRequest restGroup = PelraVioRemote.GetWeiShopManageRestRequest();
                    // The local file at p.path is sent as the file part, with width and height as
                    // extra parameters. A failed upload does not stop the next one.
                    restGroup.AddFile("file", p.path);
                    restGroup.AddUrlSegment("gallery_id", this.gallery._id);
                    restGroup.AddParameter("width", p.width);
                    restGroup.AddParameter("height", p.height);
                    var result = restGroup.POST("/gallery/{gallery_id}/photo");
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

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // An empty msg means every check passed. Otherwise the first failing check's message
            // is shown and nothing is sent.
            string msg = InputsValidate();

            if (!string.IsNullOrEmpty(msg))
            {
                SoftEnv.Logger.Debug("修改信息输入验证失败,提示信息：" + msg + ".");
                wpfHelper.ShowMessage(msg);
            }
            else
            {
                // The busy indicator stays on until a failure branch below clears it or, on
                // success, until the background photo save finishes.
                this.busyIndicator.IsBusy = true;

                SRestRequest restGroup = PelraVioRemote.GetWeiShopManageRestRequest();
                restGroup.AddUrlSegment("shop_id", wpfHelper.Passport._id);
                // Text fields are trimmed before sending; the description is sent as typed.
                restGroup.AddParameter("name", RegShopName.Text.Trim().ToString());
                restGroup.AddParameter("mobile", RegMobile.Text.Trim().ToString());
                restGroup.AddParameter("area", RegArea.Text.Trim().ToString());
                restGroup.AddParameter("phone", RegPhone.Text.Trim().ToString());
                restGroup.AddParameter("contact", RegLinkman.Text.Trim().ToString());
                restGroup.AddParameter("description", tbDescription.Text.ToString());
                var resultq = restGroup.PUT<MShop>("/shop/{shop_id}");
                if (resultq.success)
                {
                    // After the server accepts the change, the shop record is fetched again
                    // through ShopDAL and the edited fields are copied onto it. It is then passed
                    // to UpdateShop, so its other fields keep their fetched values.
                    var resultShop = wpfHelper.ShopDAL.ShopGetByID(wpfHelper.Passport._id);
                    if (resultShop.success)
                    {
                        MShop tempShop = resultShop.data;
                        tempShop.area = RegArea.Text.Trim().ToString();
                        tempShop.phone = RegPhone.Text.Trim().ToString();
                        tempShop.name = RegShopName.Text.Trim().ToString();
                        tempShop.mobile = RegMobile.Text.Trim().ToString();
                        tempShop.contact = RegLinkman.Text.Trim().ToString();
                        tempShop.description = tbDescription.Text.ToString();
                        wpfHelper.ShopDAL.UpdateShop(tempShop);

                        // Photos are saved only after both the PUT and the refetch succeed. A
                        // failed PUT leaves the photo edits unsent.
                        _updatePhotos();
                    }
                    else
                    {
                        wpfHelper.ShowMessage("修改失败");
                        busyIndicator.IsBusy = false;
                    }
                }
                else
                {
                    SoftEnv.Logger.Error("修改商户信息失败,错误信息：" + resultq.msg);
                    wpfHelper.ShowMessage(resultq.msg);
                    busyIndicator.IsBusy = false;
                }

            }
        }

        private void _updatePhotos()
        {

            // Both lists are read here on the UI thread and handed to the worker, which never
            // touches the panel directly.
            var newPhotos = this.editPhotoPanel.NewPhotos;
            var delPhotos = this.editPhotoPanel.delPhotos;


            //插入照片和删除照片基本上不可能需要等待，所以异步处理，然后提示修改成功。
            ThreadPoolHelper.QueueUserWorkItem((dps, nps, ts) =>
            {
                // The flag is reset for each save. Inserts run before deletes, and both finish
                // before the message is chosen.
                this.photoSaveFailed = false;
                _InsertPhotosToServer(nps);
                _DeletePhotosToServer(dps);
                ts.busyIndicator.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    ts.wpfHelper.ShowMessage(ts.photoSaveFailed ? "部分照片保存失败" : "保存成功");

                    // Reloading the shop and gallery from the server shows what was actually
                    // saved. It runs inside the Invoke, on the UI thread.
                    InitControlData(wpfHelper.Passport._id);
                }));
            }, delPhotos, newPhotos, this);



        }

        /// <summary>
        /// Checks run in this order: mobile format, mobile-or-landline alternative, contact
        /// required, shop name required. Each runs only while msg is empty, so the message of the
        /// first failure is returned, and an empty string means the input is valid.
        /// </summary>
        private string InputsValidate()
        {
            string msg = "";
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckMobile(this.RegMobile.Text, "手机") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAlternative(this.RegMobile.Text, this.RegPhone.Text, "手机", "座机") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.RegLinkman.Text, "联系人") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.RegShopName.Text, "店名") : msg;
            return msg;
        }

        private void update_password_Click(object sender, RoutedEventArgs e)
        {
            WPFUpdatePassport update = new WPFUpdatePassport();
            // Each dialog is a new control instance shown modally, owned by the application's
            // first window.
            wpfHelper.ShowDModalWindow("修改密码", update, App.Current.Windows[0]);
        }

        private void btShowAddress_Click(object sender, RoutedEventArgs e)
        {
            UCWPFAddressList ucAddressList = new UCWPFAddressList();
            wpfHelper.ShowDModalWindow("地址管理", ucAddressList, App.Current.Windows[0]);
        }

        /// <summary>
        /// Opens the same address dialog as btShowAddress_Click.
        /// </summary>
        private void update_address_Click(object sender, RoutedEventArgs e)
        {
            UCWPFAddressList ucAddressList = new UCWPFAddressList();
            wpfHelper.ShowDModalWindow("地址管理", ucAddressList, App.Current.Windows[0]);
        }

        private void update_logo_Click(object sender, RoutedEventArgs e)
        {
            UCLogoManager uclm = new UCLogoManager();
            wpfHelper.ShowDModalWindow("Logo管理", uclm, App.Current.Windows[0]);
        }

        private void update_friend_Click(object sender, RoutedEventArgs e)
        {
            UCWPFFriendList ucFriendList = new UCWPFFriendList();
            wpfHelper.ShowDModalWindow("联盟商家管理", ucFriendList, App.Current.Windows[0]);
        }
    }
}
