/*
 * Creates or edits one customer's invitation in a WPF control that hosts a local HTML map in a web
 * browser. When the control loads, it navigates the browser to the map page. Only after that page
 * finishes loading does it fill the form, place a marker and fetch music on a thread-pool thread.
 * An invitation passed to the constructor is edited; otherwise a new one is prefilled from the
 * customer record. The control is handed to the page as its scripting object, and the public
 * SetAddress stores a located address and coordinates on the invitation. Saving validates the
 * form, requires a located address, copies the fields into the invitation, then posts or puts it
 * from a worker thread and reports the result through the Dispatcher.
 */
using PelraVio.InvitationBuilder.Helper;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.SDK.Models.Shop;
using PelraVio.SDK.Models.Shop.Address;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.DateTimes;
using Mivinex.Resources;
using Mivinex.Serializable;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PelraVio.InvitationBuilder.Invitations;

namespace PelraVio.InvitationBuilder.Invitations.Editors
{
    /// <summary>
    /// WPFInvitationEdit.xaml 的交互逻辑
    /// </summary>
    public partial class WPFInvitationEdit : KWPFUserControl
    {

        /// <summary>
        /// Used in create mode both to load the customer record and as the URL segment of the POST.
        /// </summary>
        public string customer_id;
        public MCustomer customer;
        public override string Title
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Null after construction means create mode; _initData then replaces it with a new
        /// instance, so it is non-null once the map page has loaded.
        /// </summary>
        public MInvitation mInvitation { get; set; }
        /// <summary>
        /// Set by _initData; save_Click sends a POST when this is Create and a PUT otherwise.
        /// </summary>
        public PopMode EditMode { get; set; }
        public WPFInvitationEdit(string customer_id, MInvitation invitation =null)
        {
            InitializeComponent();
            this.mInvitation = invitation;
            this.customer_id = customer_id;
            // Map setup is deferred until the control is loaded.
            this.Loaded += WPFCustomerEdit_Loaded;
        }
        //初始化音乐信息
        private void _InitMusicData()
        {
            // The indicator is cleared inside the dispatcher callback whether the request succeeds
            // or fails.
            busyMusicIndicator.BusyContent = "正在加载音乐数据，请稍后...";
            busyMusicIndicator.IsBusy = true;
            // The control is passed in as ts so the worker touches UI elements only through
            // ts.Dispatcher.Invoke.
            ThreadPoolHelper.QueueUserWorkItem<WPFInvitationEdit>((ts) =>
           {
               //获取音乐信息
               var _request = PelraVioRemote.GetShopClientRestRequest();
               // Only the first page is requested (offset 0, limit 100); later entries are never
               // fetched.
               _request.AddParameter("offset", 0);
               _request.AddParameter("limit", 100);
               IResult<MShopMusic[]> shopMusics = _request.GET<MShopMusic[]>("/music");
               ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyMusicIndicator.IsBusy = false;
                    // On failure or null data the server message is logged and a retry prompt is
                    // shown, and the combo box is left unchanged.
                    if (shopMusics.success && shopMusics.data != null)
                    {
                        _initMusicData(shopMusics.data);
                    }
                    else
                    {
                        SoftEnv.Logger.Error(shopMusics.msg);
                        ts.wpfHelper.ShowMessage("查询音乐数据出错,请稍后重试！", "");
                    }
                })
               );
           }, this
            );
        }
        /// <summary>
        /// A non-empty list shows the music combo box and its tooltip; null or empty shows the
        /// no-music labels instead.
        /// </summary>
        private void _initMusicData(MShopMusic[] mShopMusic)
        {
            if (mShopMusic != null && mShopMusic.Length > 0)
            {
                this.cbMusic.Visibility = Visibility.Visible;
                this.music_tooltip.Visibility = Visibility.Visible;
                this.noMusic.Visibility = Visibility.Hidden;
                this.noMusicToolTip.Visibility = Visibility.Hidden;
                cbMusic.ItemsSource = mShopMusic;
                if (mInvitation != null && mInvitation.music != null)
                {
                    // The existing selection is matched by _id without breaking out of the loop,
                    // so if several entries share that id the last one is selected.
                    for (int i = 0; i < cbMusic.Items.Count; i++)
                    {
                        MShopMusic music = cbMusic.Items[i] as MShopMusic;
                        if (music._id == mInvitation.music._id)
                        {
                            cbMusic.SelectedIndex = i;
                        }
                    }
                }
            }
            else
            {
                this.cbMusic.Visibility = Visibility.Hidden;
                this.music_tooltip.Visibility = Visibility.Hidden;
                this.noMusic.Visibility = Visibility.Visible;
                this.noMusicToolTip.Visibility = Visibility.Visible;
            }
        }
        private void WPFCustomerEdit_Loaded(object sender, RoutedEventArgs e)
        {
            _initMap();
        }
        private void _initMap()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // The map page is resolved from HTML\map\map.html under the application base
            // directory.
            wbMap.Navigate(new Uri(baseDir + "HTML\\map\\map.html"));
            wbMap.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(wbMap_LoadCompleted);
            wbMap.MouseEnter += wbMap_MouseEnter;
            var scriptInvoker = new ObjectForScriptingHelper(this);
            // The page's script can call public members of the helper, which wraps this control.
            wbMap.ObjectForScripting = scriptInvoker;
        }
        void wbMap_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moves keyboard focus to the browser whenever the pointer enters it, so map input
            // reaches the page.
            wbMap.Focus();
        }
        private void wbMap_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {

            // Data setup waits for the page because MarkerMap invokes script functions that exist
            // only after map.html has loaded.
            _initData();
            _InitMusicData();
        }

        private void _initData()
        {
            if (mInvitation != null)
            {
                this.EditMode = PopMode.Modify;
                _InitEdit();
            }
            else
            {
                this.EditMode = PopMode.Create;
                mInvitation = new MInvitation();
                _InitCreate();
            }
            // Runs in both modes; mInvitation is always non-null here.
            MarkerMap();
        }

        private void _InitEdit()
        {
            this.DataContext = mInvitation;
            // The start time is set explicitly from BeginTime rather than being taken from the
            // DataContext.
            this.tbStartTime.Value = Convert.ToDateTime(mInvitation.BeginTime);
        }
        private void _InitCreate()
        {
            // The customer is fetched synchronously on the UI thread. If no data comes back, the
            // method returns early and leaves the new invitation blank with no DataContext.
            IResult<MCustomer> rt = this.wpfHelper.ShopDAL.CustomerGetByID(customer_id);
            if (rt.data == null)
                return;
            this.mInvitation.name = rt.data.name;
            this.mInvitation.begin = DateTimeHelper.GetUnixTimeMilliseconds(DateTime.Now);
            // The phone number depends on customer type: Boy takes boy_mobile, Parent takes
            // parent_mobile, Girl takes mobile, and any other type leaves mobile unset.
            switch (rt.data.ctype)
            {
                case CUSTOMER_TYPE.Boy:
                    this.mInvitation.mobile = rt.data.boy_mobile;
                    break;
                case CUSTOMER_TYPE.Parent:
                    this.mInvitation.mobile = rt.data.parent_mobile;
                    break;
                case CUSTOMER_TYPE.Girl:
                    this.mInvitation.mobile = rt.data.mobile;
                    break;
                default:
                    break;
            }
            this.DataContext = mInvitation;
        }
       
        private void save_Click(object sender, RoutedEventArgs e)
        {
            // An empty string means every required field passed; otherwise it holds the first
            // failure message.
            string tips = CheckInputs();
            if (!string.IsNullOrEmpty(tips))
            {
                SoftEnv.Logger.Debug("请帖信息验证失败,提示信息：" + tips + ".");
                this.wpfHelper.ShowMessage(tips, "");
                return;
            }
            // A missing address or a latitude of zero or below counts as not located, which also
            // covers a default MShopAddress that was never set by SetAddress.
            if (mInvitation.address == null || mInvitation.address.latitude<=0)
            {
                tips = "你输入的地址无法在地图中定位，请定位后重新保存";
                SoftEnv.Logger.Debug(tips);
                this.wpfHelper.ShowMessage(tips, "");
                return;
            }
            busyIndicator.IsBusy = true;
            busyIndicator.BusyContent = "正在保存，请稍后...";
            // Trimmed control values overwrite whatever the invitation held before the request is
            // built.
            mInvitation.name = tbName.Text.Trim();
            mInvitation.begin = DateTimeHelper.GetUnixTimeMilliseconds(this.tbStartTime.Value.Value);
            mInvitation.mobile = tbPhone.Text.Trim();
            mInvitation.content = tbContent.Text.Trim();
            mInvitation.music = (MShopMusic)cbMusic.SelectedValue;
            // The invitation is passed to the worker as mi; music and address are sent as JSON
            // strings.
            ThreadPoolHelper.QueueUserWorkItem<WPFInvitationEdit, MInvitation>((ts, mi) =>
              {
                  var _request = PelraVioRemote.GetShopClientRestRequest();
                  _request.AddParameter("name", mi.name);
                  _request.AddParameter("content", mi.content);
                  _request.AddParameter("begin", mi.begin);
                  _request.AddParameter("mobile", mi.mobile);
                  _request.AddParameter("music", JsonHelper.Serialize(mi.music));
                  _request.AddParameter("address", JsonHelper.Serialize(mi.address));
                  if (EditMode == PopMode.Create)
                  {
                      _request.AddUrlSegment("customer_id", customer_id);
                      // Creation posts under the owning customer, while modification (the else
                      // branch) puts to the invitation's own _id.
                      IResult result = _request.POST("/customer/{customer_id}/invitation");
                      ts.Dispatcher.Invoke(new Action(() =>
                      {
                          ts.busyIndicator.IsBusy = false;
                          if (result.success)
                          {
                              this.wpfHelper.ShowMessage("请帖信息添加成功", "");
                              // The owner window is closed only after a successful save; on
                              // failure the form stays open for a retry.
                              this.wpfHelper.CloseOwnerForm(true);
                          }
                          else
                          {
                              SoftEnv.Logger.Error(result.msg);
                              this.wpfHelper.ShowMessage("请帖信息添加失败，请稍后重试！", "");
                          }
                      }));
                  }
                  else
                  {
                      _request.AddUrlSegment("invitation_id", mi._id);
                      IResult result = _request.PUT("/invitation/{invitation_id}");
                      ts.Dispatcher.Invoke(new Action(() =>
                      {
                          ts.busyIndicator.IsBusy = false;
                          if (result.success)
                          {
                              this.wpfHelper.ShowMessage("请帖信息修改成功", "");
                              this.wpfHelper.CloseOwnerForm(true);
                          }
                          else
                          {
                              SoftEnv.Logger.Error(result.msg);
                              this.wpfHelper.ShowMessage("请帖信息修改失败，请稍后重试！", "");
                          }
                      }));
                  }

              }, this, mInvitation
            );
        }
       
        /// <summary>
        /// The fields are checked in order: date, phone, content, address. Each later check runs
        /// only while msg is still empty, so the first failure is returned. The name is not
        /// checked.
        /// </summary>
        private string CheckInputs()
        {
            string msg = "";            
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbStartTime.Value, "日期") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbPhone.Text, "电话") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbContent.Text, "祝词") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.tbAddress.Text, "地址") : msg;
            return msg;
        }
        private void btnPointAddress_Click(object sender, RoutedEventArgs e)
        {
            MarkerAddress();
        }
        /// <summary>
        /// Sends the typed address text to the page's setAddressMarket function. Nothing happens if
        /// the browser is not loaded, and script errors are shown in a message box.
        /// </summary>
        private void MarkerAddress()
        {
            if (wbMap.IsLoaded)
            {
                try
                {
                    wbMap.InvokeScript("setAddressMarket", this.tbAddress.Text);//设置地址到地图中心
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }
            }
        }

        /// <summary>
        /// With a loaded browser and an address, places a marker at that longitude and latitude.
        /// Otherwise it calls setAddressMarket with an empty string. Script errors here are only
        /// logged.
        /// </summary>
        private void MarkerAddress(MShopAddress mShopAddress)
        {
            if (wbMap.IsLoaded && mShopAddress != null)
            {
                try
                {
                    wbMap.InvokeScript("setLocationMarket", mShopAddress.longitude, mShopAddress.latitude);//设置点到地图上
                }
                catch (Exception ex)
                {
                    SoftEnv.Logger.Error(ex.Message.ToString());
                }
            }
            else
            {
                try
                {
                    wbMap.InvokeScript("setAddressMarket", "");
                }
                catch (Exception ex)
                {
                    SoftEnv.Logger.Error(ex.Message.ToString());
                }
            }
        }
        /// <summary>
        /// With no stored address, an empty MShopAddress is passed so the overload still takes its
        /// coordinate branch.
        /// </summary>
        public void MarkerMap()
        {
            if (mInvitation != null && mInvitation.address != null)
            {
                MarkerAddress(mInvitation.address);
            }
            else
            {
                MarkerAddress(new MShopAddress());
            }
        }

        /// <summary>
        /// Creates the address if it is missing and then overwrites every field, storing the text
        /// box content as remark. A latitude above zero here lets save_Click pass its location
        /// check.
        /// </summary>
        public void SetAddress(float lat, float lng,String province,String city,String district,String street, String streetNumber)
        {
            Location location = new Location();
            location.lat = lat;
            location.lng = lng;
            if (this.mInvitation.address == null)
            {
                this.mInvitation.address = new MShopAddress();
            }
            this.mInvitation.address.province = province;
            this.mInvitation.address.city = city;
            this.mInvitation.address.district = district;
            this.mInvitation.address.street = street;
            this.mInvitation.address.streetNumber = streetNumber;
            this.mInvitation.address.latitude = lat;
            this.mInvitation.address.longitude = lng;
            this.mInvitation.address.remark = tbAddress.Text;
        }
    }
}
