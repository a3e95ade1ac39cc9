/*
 * Edits a shop address in a WPF user control that hosts a map page in a WebBrowser. The
 * constructor copies the given address into a new working object, and the map is loaded on Loaded.
 * Once the page finishes loading, the working object is bound and marked on the map. A helper
 * built with this control becomes the page's scripting object, and the public SetAddress and
 * MarkerMap let outside callers store a picked location and mark it again. Saving runs on a worker
 * thread: it either sends the working object's fields or geocodes the typed text first, then PUTs
 * (edit) or POSTs (add) and reports back through the dispatcher.
 */
using PelraVio.Main.Shop.Address.Helper;
using PelraVio.SDK.Models.Shop;
using PelraVio.SDK.Models.Shop.Address;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace PelraVio.Main.Shop.Address.Editors
{
    /// <summary>
    /// UCAddressEditor.xaml 的交互逻辑
    /// </summary>
    public partial class UCAddressEditor : PelraVio.WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        /// <summary>
        /// Working copy bound to the form; null means the control was opened to add an address,
        /// unless SetAddress has created it since.
        /// </summary>
        public PelraVio.SDK.Models.Shop.MShopAddress mShopAddress { get; set; }
        /// <summary>
        /// Set only in _initData after the map page loads; both SaveAddress overloads read it to
        /// choose between PUT /address/{address_id} and POST /address.
        /// </summary>
        public PopMode EditMode { get; set; }
        public UCAddressEditor(PelraVio.SDK.Models.Shop.MShopAddress address = null)
        {
            InitializeComponent();

            #region 赋值一个新的对象，做为编辑对象，防止数据只更改不保存时会保存状态
            if (address != null)
            {
                // Field-by-field copy. _id is included so a later PUT targets the same record, and
                // edits made through binding or SetAddress touch only this copy.
                mShopAddress = new MShopAddress();
                mShopAddress._id = address._id;
                mShopAddress.city = address.city;
                mShopAddress.country = address.country;
                mShopAddress.district = address.district;
                mShopAddress.latitude = address.latitude;
                mShopAddress.longitude = address.longitude;
                mShopAddress.province = address.province;
                mShopAddress.post_code = address.post_code;
                mShopAddress.remark = address.remark;
                mShopAddress.street = address.street;
                mShopAddress.streetNumber = address.streetNumber;
            }
            #endregion

            // Map setup is deferred to Loaded, so navigation starts only after the control is
            // loaded.
            this.Loaded += UCAddressEditor_Loaded;
        }

        void UCAddressEditor_Loaded(object sender, RoutedEventArgs e)
        {
            _initMap();
        }

        void _initMap()
        {
            // 1 map初始化，因为是异步操作 所以 wb.LoadCompleted 后._initData
            string exePath = AppDomain.CurrentDomain.BaseDirectory; // 应用程序所在路径
            // The page shipped under the application directory is used when it is there (it needs
            // no network); else the map site, and its local copy if Navigate throws synchronously.
            // A random query value makes every load bypass the browser cache.
            try
            {
                Random r = new Random();
                if (System.IO.File.Exists(exePath + @"HTML\map\map.html"))
                    wbMap.Navigate(new Uri(exePath + @"HTML\map\map.html"));
                else
                    wbMap.Navigate("http://www.mapsite.example/html/map/map.html?r=" + r.Next(99999999));
            }
            catch (Exception)
            {
                wbMap.Navigate(new Uri(exePath + @"HTML\map\map.html"));
            }

            // map加载完成之后再进行加载数据
            wbMap.LoadCompleted += wbMap_LoadCompleted;
            // LoadCompleted runs _initData, so the binding and the marker are applied only after
            // the page's script functions exist for InvokeScript.
            wbMap.MouseEnter += wbMap_MouseEnter;

            // The WebBrowser exposes this object to page script as window.external; the helper
            // receives this control.
            ObjectForScriptingHelper ss = new ObjectForScriptingHelper(this);
            wbMap.ObjectForScripting = ss;
        }

        /// <summary>
        /// 鼠标移入时使地图获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void wbMap_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.wbMap.Focus();
        }

        void wbMap_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // LoadCompleted fires after every completed navigation, so a reload of the page runs
            // _initData again and re-applies DataContext and the marker.
            _initData();
        }
        void _initData()
        {
            // The mode comes from the current working copy. For example, a control built with null
            // is in Add mode, and it stays in Add even if SetAddress later creates the copy, until
            // another LoadCompleted.
            if (mShopAddress == null)
                this.EditMode = PopMode.Add;
            else
                this.EditMode = PopMode.Edit;

            _InitAddress(mShopAddress);
            // 地址初始化后，调用地图打标记
            MarkerAddress(mShopAddress);
        }
        void _InitAddress(MShopAddress mShopAddress = null)
        {

            // With a null address the DataContext is null, so bound fields show empty in Add mode.
            this.DataContext = mShopAddress;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // 有选中地图上的位置即输入地址
            if (string.IsNullOrEmpty(this.tbAddress.Text) || string.IsNullOrWhiteSpace(this.tbAddress.Text))
            {
                // Blank or whitespace-only text stops the save before any busy state or request is
                // started.
                this.wpfHelper.ShowMessage("地址必须输入");
                return;
            }
            // A positive longitude is taken to mean the copy already has a location, from the map
            // or the stored record. The typed text is then kept as remark and the stored fields
            // are sent. Anything else, such as no copy or a longitude of 0, goes to the
            // text-geocoding overload.
            if (this.mShopAddress != null && mShopAddress.longitude > 0)
            {
                this.mShopAddress.remark = this.tbAddress.Text;
                this.SaveAddress(this.mShopAddress);
            }
            else
            {
                this.SaveAddress(tbAddress.Text);
            }
        }

        private void SaveAddress(MShopAddress mShopAddress)
        {
            this.busyIndicator.BusyContent = "正在提交数据,请稍后...";
            this.busyIndicator.IsBusy = true;
            // The control and the address are passed as state (ts, sAddress) so the REST call runs
            // off the UI thread. Every UI update below goes back through ts.Dispatcher.Invoke.
            ThreadPoolHelper.QueueUserWorkItem((ts, sAddress) =>
            {
                SRestRequest req = PelraVioRemote.GetWeiShopManageRestRequest();
                req.AddParameter("remark", sAddress.remark);
                if (sAddress != null)
                {
                    req.AddParameter("province", sAddress.province);
                    req.AddParameter("city", sAddress.city);
                    req.AddParameter("district", sAddress.district);
                    req.AddParameter("street", sAddress.street);
                    req.AddParameter("longitude", sAddress.longitude);
                    req.AddParameter("latitude", sAddress.latitude);
                }
                if (this.EditMode == PopMode.Edit)
                {
                    // The id comes from the control's working copy; it is filled into the
                    // {address_id} segment of the PUT path.
                    req.AddUrlSegment("address_id", ts.mShopAddress._id);
                    IResult<MShopAddress> result = req.PUT<MShopAddress>("/address/{address_id}");
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        // The busy indicator is cleared on both success and failure so the form is
                        // usable again.
                        ts.busyIndicator.IsBusy = false;
                        if (result.success)
                        {
                            this.wpfHelper.ShowMessage("修改地址成功");
                            // On success the owner form is closed with true; on failure only a
                            // message is shown and logged, so the user can change the text and
                            // save again.
                            this.wpfHelper.CloseOwnerForm(true);
                        }
                        else
                        {
                            PelraVio.SDK.SoftEnv.Logger.Info("修改失败" + result.msg);
                            this.wpfHelper.ShowMessage("修改未完成" + result.msg);
                        }

                    }));
                }
                else // 新加地址
                {
                    // Add mode posts without an id, and the server's result decides the message.
                    IResult<MShopAddress> result = req.POST<MShopAddress>("/address");
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        if (result.success)
                        {
                            this.wpfHelper.ShowMessage("地址添加成功");
                            this.wpfHelper.CloseOwnerForm(true);
                        }
                        else
                        {
                            PelraVio.SDK.SoftEnv.Logger.Info("保存失败" + result.msg);
                            this.wpfHelper.ShowMessage("保存失败" + result.msg);
                        }
                    }));
                }
            }, this, mShopAddress);
        }

        /// <summary>
        /// The typed text is sent as remark. Region fields and coordinates are added only if
        /// geocoding finds them.
        /// </summary>
        private void SaveAddress(string address)
        {
            this.busyIndicator.BusyContent = "正在提交数据,请稍后...";
            this.busyIndicator.IsBusy = true;
            ThreadPoolHelper.QueueUserWorkItem((ts, addStr) =>
            {
                SRestRequest req = PelraVioRemote.GetWeiShopManageRestRequest();
                req.AddParameter("remark", addStr);

                // 根据输入的文字查出坐标，再根据坐标查出地址
                MGEO geocoding = AddressHelper.FindGEOByAddressStr(address);
                // Text-to-coordinates lookup must yield a location; otherwise the user is told,
                // the busy state is cleared and no request is sent.
                if (geocoding != null && geocoding.result != null && geocoding.result.location != null)
                {
                    Location location = geocoding.result.location;
                    MAddress geo = AddressHelper.FindAddressByLocation(location);
                    // If the coordinate-to-address lookup returns nothing usable, the request
                    // still goes out with only the remark and no coordinates.
                    if (geo != null && geo.result != null && geo.result.addressComponent != null)
                    {
                        req.AddParameter("province", geo.result.addressComponent.province);
                        req.AddParameter("city", geo.result.addressComponent.city);
                        req.AddParameter("district", geo.result.addressComponent.district);
                        req.AddParameter("street", geo.result.addressComponent.street);
                        req.AddParameter("longitude", location.lng);
                        req.AddParameter("latitude", location.lat);
                    }
                }
                else
                {
                    MessageBox.Show("你填写的地址无法在地图中定位,\r\n请修改后保存", "系统提示", MessageBoxButton.OK);
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                    }));
                    return;
                }

                // Same PUT/POST split and result handling as the other overload, keyed on
                // EditMode.
                if (this.EditMode == PopMode.Edit)
                {
                    req.AddUrlSegment("address_id", ts.mShopAddress._id);
                    IResult<MShopAddress> result = req.PUT<MShopAddress>("/address/{address_id}");
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        if (result.success)
                        {
                            this.wpfHelper.ShowMessage("修改地址成功");
                            this.wpfHelper.CloseOwnerForm(true);
                        }
                        else
                        {
                            PelraVio.SDK.SoftEnv.Logger.Info("修改失败" + result.msg);
                            this.wpfHelper.ShowMessage("修改未完成" + result.msg);
                        }

                    }));
                }
                else // 新加地址
                {
                    IResult<MShopAddress> result = req.POST<MShopAddress>("/address");
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        if (result.success)
                        {
                            this.wpfHelper.ShowMessage("地址添加成功");
                            this.wpfHelper.CloseOwnerForm(true);
                        }
                        else
                        {
                            PelraVio.SDK.SoftEnv.Logger.Info("保存失败" + result.msg);
                            this.wpfHelper.ShowMessage("保存失败" + result.msg);
                        }
                    }));
                }
            }, this, address);
        }

        private void tbAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// 设置地图上选中的地址
        /// </summary>
        public void SetAddress(float lat, float lng, string province, string city, string district, string street, string streetNumber)
        {
            Location loc = new Location();
            loc.lat = lat;
            loc.lng = lng;
            
            // A pick on the map creates the working copy if needed and overwrites its region and
            // coordinate fields. _id is left untouched, so an edit keeps targeting its record.
            // remark is taken from the text box as it is now.
            if (mShopAddress == null) mShopAddress = new MShopAddress();
            mShopAddress.province = province;
            mShopAddress.city = city;
            mShopAddress.district = district;
            mShopAddress.street = street;
            mShopAddress.streetNumber = streetNumber;
            mShopAddress.latitude = lat;
            mShopAddress.longitude = lng;
            mShopAddress.remark = this.tbAddress.Text;
        }

        /// <summary>
        /// 地址标记到地图上
        /// </summary>
        public void MarkerMap()
        {
            // Re-marks the working copy's stored coordinates, for example after SetAddress has
            // filled them.
            MarkerAddress(mShopAddress);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Marks the location named by the typed text, without saving it.
            MarkerAddress();
        }

        /// <summary>
        /// Passes the raw text to the page's setAddressMarket function; nothing happens while the
        /// browser is not loaded, and script errors are shown to the user.
        /// </summary>
        void MarkerAddress()
        {

            if (this.wbMap.IsLoaded)
            {
                try
                {
                    wbMap.InvokeScript("setAddressMarket", new object[] { tbAddress.Text });
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString());
                }
            }
        }
        /// <summary>
        /// With a loaded browser and a copy, the stored coordinates go to setLocationMarket,
        /// longitude first, then latitude.
        /// </summary>
        void MarkerAddress(MShopAddress mShopAddress)
        {
            if (this.wbMap.IsLoaded && mShopAddress != null)
            {
                try
                {
                    wbMap.InvokeScript("setLocationMarket", new object[] { mShopAddress.longitude, mShopAddress.latitude });//经、纬度坐标参数
                }
                catch (Exception ex)
                {
                    PelraVio.SDK.SoftEnv.Logger.Error(ex.Message.ToString());
                }
            }
            else
            {
                try
                {
                    // Reached when the browser is not loaded or there is no copy; an empty string
                    // is sent instead, and any script failure is logged rather than shown.
                    wbMap.InvokeScript("setAddressMarket", new object[] { "" });
                }
                catch (Exception ex)
                {
                    PelraVio.SDK.SoftEnv.Logger.Error(ex.Message.ToString());
                }
            }
        }
    }


}
