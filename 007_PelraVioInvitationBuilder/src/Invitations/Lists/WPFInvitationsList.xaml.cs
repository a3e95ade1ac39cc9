/*
 * A WPF list control for invitations. Assigning ItemsSource swaps between a data canvas and an
 * empty-state canvas, then starts background work for each invitation. That work resolves a header
 * image path and fetches a photo count, and writes the results back through the control's
 * Dispatcher. A left double-click on an item row, or a child named btn_search, opens a
 * single-invitation page in the registered main window. The refresh button raises RefreshAction so
 * subscribers can reload the data.
 */
using System;
using System.Linq;
using Mivinex.Net.Restful;
using Mivinex.Threading;
using PelraVio.Shop.Remote;
using PelraVio.SDK;
using System.Windows.Controls;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls;
using System.Windows;
using System.Windows.Input;
using PelraVio.SDK.Models;
using System.Windows.Threading;
using System.IO;

namespace PelraVio.InvitationBuilder.Invitations.Lists
{
    /// <summary>
    /// WPFInvitationsList.xaml 的交互逻辑
    /// </summary>
    public partial class WPFInvitationsList : KWPFUserControl
    {

        public WPFInvitationsList()
        {

            InitializeComponent();
        }

        /// <summary>
        /// The getter also forces the list visible, and returns the bound array cast back to
        /// MInvitation[].
        /// </summary>
        public MInvitation[] ItemsSource
        {
            get
            {
                this.lbInvitationList.Visibility = Visibility.Visible;
                return (MInvitation[])lbInvitationList.ItemsSource;
            }

            set
            {
                this.lbInvitationList.Visibility = Visibility.Visible;
                lbInvitationList.ItemsSource = SetAssociativeProperty(value);
                // A null or zero-length array shows nullCanvas instead of dataCanvas.
                if (lbInvitationList.ItemsSource != null && ((MInvitation[])lbInvitationList.ItemsSource).Count() > 0)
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
        /// Fills the image path and queues the photo count for each item in place, then returns the
        /// same array. A null array passes straight through.
        /// </summary>
        private MInvitation[] SetAssociativeProperty(MInvitation[] value)
        {
            if (value == null)
            {
                return value;
            }

            int count = value.Count();
            for (int i = 0; i < count; i++)
            {
                this.GetHeaderImage(value[i]);

                this.GetPhotoCount(value[i]);
            }

            return value;
        }

        /// <summary>
        /// Asks for offset 0 and limit 1 because only the response's total is used, not the
        /// returned items. The result is applied through Dispatcher.Invoke so photoCount changes on
        /// the UI thread. An unsuccessful request leaves photoCount as it was.
        /// </summary>
        private void GetPhotoCount(MInvitation mInvitation)
        {
            ThreadPoolHelper.QueueUserWorkItem<WPFInvitationsList, MInvitation>
                (
                 (ts, i) =>
                {
                    SRestRequest srr = PelraVioRemote.GetShopClientRestRequest();
                    srr.AddUrlSegment("invitation_id", mInvitation._id);
                    srr.AddParameter("offset", 0);
                    srr.AddParameter("limit", 1);
                    var result = srr.GET<MInvitation[]>("/invitation/{invitation_id}/photo");

                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        if (result.success)
                        {
                            i.photoCount = result.total;
                        }
                    }));
                },
                 this,
                 mInvitation);
        }

