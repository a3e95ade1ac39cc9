/*
 * Shows an array of customers in a list box and opens a customer's detail page on request. Setting
 * ItemsSource first numbers the rows and assigns placeholder avatars, then binds the array. It
 * then fills in sub-account names synchronously and queues background lookups for album like
 * counts and avatar downloads. The background work writes its results back onto the same customer
 * objects through the control's Dispatcher. A search button or a left double-click on a row opens
 * the detail page, and the refresh button raises RefreshAction for the owner to reload the data.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using Mivinex.Threading;

namespace PelraVio.APPBuilder.Customers.Lists
{
    /// <summary>
    /// WPFCustomerList.xaml 的交互逻辑
    /// </summary>
    public partial class WPFCustomerList : KWPFUserControl
    {
        public WPFCustomerList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list of the movie navigation: a customer opens as a 微动像 customer.
        /// </summary>
        public bool Movie { get; set; }

        /// <summary>
        /// Both the getter and the setter make the list box visible.
        /// </summary>
        public MCustomer[] ItemsSource
        {
            get
            {
                this.lbCustomerList.Visibility = Visibility.Visible;
                return (MCustomer[])this.lbCustomerList.ItemsSource;
            }
            set
            {
                this.lbCustomerList.Visibility = Visibility.Visible;
                // The array is prepared before binding, so row numbers and placeholder paths are
                // already set when the list first renders.
                this.lbCustomerList.ItemsSource = this.InitImageForData(value);//初始化默认图像
                // This runs on the calling thread and makes one blocking request per customer, so
                // the setter does not return until every name lookup finishes.
                GetAccountNameByID(value);//获取子账户姓名
                GetAlbumByCustomerID(value);//获取该客户群发相片的赞赏数量
                // A null or empty array hides the data area and shows the empty-state canvas
                // instead.
                if (lbCustomerList.ItemsSource != null && ((MCustomer[])this.lbCustomerList.ItemsSource).Count() > 0)
                {                   
                    dataCanvas.Visibility = System.Windows.Visibility.Visible;
                    nullCanvas.Visibility = Visibility.Hidden;
                }
                else
                {                    
                    dataCanvas.Visibility = System.Windows.Visibility.Hidden;
                    nullCanvas.Visibility = Visibility.Visible;
                }
            }
        }        
        /// <summary>
        /// 根据客户ID获取其群发的第一个相册的赞赏数
        /// </summary>
        /// <param name="values"></param>
        private void GetAlbumByCustomerID(MCustomer[] values)
        {
            if (values == null)
                return;
            foreach (var item in values)
            {
                // The customer is passed as an argument to the work item rather than captured, so
                // each queued call gets its own item.
                ThreadPoolHelper.QueueUserWorkItem((ts, item1) => {
                    SRestRequest rr = PelraVioRemote.GetShopClientRestRequest();
                    // An offset of 0 and a limit of 1 ask for at most one album, the first the
                    // server returns.
                    rr.AddParameter("offset", 0);
                    rr.AddParameter("limit", 1);
                    rr.AddUrlSegment("customer_id", item1._id);
                    var r = rr.GET<MAlbum[]>("/customer/{customer_id}/album");
                    if (r.success && r.data != null)
                    {
                        if (r.data.Length > 0)
                        {
                            var v = r.data[0];
                            // albumGood is changed on the UI thread because the object is already
                            // bound to the list.
                            ts.Dispatcher.Invoke(new Action(() =>
                            {
                                item1.albumGood = v.good;
                            }));
                        }
                        else
                            SoftEnv.Logger.Error("未找到对应的相册信息");
                    }
                    else
                        SoftEnv.Logger.Error(r.msg);
                }, this, item);
            }
        }
        /// <summary>
        /// 显示默认缩略图
        /// </summary>
        /// <param name="value"></param>
        private MCustomer[] InitImageForData(MCustomer[] value)
        {
            string defaultImagePath = "/Resources/customer_header.png";
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    // Row numbers are 1-based, so the element at index 0 shows as row 1.
                    value[i].row_num = i+1;

                    //显示缩略图
                    if ((value[i] != null && string.IsNullOrEmpty(value[i].file_path)))
                    {
                        value[i].file_path = defaultImagePath;
                    }
                    else if (!File.Exists(value[i].file_path) && value[i].avatar != null)
                    {
                        // The third argument passes the original local path before the next
                        // statement overwrites it with the placeholder, so the download still
                        // targets the intended file.
                        ThreadPoolHelper.QueueUserWorkItem((ts, v,file_path) =>
                        {
                            string url = v.avatar;
                            string savePath = file_path;
                            // The file may have appeared between queuing and running, so it is
                            // checked again. If it exists, the path is only restored.
                            if (!File.Exists(savePath))
                            {
                                SRestRequest rr = new SRestRequest(SoftEnv.ShopClientResourceURL);
                                try
                                {
                                    // The avatar URL with "/60" appended is tried first. If that
                                    // download throws, the plain URL is downloaded to the same
                                    // path instead.
                                    rr.Download(url + "/60", savePath);
                                    ts.Dispatcher.Invoke(new Action(() =>
                                    {
                                        v.file_path = savePath;
                                    }));
                                }
                                catch (Exception ex)
                                {
                                    SoftEnv.Logger.Fatal("下载缩略图失败", ex);
                                    SoftEnv.Logger.Fatal("开始下载原图");
                                    rr.Download(url, savePath);
                                    ts.Dispatcher.Invoke(new Action(() =>
                                    {
                                        v.file_path = savePath;
                                    }));
                                }
                            }
                            else
                            {
                                ts.Dispatcher.Invoke(new Action(() =>
                                {
                                    v.file_path = savePath;
                                }));
                            }
                        }, this, value[i], value[i].file_path);
                        // The placeholder is shown until the background download swaps the real
                        // path back in.
                        value[i].file_path = defaultImagePath;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// 获取子账户姓名
        /// </summary>
        /// <param name="values"></param>
        private void GetAccountNameByID(MCustomer[] values)
        {
            if (values == null)
                return;
            foreach (var item in values)
            {
                var r =  PelraVioRemote.GetWeiShopManageRestRequest();
                // Customers without an account_id are skipped. A failed lookup leaves account_name
                // unchanged.
                if (!string.IsNullOrEmpty(item.account_id))
                {
                    r.AddUrlSegment("id", item.account_id);
                    var r1 = r.GET<MAccount>("/account/{id}");
                    if (r1.success)
                        item.account_name = "子账户:" + r1.data.name;
                }
               
            }
        }

        /// <summary>
        /// 显示客户详细信息
        /// </summary>
        /// <param name="mcustomer"></param>
        private void _ShowCustomerSingle(MCustomer mcustomer,bool isShowUpload)
        {
            UcCustomerSingle ucCustomer = new UcCustomerSingle(mcustomer._id, Movie);
            // Movie selects the customer-info page; otherwise the generic entity page is used.
            PelraVio.WPFControls._Lib.WPFHelper._RegisteredMainWindow.AddPageControl(Movie ? FormPage.CustomerInfo : FormPage._EntityInfoPageA, ucCustomer);
            // The upload action runs only after the page has been added. Both callers in this
            // class pass false.
            if (isShowUpload)
                ucCustomer.AddPhotoClick();
        }
        /// <summary>
        /// 用户列表搜索切换按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each row's Grid carries its customer in Tag. The element that raised the click is
            // identified by its Name.
            var tag = (MCustomer)(sender as Grid).Tag;
            FrameworkElement fe = e.Source as FrameworkElement;
            switch (fe.Name)
            {
                case "btn_search":
                    _ShowCustomerSingle(tag,false);
                    break;
            }
            // The event is marked handled whichever button was clicked, so it does not bubble
            // further.
            e.Handled = true;
        }

        /// <summary>
        /// 用户列表双击详情页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click opens the page. Every mouse-down on the row is still marked
            // handled.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                var tag = (MCustomer)(sender as Grid).Tag;
                _ShowCustomerSingle(tag,false);
            }
            e.Handled = true;
        }

        /// <summary>
        /// 刷新事件
        /// </summary>
        public event Action RefreshAction;
        /// <summary>
        /// With no subscriber the click does nothing.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (RefreshAction != null)
                RefreshAction();
        }
    }
}
