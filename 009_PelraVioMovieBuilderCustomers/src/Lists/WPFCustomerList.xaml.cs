/*
 * Shows an array of customers in a list and switches between a data canvas and an empty-state
 * canvas depending on whether any customers were given. Assigning ItemsSource runs
 * SetAssociativeProperty, which sets each customer's row number and header image path, then queues
 * background work for the account name, the album count and any avatar download. Each background
 * result is written back through the control's Dispatcher. Double-clicking a row or clicking its
 * search button opens a customer detail page; the refresh button only raises RefreshAction.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelraVio.WPFControls.Customers.Lists;
using System.IO;
using Mivinex.Threading;
using PelraVio.Shop.Remote;
using PelraVio.SDK;
using PelraVio.SDK.RemoteModels;
using PelraVio.SDK.Models;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Models.GeneralArguments;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls;


namespace PelraVio.MovieBuilder.Customers.Lists
{
    /// <summary>
    /// WPFCustomerList.xaml 的交互逻辑
    /// </summary>
    public partial class WPFCustomerList : KWPFUserControl
    {
        /// <summary>
        /// Raised only by the refresh button; the list reloads nothing itself, so a subscriber must
        /// assign ItemsSource again.
        /// </summary>
        public event Action RefreshAction;

        public WPFCustomerList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the detail control from the customer's _id and adds it to the main window under
        /// the CustomerInfo page. When isShowUpload is true it also starts the add-photo action;
        /// both callers here pass false.
        /// </summary>
        private void _ShowCustomerSingle(MCustomer mcustomer, Boolean isShowUpload)
        {
            UcCustomerSingle ucCustomerSingle = new UcCustomerSingle(mcustomer._id);
            WPFHelper._RegisteredMainWindow.AddPageControl(FormPage.CustomerInfo, ucCustomerSingle);
            if (isShowUpload)
            {
                ucCustomerSingle.AddPhotoClick();
            }
        }
        /// <summary>
        /// Expects sender to be the row Grid whose Tag holds the MCustomer, and tells the clicked
        /// button apart by e.Source's Name. Only "btn_search" acts; the event is marked handled in
        /// every case, so it stops bubbling.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            #region 转换
            Grid grid = sender as Grid;
            FrameworkElement Source = e.Source as FrameworkElement;
            MCustomer mcustomer = (MCustomer)grid.Tag;
            switch (Source.Name)
            {
                case "btn_search":
                    this._ShowCustomerSingle(mcustomer, false);
                    break;
                default:
                    break;
            }
            #endregion
            e.Handled = true;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region 转换
            // Only a left-button double click opens the page; every other mouse down is still
            // marked handled below.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                Grid grid = sender as Grid;
                FrameworkElement Source = e.Source as FrameworkElement;
                MCustomer mcustomer = (MCustomer)grid.Tag;
                this._ShowCustomerSingle(mcustomer, false);
            }
            #endregion
            e.Handled = true;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (RefreshAction != null)
            {
                RefreshAction();
            }
        }


        /// <summary>
        /// 获取客户的相册数量
        /// </summary>
        /// <param name="value"></param>
        private void GetWeiAlbumCount(MCustomer value)
        {
            // Queries albums on a thread pool thread and assigns albumCount on the UI thread; a
            // null data array counts as 0.
            ThreadPoolHelper.QueueUserWorkItem<WPFCustomerList, MCustomer>((ts, v) =>
            {
                var data = wpfHelper.ShopDAL.AlbumGetAllByCustomerID(v._id,true,null);
                var resultCount = data.data==null ? 0 : data.data.Count();
                ts.Dispatcher.Invoke(new Action<Int32>((count) =>
                {
                    v.albumCount = count;
                }), resultCount);
            }, this, value);
        }
        /// <summary>
        /// i is the zero-based array index and row_num is one-based, so the first customer gets
        /// row_num 1. The album query here runs on the calling thread.
        /// </summary>
        private void GetHeaderImage(MCustomer value,int i)
        {
            String defaultImagePath = "/Resources/customer_header.png";
            value.row_num = i + 1;
            var albumDatas = wpfHelper.ShopDAL.AlbumGetAllByCustomerID(value._id,true,null);
            // A null response or no albums gives the bundled default image.
            if (albumDatas == null || 
                albumDatas.data == null || 
                albumDatas.data.Length==0)
            {
                value.file_path = defaultImagePath;
                return;
            }
            // Only the first album is used, and its cached icon path is derived from that album's
            // _id.
            var album = albumDatas.data[0];
            String icon_path = SoftEnv.GetIconPathByCID(album._id, album._id);
            // With no cached icon and a non-null avatar, the default image is shown now and
            // replaced by the downloaded file once the worker succeeds.
            if (!File.Exists(icon_path))
            {
                if (album.avatar!=null)
                {
                    ThreadPoolHelper.QueueUserWorkItem<WPFCustomerList, MCustomer,RCustomerAlbum,String>((ts, v,a,file_path) =>
                    {
                        String share_image_url = a.avatar;
                        // Checked again on the worker; if the file exists by then, nothing is
                        // downloaded and file_path keeps the default image.
                        if (!File.Exists(file_path))
                        {
                            SRestRequest srest = new SRestRequest(SoftEnv.ShopClientResourceURL);
                            try
                            {     
                                // Tries the avatar URL with "/60" appended first; if that throws,
                                // the error is logged and the plain avatar URL is downloaded to
                                // the same path.
                                srest.Download(share_image_url + "/60", file_path);
                                ts.Dispatcher.Invoke(new Action(() => { v.file_path = file_path; }));
                            }
                            catch (Exception ex)
                            {
                                SoftEnv.Logger.Fatal("下载缩略图失败",ex);
                                SoftEnv.Logger.Fatal("开始下载原图");
                                srest.Download(share_image_url, file_path);
                                ts.Dispatcher.Invoke(new Action(() => { v.file_path = file_path; }));
                            }
                        }
                    }, this, value, album, icon_path);
                    value.file_path = defaultImagePath;
                }
                else
                {
                    value.file_path = defaultImagePath;
                }                
            }
            else
            {
                value.file_path = icon_path;
            }
        }

        private void GetAccountName(MCustomer value)
        {
            // Customers without an account_id get no account name lookup.
            if (!String.IsNullOrEmpty(value.account_id))
            {
                ThreadPoolHelper.QueueUserWorkItem<WPFCustomerList, MCustomer,String>((ts, v,file_path) =>
                {
                    SRestRequest sRestRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                    sRestRequest.AddUrlSegment("id", value.account_id);
                    var result = sRestRequest.GET<MAccount>("/account/{id}");
                    // On failure account_name is left as it was; on success it becomes the fixed
                    // prefix followed by the account's name.
                    if (result.success)
                    {
                        ts.Dispatcher.Invoke(new Action(() => { v.account_name = "子账户:"+result.data.name; }));
                    }
                }, this, value, value.account_id);
            }
        }

        /// <summary>
        /// Returns the same array given to the setter, because SetAssociativeProperty returns its
        /// argument. Both accessors also make the list visible.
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
                this.lbCustomerList.ItemsSource = this.SetAssociativeProperty(value);
                // A null or empty array shows the empty-state canvas instead of the data canvas.
                if ((MCustomer[])this.lbCustomerList.ItemsSource != null && ((MCustomer[])this.lbCustomerList.ItemsSource).Count() > 0)
                {
                    this.dataCanvas.Visibility = Visibility.Visible;
                    this.nullCanvas.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.dataCanvas.Visibility = Visibility.Collapsed;
                    this.nullCanvas.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Fills in each customer in place and returns the same array; null is passed back as is.
        /// The header image is set before this returns, while the account name and album count are
        /// filled in later by background work.
        /// </summary>
        private MCustomer[] SetAssociativeProperty(MCustomer[] value)
        {
            if (value == null)
            {
                return value;
            }
            for (int i = 0; i < value.Count(); i++)
            {
                this.GetHeaderImage(value[i],i);
                this.GetAccountName(value[i]);
                this.GetWeiAlbumCount(value[i]);
            }
            return value;
        }
    }
}