        /// <summary>
        /// Sets file_path to one of three paths. An empty avatar gets the bundled default image. An
        /// existing cached file under BaseDirectory\invitation\{_id}\{_id}_icon.jpg is used
        /// directly. Otherwise the default is shown now and a background download switches the path
        /// to the cached file once it finishes.
        /// </summary>
        private void GetHeaderImage(MInvitation mInvitation)
        {

            string defaultResourcePath = "/Resources/customer_header.png";
            if (mInvitation != null && String.IsNullOrEmpty(mInvitation.avatar))
            {
                mInvitation.file_path = defaultResourcePath;
                return;
            }

            string savePath = SoftEnv.BaseDirectory + "invitation\\" + mInvitation._id + "\\" + mInvitation._id + "_icon.jpg";

            mInvitation.file_path = savePath;
            if (!File.Exists(mInvitation.file_path))
            {
                if (mInvitation.avatar != null)
                {
                    // The save path is passed in as an argument, so the worker still targets the
                    // cache file after file_path is reset to the default below.
                    ThreadPoolHelper.QueueUserWorkItem<WPFInvitationsList, MInvitation, string>
                    (
                     (ts, v, file_path)
                    =>
                    {
                        string url = v.avatar;

                        string saveFilePath = file_path;
                        // Checked again on the worker in case the file appeared between queueing
                        // and running.
                        if (!File.Exists(saveFilePath))
                        {
                            var restRequest = new SRestRequest(SoftEnv.ShopClientResourceURL);  
                            try
                            {
                                // Tries the "/60" variant of the avatar URL first. If that throws,
                                // the catch logs the error and downloads the plain URL to the same
                                // path.
                                restRequest.Download(url + "/60", saveFilePath);
                                ts.Dispatcher.Invoke(
                                    new Action(
                                    () =>
                                    {
                                        v.file_path = saveFilePath;
                                    }));
                            }
                            catch (Exception ex)
                            {
                                SoftEnv.Logger.Fatal("下载缩略图失败", ex);


                                SoftEnv.Logger.Fatal("开始下载原图");
                                restRequest.Download(url, saveFilePath);
                                ts.Dispatcher.Invoke(
                                    new Action(
                                    () =>
                                    {
                                        v.file_path = saveFilePath;
                                    }));
                            }


                        }
                    },
                    this,
                    mInvitation,
                    mInvitation.file_path);

                    // Shows the default image until the worker's dispatcher callback replaces it
                    // with the downloaded file path.
                    mInvitation.file_path = defaultResourcePath;
                }
            }

        }

        /// <summary>
        /// Builds the detail page from the invitation's _id and registers it with the main window
        /// under FormPage.PhotoGroupSingle.
        /// </summary>
        private void _ShowInvitationSingle(MInvitation MInvitation,bool isShowUpload)
        {
            UcInvitationSingle ucInvitationSingle = new UcInvitationSingle(MInvitation._id);
             
            PelraVio.WPFControls._Lib.WPFHelper._RegisteredMainWindow.AddPageControl(FormPage.PhotoGroupSingle, ucInvitationSingle);
        }


        /// <summary>
        /// The handler's sender is cast to the Grid whose Tag holds the row's invitation. The
        /// routed source's Name picks the action, and only "btn_search" does anything. The event is
        /// always marked handled.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            FrameworkElement b = e.Source as FrameworkElement;
            MInvitation MInvitation = (MInvitation)grid.Tag;
            string btnName = b.Name;
            switch (btnName)
            {
                case "btn_search":
                    _ShowInvitationSingle(MInvitation,false);
                    break;
                default:
                    break;
            }

            e.Handled = true;
        }

        /// <summary>
        /// The backing delegate stays private, so only this control can raise it. RefreshAction
        /// just forwards add and remove to it.
        /// </summary>
        private event Action refreshAction;

        public event Action RefreshAction
        {
            add { refreshAction += value; }
            remove { refreshAction -= value; }
        }
        #region 窗体事件
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Only a left-button double-click opens the invitation, but every mouse down on the
            // row is marked handled.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                Grid grid = sender as Grid;
                FrameworkElement b = e.Source as FrameworkElement;
                MInvitation MInvitation = (MInvitation)grid.Tag;

                _ShowInvitationSingle(MInvitation,false);
            }
            e.Handled = true;
        }
        #endregion 窗体事件
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The delegate is null when nothing has subscribed, so it is checked before being
            // invoked.
            if(refreshAction != null)
            {
                refreshAction();
            }
        }
    }
}
