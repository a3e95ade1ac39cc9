/*
 * Shows customers in a WPF list box and switches between a data panel and an empty-state panel
 * depending on whether any customers were supplied. Assigning ItemsSource runs every customer
 * through an enrichment pass. The row number and avatar path are set at once, with the album
 * lookup running on the calling thread. Invitation counts, sub-account names and missing avatar
 * downloads are queued on the thread pool and written back through the control's Dispatcher. Left
 * double-clicking a row, or clicking an element named btn_search inside it, opens that customer's
 * invitation list page. The refresh button raises RefreshAction so the owner can reload and
 * reassign the data.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelraVio.InvitationBuilder.Invitations;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.SDK.RemoteModels;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib.WPFCommon;
using static PelraVio.WPFControls._Lib.WPFHelper;
using Mivinex.Models.GeneralArguments;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;

#endregion


namespace PelraVio.InvitationBuilder.Customers.Lists
{
    /// <summary>
    /// Interaction logic for WPFCustomerList.xaml
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1124:DoNotUseRegions", Justification = "Reviewed. Suppression is OK here.")]
    public partial class WPFCustomerList : KWPFUserControl
    {
        #region Fields



        #endregion


        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the WPFCustomerList class.
        /// </summary>
        public WPFCustomerList()
        {
            this.InitializeComponent();
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// 数据源属性
        /// </summary>
        public MCustomer[] ItemsSource
        {
            get
            {
                // Reading the property also makes the list box visible as a side effect.
                this.lbCustomerList.Visibility = Visibility.Visible;

                return (MCustomer[])this.lbCustomerList.ItemsSource;
            }

            set
            {
                this.lbCustomerList.Visibility = Visibility.Visible;

                // The enrichment pass mutates and returns the same array. It returns before its
                // queued work finishes, so bound fields keep changing afterwards as the callbacks
                // land.
                this.lbCustomerList.ItemsSource = this.SetAssociativeProperty(value);

                // A null or zero-length array shows the empty-state canvas. For example, assigning
                // an empty array gives Count() of 0, so nullCanvas becomes visible.
                if (this.lbCustomerList.ItemsSource != null && ((MCustomer[])this.lbCustomerList.ItemsSource).Count() > 0)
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
        /// 设置关联属性
        /// </summary>
        /// <param name="value">
        /// 源数据
        /// </param>
        /// <returns>
        /// 返回已经设置关联属性的记录数据
        /// </returns>
        private MCustomer[] SetAssociativeProperty(MCustomer[] value)
        {
            // A null input passes straight through, which lets the setter fall into its
            // empty-state branch.
            if (value == null)
            {
                return value;
            }

            // The loop index also becomes the 1-based row number inside GetHeaderImage, so the
            // customer at index 0 is shown as row 1.
            for (int i = 0; i < value.Count(); i++)
            {
                // 获取客户头像
                this.GetHeaderImage(value[i], i);

                // 获取子账户名称
                this.GetAccountName(value[i]);

                // 获取客户微请柬记录数
                this.GetWeiInvitationCount(value[i]);
            }

            return value;
        }

        /// <summary>
        /// 获取客户微请柬记录数
        /// </summary>
        /// <param name="value">
        /// 假定数据记录
        /// </param>
        private void GetWeiInvitationCount(MCustomer value)
        {
            // The helper hands this control and the customer to the lambda as ts and v. The REST
            // call therefore runs on a pool thread, and only the final assignment goes back to the
            // UI thread.
            ThreadPoolHelper.QueueUserWorkItem((ts, v) =>
            {
                SRestRequest p = PelraVioRemote.GetShopClientRestRequest();

                p.AddUrlSegment("customer_id", v._id);

                IResult<MInvitation[]> r = p.GET<MInvitation[]>("/customer/{customer_id}/invitation");

                // If the request fails, albumCount keeps its previous value and nothing is
                // retried.
                if (r.success)
                {
                    // albumCount receives the result's total, not the length of the returned
                    // array. Invoke blocks the worker until the UI thread has applied the value.
                    ts.Dispatcher.Invoke(new Action(() => { v.albumCount = r.total; }));
                }
            }, this, value);
        }

        /// <summary>
        /// 获取头像
        /// </summary>
        /// <param name="value">
        /// 假定用户数据记录
        /// </param>
        /// <param name="i">
        /// 记录位置
        /// </param>
        private void GetHeaderImage(MCustomer value, int i)
        {
            // This is the default avatar, used whenever no cached icon file is available yet.
            string originPath = "/Resources/customer_header.png";

            value.row_num = i + 1;

            // This lookup runs synchronously on the caller's thread, once per customer, and only
            // the first returned album is used.
            IResult<RCustomerAlbum[]> r = wpfHelper.ShopDAL.AlbumGetAllByCustomerID(value._id, true, null);

            if (r != null && r.data != null && r.data.Length > 0)
            {
                RCustomerAlbum album = r.data[0];

                // The album id is passed for both arguments to build the local cache path of the
                // icon.
                string icon_path = SoftEnv.GetIconPathByCID(album._id, album._id);

                // An icon file that is already cached is used directly, and no download is queued.
                if (!File.Exists(icon_path))
                {
                    // 解析头像下载路径
                    if (album.avatar != null)
                    {
                        // The download runs in the background. The row gets the default avatar
                        // immediately (see below) and switches to the cached file once the
                        // download finishes.
                        ThreadPoolHelper.QueueUserWorkItem((ts, v, a, file_path) =>
                        {
                            string net_path = a.avatar;
                            // The file is checked again here because it may have appeared between
                            // queuing and running.
                            if (!File.Exists(file_path))
                            {
                                SRestRequest client = new SRestRequest(SoftEnv.ShopClientResourceURL);
                                try
                                {
                                    ////  开始下载小图
                                    client.Download(net_path + @"/60", file_path);
                                    // file_path is only assigned after Download returns without
                                    // throwing.
                                    ts.Dispatcher.Invoke(new Action(() =>
                                    {
                                        v.file_path = file_path;
                                    }));
                                }
                                catch (Exception e)
                                {
                                    // When the smaller variant fails, the failure is logged and
                                    // the unsized avatar path is tried. An exception from that
                                    // second download is not caught in this block.
                                    SoftEnv.Logger.Fatal("下载缩略图失败", e);
                                    SoftEnv.Logger.Fatal("开始下载原图");

                                    ////  如果小图下载失败，开始下载原图
                                    client.Download(net_path, file_path);

                                    ts.Dispatcher.Invoke(new Action(() =>
                                    {
                                        v.file_path = file_path;
                                    }));
                                }
                            }
                        }, this, value, album, icon_path);
                        // This is set right after queuing, so the row shows an image while the
                        // download is still pending.
                        value.file_path = originPath;
                    }
                    else
                    {
                        // 给定默认头像
                        value.file_path = originPath;
                    }
                }
                else
                {
                    value.file_path = icon_path;
                }
            }
            else
            {
                // This covers a null result, null data, or a customer with no albums.
                value.file_path = originPath;
            }

            return;
        }

        /// <summary>
        /// 获取子账户名
        /// </summary>
        /// <param name="value">
        /// 假定数据对象
        /// </param>
        private void GetAccountName(MCustomer value)
        {
            // A null or empty account_id skips the lookup, and account_name is left as it was.
            if (!string.IsNullOrEmpty(value.account_id))
            {
                ThreadPoolHelper.QueueUserWorkItem((ts, v, file_path) =>
                {
                    SRestRequest p = PelraVioRemote.GetWeiShopManageRestRequest();

                    p.AddUrlSegment("id", value.account_id);

                    IResult<MAccount> r = p.GET<MAccount>("/account/{id}");

                    if (r.success)
                    {
                        // On success the fetched account name is shown with a fixed label in front
                        // of it. On failure nothing changes.
                        ts.Dispatcher.Invoke(new Action(() => { v.account_name = "子账户:" + r.data.name; }));
                    }
                }, this, value, value.account_id);
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// 联系人详情页面
        /// </summary>
        private void _ShowCustomerSingle(MCustomer mcustomer, bool isShowUpload)
        {
            // The page is built from the customer id alone and registered in the main window under
            // PageCustomerSingle.
            UcWPFInvitationList uc = new UcWPFInvitationList(mcustomer._id);
            _RegisteredMainWindow.AddPageControl(FormPage.PageCustomerSingle, uc);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This handler is attached to a row Grid whose Tag holds the row's MCustomer. e.Source
            // identifies which named child raised the routed click.
            var source = sender as Grid;

            var fe = e.Source as FrameworkElement;
            MCustomer mcustomer = (MCustomer)source.Tag;

            var name = fe.Name;

            // Only btn_search does anything. Clicks from other named elements are ignored but
            // still marked handled.
            switch (name)
            {
                case "btn_search":
                    this._ShowCustomerSingle(mcustomer, false);
                    break;
            }
            // Marking the event handled stops the click from bubbling to ancestor handlers.
            e.Handled = true;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double click opens the detail page. Other presses are also marked
            // handled below, so they do not bubble.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                var source = sender as Grid;
                MCustomer mcustomer = (MCustomer)source.Tag;

                this._ShowCustomerSingle(mcustomer, false);
            }

            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// This backing delegate is used by the explicit add and remove accessors of RefreshAction.
        /// </summary>
        private Action refreshAction;
        public event Action RefreshAction
        {
            add { refreshAction += value; }
            remove { refreshAction -= value; }
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // When there are no subscribers, the refresh button does nothing.
            if (refreshAction != null)
            {
                refreshAction();
            }
        }
    }
}
