/*
 * Shows one customer's photos and videos in lvPhotos and lets the user add, delete and reorder
 * them and pick the app icon. It then builds and sends an app or, in movie mode, builds a 微动像 from
 * the customer's video album. Items come from wpfHelper.ShopDAL's local store as PictureItems
 * whose Tag holds the MPhoto; when the store has none, the photos are fetched from the server,
 * saved locally and read again. Adding files, deleting, saving the order and the server fetch run
 * on ThreadPoolHelper workers, which return to the UI through Dispatcher.Invoke where they touch
 * controls. Each add, delete and saved reorder clears the customer's is_builded flag, so the next
 * BuildApp builds again instead of reusing the stored app.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.SDK.RemoteModels;
using PelraVio.SDK.RemoteModels.Customers;
using PelraVio.Shop.Remote;
using Microsoft.Win32;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using Mivinex.Video;
using Mivinex.VideoEncoder;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using PelraVio.WPFControls;
using Mivinex.Models.GeneralArguments;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Helper;
using PelraVio.WPFControls._Lib.WPFCommon;
using Microsoft.Windows.Controls;
using System.Windows.Forms;
using System.Drawing.Imaging;
using PelraVio.Shop.DAL;
using PelraVio.APPBuilder.Customers.Editors;
using PelraVio.APPBuilder.Customers.Editors.CustomerShopType.View;


namespace PelraVio.APPBuilder.Customers
{
    /// <summary>
    /// UcCustomerSingle.xaml 的交互逻辑
    /// </summary>
    public partial class UcCustomerSingle : KWPFUserControl
    {
        /// <summary>
        /// The send panel made by _CreateAPPSender. It stays null until a build returns an app, and
        /// goes back to null when the panel is cancelled or closed by another click on the send
        /// button, so the next click makes a new one.
        /// </summary>
        private APPSender customer_appSender;
        /// <summary>
        /// Guard for the one-level self-call in btSendApp_Click. At 0 the else branch creates the
        /// sender and calls the handler again. The nested call sees 1 and does nothing in that
        /// branch, and the outer call resets the guard to 0 once the nested call returns.
        /// </summary>
        private int AgainCount = 0;
        /// <summary>
        /// The page of a 微动像 customer (opened from the movie navigation): its photos are the
        /// video-flagged ones of the customer's video album, and the build makes the movie.
        /// </summary>
        private bool _Movie;
        /// <summary>
        /// Set on the first Loaded, so the photo-change, drag and list handlers are added only once
        /// however often the page is shown.
        /// </summary>
        private bool _EventsBound;

        /// <summary>
        /// Page caption built from CustomerName, which stays null until _BindCustomerInfo has
        /// loaded the customer.
        /// </summary>
        public override string Title
        {
            get
            {
                return "客户:" + CustomerName;
            }
        }
        /// <summary>
        /// Key passed to the ShopDAL customer and photo lookups on this page; set by the
        /// constructor.
        /// </summary>
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNo { get; set; }
        /// <summary>
        /// Latest customer record. It is replaced by _BindCustomerInfo, ResetCustomer,
        /// SetCustomerIsBuild and the icon dialog, and its _id, type, music and phone fields are
        /// read when building and sending.
        /// </summary>
        public MCustomer Customer { get; set; }
        public bool IsFromList { get; set; }
        /// <summary>
        /// Only stores the id and mode. Loading waits for the Loaded event, so the customer and
        /// photos are fetched when the page is shown, not when it is created.
        /// </summary>
        public UcCustomerSingle(string customerId, bool movie = false)
        {
            InitializeComponent();
            CustomerID = customerId;
            _Movie = movie;
            InitThemes();
            Loaded += UcCustomerSingle_Loaded;
        }
        private void InitThemes()
        {
        }
        /// <summary>
        /// Runs on every show and reloads the customer and the photos. _BindCustomerInfo comes
        /// before _InitPhotos because the server fallback in _InitPhotos reads Customer._id.
        /// </summary>
        void UcCustomerSingle_Loaded(object sender, RoutedEventArgs e)
        {
            _InitPhotoListConfig();
            _BindCustomerInfo();
            _InitPhotos();
            // Loaded comes again each time the page is shown again; the handlers are bound once.
            if (!_EventsBound)
            {
                _EventsBound = true;
                _BindPhotoStateChangeEvents();
                _InitDragFromOS();
                lvPhotos.action += lvPhotos_action;
                lvPhotos.SortAction += lvPhotos_SortAction;
            }

            // While the server is still auto-building, the stored record is polled every second
            // until the flag clears.
            if (this.Customer.is_auto_build == true)
            {
                _CustomerListener();
            }
        }
        /// <summary>
        /// On open, sort dragging is on but drops between lists are off; btSort_Click turns both
        /// on, and save_Click and cancel_Click turn both off.
        /// </summary>
        private void _InitPhotoListConfig()
        {
            lvPhotos.AllowDropList = false;
            lvPhotos.AllowSort = true;//拖拽排序测试。
        }

        /// <summary>
        /// A Windows Forms timer raises Tick on the thread that started it, here the UI thread, so
        /// ctimer_Tick can reach the page's controls directly.
        /// </summary>
        private void _CustomerListener()
        {
            System.Windows.Forms.Timer ctimer = new System.Windows.Forms.Timer();
            ctimer.Tick += ctimer_Tick;
            ctimer.Interval = 1000;
            ctimer.Start();
        }

        /// <summary>
        /// Reads the stored customer on each tick. Once is_auto_build is false or null, the timer
        /// stops and the header is rebound, which also turns the send button's text back from the
        /// auto-send caption.
        /// </summary>
        private void ctimer_Tick(object sender, EventArgs e)
        {
            var customerResult = wpfHelper.ShopDAL.CustomerGetByID(CustomerID);
            wpfHelper.ViewResult(customerResult, customer =>
            {
                if (customer.is_auto_build == false || customer.is_auto_build == null)
                {
                    (sender as System.Windows.Forms.Timer).Stop();
                    this._BindCustomerInfo();
                }
            });

        }
        /// <summary>
        /// Loads the customer from the store into Customer, CustomerName, CustomerNo and the header
        /// name and avatar; all of these are set inside the ViewResult callback.
        /// </summary>
        private void _BindCustomerInfo()
        {
            var customerResult = wpfHelper.ShopDAL.CustomerGetByID(CustomerID);
            wpfHelper.ViewResult(customerResult, customer =>
            {
                this.Customer = customer;
                CustomerName = Customer.name;
                CustomerNo = Customer.customer_no;
                this.lcName.Text = Customer.name;

                // The button caption shows the mode: the auto-send text while the server builds,
                // otherwise the movie text or the build-and-send text, chosen by _Movie.
                if (this.Customer.is_auto_build == true)
                {
                    btSendApp.Content = "将要自动发送";
                }
                else
                {
                    btSendApp.Content = _Movie ? "生成微动像" : "生成并发送";
                }

                // The avatar is replaced only when the icon file exists on disk; otherwise the
                // image control keeps its current source.
                if (File.Exists(Customer.file_path))
                {
                    user_photo.Source = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(Customer.file_path);
                }
            });
        }

        /// <summary>
        /// Maps a sync state to the item's status key. NotSync, SyncError and any unlisted state
        /// give "notsync", Syncing gives "syncing", and SyncOk and ServerBusy both clear it to an
        /// empty string.
        /// </summary>
        private void _SetStatus(PictureListView.PictureItem m, SyncStatus syncStatus)
        {
            switch (syncStatus)
            {
                case SyncStatus.NotSync:
                    {
                        m.Status = "notsync";
                        break;

                    }
                case SyncStatus.Syncing:
                    {
                        m.Status = "syncing";
                        break;

                    }
                case SyncStatus.SyncOk:
                    {
                        m.Status = "";
                        break;
                    }
                case SyncStatus.SyncError:
                    {
                        m.Status = "notsync";
                        break;

                    }
                case SyncStatus.ServerBusy:
                    {
                        m.Status = "";
                        break;

                    }
                default:
                    {
                        m.Status = "notsync";
                        break;
                    }

            }
        }
        /// <summary>
        /// Hooks the store's photo-change callback so list items follow the sync and delete events
        /// raised by ShopDAL. The registration is tied to the page's visibility, so a hidden page
        /// receives no events.
        /// </summary>
        private void _BindPhotoStateChangeEvents()
        {
            Action<DataStatus, SyncStatus, MPhoto> PhotoStateChanged = (dataStatus, syncStatus, model) =>
            {
                try
                {
                    // The lookup and the changes run through the list's Dispatcher, so the
                    // callback can be raised from a non-UI thread; any error around the call is
                    // logged rather than passed back to ShopDAL.
                    lvPhotos.Dispatcher.Invoke(new Action<UcCustomerSingle, MPhoto>((ts, mp1) =>
                    {
                        if (this.lvPhotos.PictureItems != null)
                        {
                            // Items are matched by the MPhoto _id in their Tag. A photo that is
                            // not in the list is ignored. A Deleted event removes the item, and
                            // any other state only updates its status.
                            var m = this.lvPhotos.PictureItems.Where(p => (p.Tag as MPhoto)._id == mp1._id).SingleOrDefault();
                            if (m != null)
                            {
                                if (dataStatus == DataStatus.Deleted)
                                {
                                    this.lvPhotos.PictureItems.Remove(m);
                                }
                                else
                                {
                                    _SetStatus(m, syncStatus);
                                }
                            }
                        }
                    }), this, model);

                }
                catch (Exception e)
                {
                    PelraVio.SDK.SoftEnv.Logger.Error("全局回调事件发生严重错误", e);
                }
            };

            // Registered at once because the page is visible when Loaded runs. The flag then
            // records whether the handler is currently registered, so each show or hide adds or
            // removes it exactly once.
            bool _registered = false;
            if (!_registered)
            {
                wpfHelper.ShopDAL.RegisterPhotoChangedHandler(PhotoStateChanged);
                _registered = true;
            }

            // Hiding the page removes the handler and showing it again adds it back.
            this.IsVisibleChanged += (sender, e) =>
            {
                if (this.IsVisible)
                {
                    if (!_registered)
                    {
                        wpfHelper.ShopDAL.RegisterPhotoChangedHandler(PhotoStateChanged);
                    }
                    _registered = true;
                }
                else
                {
                    if (_registered)
                    {
                        wpfHelper.ShopDAL.UnRegisterPhotoChangedHandler(PhotoStateChanged);
                    }
                    _registered = false;
                }
            };
        }
        /// <summary>
        /// Fills the list from the local store. When the store has no photos for this customer, a
        /// worker asks the server for them, saves them through SaveServerPhoto, and the UI thread
        /// then reads the store again.
        /// </summary>
        private void _InitPhotos()
        {
            lvPhotos.PictureResourceUrl = SoftEnv.ShopClientResourceURL;
            var photosResult = wpfHelper.ShopDAL.PhotoGetAllByCustomerID(CustomerID, _Movie, null);
            if (photosResult != null && photosResult.data != null && photosResult.data.Length > 0)
            {
                wpfHelper.ViewResult(photosResult, photos =>
                {
                    this.lvPhotos.PictureItems = lvPhotos.CreatePictureItemCollection(photos.Select(p => _GetPictureItem(p)).ToArray());
                });
            }
            else
            {
                // The busy overlay covers the list until the worker's UI-thread step clears it,
                // whether or not the server call succeeded.
                this.biSearch.IsBusy = true;
                this.biSearch.BusyContent = "正在查询照片";
                ThreadPoolHelper.QueueUserWorkItem(ts =>
                {
                    var restReq = PelraVioRemote.GetShopClientRestRequest();
                    restReq.AddUrlSegment("customer_id", Customer._id);
                    restReq.AddParameter("offset", 0);
                    // Offset 0 with a very large limit fetches every photo of the customer in a
                    // single request.
                    restReq.AddParameter("limit", 1000000);
                    var relatedPhotos = restReq.GET<RCustomerPhoto[]>("/customer/{customer_id}/photo");
                    if (relatedPhotos.success && relatedPhotos.data != null)
                    {
                        wpfHelper.ShopDAL.SaveServerPhoto(Customer._id, relatedPhotos.data);
                    }

                    // The store is read again instead of binding the server objects, so both
                    // branches bind MPhoto records from the store.
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        photosResult = wpfHelper.ShopDAL.PhotoGetAllByCustomerID(CustomerID, _Movie, null);
                        wpfHelper.ViewResult(photosResult, photos =>
                        {
                            this.lvPhotos.PictureItems = lvPhotos.CreatePictureItemCollection(photos.Select(p => _GetPictureItem(p)).ToArray());
                        });
                        ts.biSearch.IsBusy = false;
                    }));
                },this);
            }
            // Button states are reset from the current selection; in the server branch the worker
            // has not yet replaced the list at this point.
            resetButton();
            if (this.lvPhotos.PictureItems != null)
            {
                // Adds a handler to the collection bound at this moment, so items added to it or
                // removed from it re-evaluate the delete and icon buttons.
                this.lvPhotos.PictureItems.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e)
                {
                    resetButton();
                };
            }
        }

        private void lvPhotos_SortAction(int arg1, int arg2)
        {
        }


        /// <summary>
        /// The list's action event, used here to keep the delete and icon buttons in step with the
        /// selection.
        /// </summary>
        private void lvPhotos_action()
        {
            resetButton();
        }
        /// <summary>
        /// 获取图片样式
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private PictureListView.PictureItem _GetPictureItem(MPhoto p)
        {
            // An image extension gives an image item whose path and preview are both the file
            // itself. A video extension gives a non-image item previewed by a cover frame. Any
            // other extension returns null.
            if (_CheckImgType(p.extension))//照片类型。
            {              
                var m = new PictureListView.PictureItem(p.FilePath, p.FilePath, p.URLPath, "", true);
                m.Tag = p;
                _SetStatus(m, p.SyncStatus);
                return m;
            }
            else if (VideoHelper.CheckVideoExtensions(p.extension))//视频类型。
            {
                //从索引目录中获取预览图片,如果没有，从原始目录中寻找，如果没有，则生成临时预览图片。
                var coverPath = string.Format("{0}_conver.jpg", p.FilePath);
                // A cover frame sits beside the video, named as the video's full path plus
                // "_conver.jpg", for example clip.mp4 becomes clip.mp4_conver.jpg. An existing
                // cover is reused without opening the video.
                if (File.Exists(coverPath))
                {
                    var m = new PictureListView.PictureItem(p.FilePath,
                       coverPath, p.URLPath, "", false);
                    m.Tag = p;
                    _SetStatus(m, p.SyncStatus);
                    return m;
                }
                else if (File.Exists(p.FilePath))
                {                  
                    // With no cover yet, one is made from the video. Loading the video file itself
                    // as an image is tried next, and when that throws the item uses the new cover
                    // path.
                    VideoHelper.GetCoverImage(p.FilePath, coverPath);
                    try
                    {
                        //这一步操作解决文件被占用的问题。
                        using (System.Drawing.Image m1 = System.Drawing.Image.FromFile(p.FilePath))
                        {
                            if (m1 != null)
                            {
                                var m = new PictureListView.PictureItem(p.FilePath,
                                  p.FilePath, p.URLPath, "", false);
                                m.Tag = p;
                                _SetStatus(m, p.SyncStatus);
                                return m;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        var m = new PictureListView.PictureItem(p.FilePath,
                                    coverPath, p.URLPath, "", false);
                        m.Tag = p;
                        _SetStatus(m, p.SyncStatus);
                        return m;
                    }
                }
                else
                {
                    // The video file is missing too; the item still points at the cover path,
                    // which may not exist.
                    var m = new PictureListView.PictureItem(p.FilePath,
                                   coverPath, p.URLPath, "", false);
                    m.Tag = p;
                    _SetStatus(m, p.SyncStatus);
                    return m;
                }
            }
            return null;
        }
        /// <summary>
        /// 支持的图片类型。
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        private bool _CheckImgType(string ext)
        {
            // Dots are trimmed and the text lower-cased before matching, so ".JPG" and "jpg" both
            // pass. Only jpg, jpeg and png count here, whatever PictureListView.PhotoExtensions
            // holds.
            string[] imgTypeArr = new string[] { "jpg", "jpeg", "png" };
            return imgTypeArr.Contains(ext.Trim(new char[] { '.' }).ToLower());
        }

        private void resetButton()
        {
            // Delete needs at least one selected item, while setting the icon needs exactly one;
            // with three items selected, delete is on and set-icon is off.
            if (this.lvPhotos.SelectedItems.Count > 0)
            {
                btDelete.IsEnabled = true;

            }
            else
            {
                btDelete.IsEnabled = false;
            }

            if (this.lvPhotos.SelectedItems.Count == 1)
            {
                btSetIcon.IsEnabled = true;
            }
            else
            {
                btSetIcon.IsEnabled = false;
            }
        }

        /// <summary>
        /// Lets other code open the add-files dialog. A fresh RoutedEventArgs is passed because the
        /// handler writes e.Handled.
        /// </summary>
        public void AddPhotoClick()
        {
            object sender = new object();
            RoutedEventArgs e = new RoutedEventArgs();
            this.btAddPhotos_Click(sender, e);
        }
        /// <summary>
        /// 单个添加照片，多个添加照片。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btAddPhotos_Click(object sender, RoutedEventArgs e)
        {
            // Stops before the dialog when the drive has less than SoftEnv.MinDriveFreeSpace free.
            // The chosen files go to _AddPhotos, which does all validation and applies the limits.
            if (!DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace))
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作", "");
                e.Handled = true;
                return;
            }

            using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                fileDialog.DefaultExt = "jpg";
                fileDialog.Title = "选择文件";
                fileDialog.Filter = "微动像文件 (*.jpg;*.png;*.jpeg;*.mp4;*.avi;*.mpeg;*.mpg;*.mov;*.flv;*.wmv)|*.jpg;*.png;*.jpeg;*.mp4;*.avi;*.mpeg;*.mpg;*.mov;*.flv;*.wmv";
                fileDialog.Multiselect = true;
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _AddPhotos(fileDialog.FileNames);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Reads the duration through an encoder set to ffmpeg.exe. It fails when the info can't be
        /// read or when the length exceeds SoftEnv.VideoFileMaxMinute; with a limit of 3, a
        /// 3.5-minute clip fails and a clip of exactly 3 minutes passes.
        /// </summary>
        public bool ViladateVideo(string videoFileName, out string error)
        {
            error = "";
            Mivinex.VideoEncoder.Encoder encoder = new Mivinex.VideoEncoder.Encoder() { FFmpegPath = "ffmpeg.exe" };
            VideoFile videoFile = new VideoFile(videoFileName);
            encoder.GetVideoInfo(videoFile);
            if (videoFile.infoGathered)
            {
                var time = videoFile.Duration;
                if (time.TotalMinutes > SoftEnv.VideoFileMaxMinute)
                {
                    error = "你上传的动态影像长度不能超过" + SoftEnv.VideoFileMaxMinute + "分钟！";
                    return false;
                }
                return true;
            }
            else
            {
                error = "获取动态影像信息失败，请检查动态影像文件是否无误！";
                return false;
            }
        }

        /// <summary>
        /// A file passes when its extension is in PictureListView.PhotoExtensions or VideoHelper
        /// accepts it as a video; error carries a message only on failure.
        /// </summary>
        public bool CheckFileExtension(string filename, out string error)
        {
            error = "";
            bool isPhoto = PictureListView.PhotoExtensions.Contains(System.IO.Path.GetExtension(filename).Trim(new char[] { '.' }).ToLower());
            bool isVideo = VideoHelper.CheckVideoFile(filename);
            if (!isPhoto && !isVideo)
            {
                error = "只能上传照片和动态影像文件";
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Shared by the file dialog and drag-drop from the OS. It filters the files, checks the
        /// list limit and picks the album, then adds the files one by one on a worker while showing
        /// progress, and reloads the list at the end.
        /// </summary>
        private void _AddPhotos(string[] fileNames)
        {
            string error = "";
            var files = FileHelper.GetAllowFiles(fileNames, out error);

            // Some files were rejected. A single file shows the filter's own error; several files
            // show the general SoftEnv.VideoFileErrorMessage instead.
            if (files.Length < fileNames.Length)
            {
                if (fileNames.Length == 1)
                {
                    wpfHelper.ShowMessage(error, "");
                }
                else
                {
                    error = SoftEnv.VideoFileErrorMessage;
                    wpfHelper.ShowMessage(error, "");
                }
            }
            if (files.Length == 0)
            {
                return;
            }
            // A full list stops here. A batch larger than the room left only triggers a warning,
            // and the worker adds just what fits: with a maximum of 30, 28 items and 5 files, the
            // message says 2 more and the loop runs twice.
            if (this.lvPhotos.PictureItems.Count >= SoftEnv.ListPhotoMaxCount)
            {
                wpfHelper.ShowMessage("最多可添加" + SoftEnv.ListPhotoMaxCount + "张照片/动态影像。", "");
                return;
            }
            else if (files.Length > SoftEnv.ListPhotoMaxCount - this.lvPhotos.PictureItems.Count)
            {
                wpfHelper.ShowMessage("最多还可添加" + (SoftEnv.ListPhotoMaxCount - this.lvPhotos.PictureItems.Count) + "张照片/动态影像。", "");
            }

            // A movie customer's photos go into its video album.
            var movieAlbum = _Movie ? _GetMovieAlbum() : null;
            // A movie customer whose album can't be found or created gets nothing added. Non-movie
            // photos are stored with an empty album id.
            if (_Movie && movieAlbum == null)
            {
                return;
            }
            string albumID = _Movie ? movieAlbum._id : "";
            this.busyIndicator.IsBusy = true;
            busyIndicator.DataContext = new MBusyIndicator() { value = 0, content = "正在添加，请稍后." };

            ThreadPoolHelper.QueueUserWorkItem((ts, fns) =>
            {
                try
                {
                    int count = ts.lvPhotos.PictureItems.Count;
                    // maxCount is the room left in the list, or the batch size when that is
                    // smaller.
                    var maxCount = SoftEnv.ListPhotoMaxCount - this.lvPhotos.PictureItems.Count;
                    if (fns.Length <= SoftEnv.ListPhotoMaxCount - this.lvPhotos.PictureItems.Count)
                    {
                        maxCount = fns.Length;
                    }

                    int addedVideos = 0;
                    for (var i = 0; i < maxCount; i++)
                    {
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            // Invoke waits for the UI thread, so the captured i still holds this
                            // iteration's value; the second of four files shows (1+1)*100/4 = 50.
                            ts.busyIndicator.DataContext = new MBusyIndicator() { value = Convert.ToInt32((i + 1) * 100 / maxCount), content = "正在添加" + (i + 1) + "/" + maxCount };
                        }));
                        // Stops when this file would push the list past the maximum, counting from
                        // the size the list had when the worker started.
                        if (count + i + 1 > SoftEnv.ListPhotoMaxCount)
                        {
                            ts.Dispatcher.Invoke(new Action(() =>
                            {
                                ts.busyIndicator.IsBusy = false;
                            }));
                            break;
                        }
                        // Video items are counted from the current list plus those added in this
                        // batch. A video is skipped once the count reaches
                        // SoftEnv.VideoFileMaxCount, and the loop moves on to the next file.
                        int videoCount = ts.lvPhotos.PictureItems.Count(p => !p.IsImageFile) + addedVideos;
                        if (VideoHelper.CheckVideoFile(fns[i]) && videoCount >= SoftEnv.VideoFileMaxCount)
                        {
                            wpfHelper.ShowMessage("最多可添加" + SoftEnv.VideoFileMaxCount + "个微动像文件。", "");
                            continue;
                        }
                        else
                        {
                            // Each stored file clears is_builded so that the next BuildApp
                            // includes it, and each stored video raises addedVideos for the video
                            // limit. The list's current count is passed along with the file.
                            var r = wpfHelper.ShopDAL.PhotoAddWithFileByAlbumID(fns[i], CustomerID, albumID, this.lvPhotos.PictureItems.Count, _Movie);
                            if (r != null && r.success && r.data != null)
                            {
                                SetCustomerIsBuild(Customer._id, false);
                                if (VideoHelper.CheckVideoFile(fns[i]))
                                {
                                    addedVideos++;
                                }
                                //注意在这里不要修改_InitPhotos调用位置,因为在监控中已经设置了这个事件，所以不用再这里直接调用。不会重复调用的。
                            }
                            else
                            {
                                // A failure puts the file's number and the server's message in the
                                // overlay, and the loop goes on to the next file.
                                ts.Dispatcher.Invoke(new Action(() =>
                                {
                                    ts.busyIndicator.DataContext = new MBusyIndicator() { value = Convert.ToInt32((i + 1) * 100 / maxCount), content = "第" + (i + 1) + "个文件处理出错，错误信息：" + r.msg };
                                }));
                                SoftEnv.Logger.Error(r.msg);
                            }
                        }

                    }
                    // Whether files were added, skipped or failed, the overlay closes and the list
                    // is rebuilt from the store; the catch does the same after an exception.
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        this._InitPhotos();
                    }));
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this.busyIndicator.IsBusy = false;
                        this._InitPhotos();
                    }));
                    SoftEnv.Logger.Error("添加图片发生错误！", ex);
                }
            }, this, files);
        }

        /// <summary>
        /// 从文件列表中删除照片。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no item is selected. After confirmation the items leave the view
            // at once, and the records and files are removed on a worker.
            if (this.lvPhotos.SelectedItems.Count == 0)
            {
                return;
            }
            if (wpfHelper.ShowConfirm(string.Format("此操作不可逆,确定删除这{0}张照片/动态影像吗？", this.lvPhotos.SelectedItems.Count)))
            {
                //得到有引用关系的集合。
                var pItemArr = this.lvPhotos.SelectedItems.OfType<PictureListView.PictureItem>().ToArray();
                //从视图中移除。
                try
                {
                    // The selection is copied to an array first, so removing items from
                    // PictureItems can't change the set being walked.
                    foreach (var t in pItemArr)
                    {
                        this.lvPhotos.PictureItems.Remove(t);
                    }
                }
                catch (Exception ex)
                {
                    SoftEnv.Logger.Error("移除图片发生错误！", ex);
                }
                // For each item the worker deletes the photo by its MPhoto _id and lowers the
                // customer's photo count by one, then clears is_builded once. Errors are only
                // logged, and the view is not restored.
                ThreadPoolHelper.QueueUserWorkItem((ts1, its2) =>
                {
                    //删除数据库中照片及照片文件。
                    try
                    {
                        if (its2 == null)
                        {
                            SoftEnv.Logger.Error("未找到要删除的图片！at UcCustomerSingle.xaml.cs ,action：btDelete_Click");
                            return;
                        }
                        foreach (var t in its2)
                        {
                            ts1.wpfHelper.ShopDAL.PhotoDeleteByID((t.Tag as MPhoto)._id);
                            //更新照片Count。
                            ts1.wpfHelper.ShopDAL.UpdatePhotoCount((t.Tag as MPhoto).customer_id, -1, true);
                        }
                        SetCustomerIsBuild(Customer._id, false);
                    }
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Error("删除图片发生错误！", ex);
                    }

                }, this, pItemArr);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Drops from the file system are cancelled in the list and routed to _AddPhotos, so they
        /// pass the same checks as the dialog.
        /// </summary>
        private void _InitDragFromOS()
        {
            lvPhotos.PictureDragingFromOS += (sender, e) =>
            {
                e.Cancel = true;
                this._AddPhotos(e.Files);
            };
        }
        /// <summary>
        /// 返回相册列表。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btReturn_Click(object sender, RoutedEventArgs e)
        {
            // Goes back to the customer list page through the registered main window.
            WPFHelper._RegisteredMainWindow.BackPageControl(FormPage.UCCustomerList);
        }


        /// <summary>
        /// 发送应用到顾客手机。
        /// </summary>
        /// <param name="Customer"></param>
        private void _CreateAPPSender(MCustomer Customer)
        {
            // Refuses while the server auto-builds. Otherwise it builds or fetches the app and, if
            // one comes back, adds an APPSender under the list at zero height so that timer_Tick
            // can grow it; the sender's Cancel clears the field.
            if (Customer.is_auto_build == true)
            {
                wpfHelper.ShowMessage("正在自动生成请稍后再试。", "");
                return;
            }
            var app = BuildApp();
            if (app != null)
            {
                customer_appSender = new APPSender(Customer, app);
                customer_appSender.Height = 0;
                customer_appSender.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                this.main_grid.Children.Add(customer_appSender);
                // Placed in row 1 across four columns and aligned to the top, so growing its
                // height pushes its bottom edge downward.
                Grid.SetColumn(customer_appSender, 0);
                Grid.SetRow(customer_appSender, 1);
                Grid.SetColumnSpan(customer_appSender, 4);
                customer_appSender.Cancel += customer_appSender_Cancel;
            }
        }

        void customer_appSender_Cancel()
        {
            customer_appSender = null;
        }

        private MAPP BuildApp()
        {
            //图片选中的图片打包。      
            if (Customer.is_builded == true)
            {
                SoftEnv.Logger.Debug("用户已经生成过,直接返回已生成的app。");
                var appRsult = wpfHelper.ShopDAL.APPGetSingleByCustomerID(Customer._id);
                return appRsult.data;
            }
            // Declining the prompt logs an error and returns null, which leaves customer_appSender
            // unset.
            if (wpfHelper.ShowConfirm(string.Format("你确定要生成该应用吗？", this.lvPhotos.SelectedItems.Count)))
            {
                // Every photo in the list goes into the app, in the list's current order, whether
                // it is selected or not; total is that count.
                var selFiles = this.lvPhotos.PictureItems.Select(p => (p.Tag as MPhoto)._id).ToArray();
                RCustomerAlbum ca = new RCustomerAlbum()
                {
                    name = Customer.name,
                    customer_id = Customer._id,
                    total = selFiles.Length
                };
                if (Customer.music_id != null)
                {
                    ca.music_id = Customer.music_id;
                }
                var r = wpfHelper.ShopDAL.APPBulid(ca, selFiles, false);//同步的方式生成。
                if (r.success)
                {
                    SoftEnv.Logger.Debug("应用生成成功。");
                    //修改用户生成状态为已生成，临时解决用户uninstall的问题。
                    SetCustomerIsBuild(Customer._id, true);
                    return r.data;
                }
                else
                {

                    SoftEnv.Logger.Error("应用生成失败,信息：" + r.msg);
                    return null;
                }
            }
            else
            {
                SoftEnv.Logger.Error("应用生成失败,信息：用户取消了生成操作");

                return null;

            }
        }

        /// <summary>
        /// The customer's album on the server: the video album of a movie customer, otherwise the
        /// app's album (BuildAppAndSendToMobile also leaves video albums out).
        /// </summary>
        private string _AlbumQuery
        {
            // The album filter sent by CheckCustomerMusic, barCode_Click and
            // btCopyDownloadLink_Click. Movie mode asks for albums whose video is true; other
            // modes ask for albums whose video is not true.
            get { return _Movie ? "{\"video\":true}" : "{\"video\":{\"$ne\":true}}"; }
        }

        /// <summary>
        /// The movie customer's video album, made on first use.
        /// </summary>
        private RCustomerAlbum _GetMovieAlbum()
        {
            // The first video album in the store is used. With none, a video album named after the
            // customer is created. The result is null when creation yields no album, and both
            // callers then stop.
            var albums = wpfHelper.ShopDAL.AlbumGetAllByCustomerID(CustomerID, true, null);
            if (albums.success && albums.data != null && albums.data.Length > 0)
            {
                return albums.data[0];
            }
            var created = wpfHelper.ShopDAL.AlbumCreate(new RCustomerAlbum() { name = Customer.name, customer_id = CustomerID, video = true });
            RCustomerAlbum album = null;
            wpfHelper.ViewResult(created, a => album = a);
            return album;
        }

        /// <summary>
        /// Builds the 微动像 of the customer's video album (its photos must have reached the
        /// server); the QR code and the download link then give the movie.
        /// </summary>
        private void BuildMovie()
        {
            // Asks first, then builds from the video album with the customer's music. Success only
            // shows a message; the page itself does not change.
            if (!wpfHelper.ShowConfirm("你确定要生成该微动像吗？"))
            {
                return;
            }
            var album = _GetMovieAlbum();
            if (album == null)
            {
                return;
            }
            var r = wpfHelper.ShopDAL.MovieBulid(new RCustomerAlbum() { _id = album._id, name = Customer.name, customer_id = Customer._id, music_id = Customer.music_id }, false);
            wpfHelper.ViewResult(r, ok =>
            {
                wpfHelper.ShowMessage("微动像生成成功,可查看二维码或复制下载链接发送给顾客。", "");
            });
        }

        /// <summary>
        /// 修改Customer的生成状态。
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="isBuild"></param>
        public void SetCustomerIsBuild(string _id, bool isBuild)
        {
            // Reloads the customer from the store, sets is_builded and writes the record back,
            // replacing Customer with that fresh copy. The workers in _AddPhotos, btDelete_Click
            // and save_Click call it off the UI thread. Any exception, including a missing record,
            // is only logged at Debug level.
            try
            {
                this.Customer = this.wpfHelper.ShopDAL.CustomerGetByID(_id).data;
                this.Customer.is_builded = isBuild;
                var upadteResult = this.wpfHelper.ShopDAL.CustomerUpdateByID(this.Customer._id, this.Customer);
                this.wpfHelper.ViewResult(upadteResult, m =>
                {
                    SoftEnv.Logger.Debug("修改isBuild" + isBuild + "成功");
                });
            }
            catch (Exception)
            {
                SoftEnv.Logger.Debug("修改用户生成状态失败");
            }
        }


        /// <summary>
        /// 打包应用并发送给顾客手机。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btSendApp_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order: free space, at least one photo, movie mode (which builds
            // the movie and stops), the icon file, then music, which CheckCustomerMusic may fill
            // from the server album. After that, a click with no sender builds and opens one, and
            // a click while it is open closes it.
            if (!DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace))
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作", "");
                e.Handled = true;
                return;
            }

            if (this.lvPhotos.PictureItems.Count() <= 0)
            {
                wpfHelper.ShowMessage("未上传照片,无法生成App", "");
                return;
            }
            if (_Movie)
            {
                BuildMovie();
                return;
            }
            if (Customer.file_path == null || !File.Exists(Customer.file_path))
            {
                wpfHelper.ShowMessage("未设置应用图标,无法生成App", "");
                return;
            }

            if (string.IsNullOrEmpty(this.Customer.music_id))//如果music_id为空，并且call感知事件没有发生，则设置音乐信息为空。
            {
                //调用感知程序，查看是否有音乐值,如果有音乐信息，则修改music_id ,如果不存在，则返回。
                CheckCustomerMusic(this.Customer);
				if (string.IsNullOrEmpty(this.Customer.music_id))
				{
					wpfHelper.ShowMessage("未设置音乐信息,无法生成App", "");
					return;
				}
            }
            // An existing sender at zero height is opened. The timer grows it while the customer's
            // phone fields are checked for its ctype.
            if (customer_appSender != null && customer_appSender.IsInitialized)
            {
                if (customer_appSender.Height == 0)
                {
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                    timer.Tick += timer_Tick;
                    timer.Interval = 10;
                    timer.Start();
                    string message = "";//提示信息
                    // WEDDING needs both boy_mobile and girl_mobile. With both set nothing is
                    // asked; when both are missing and when one is missing, different prompts are
                    // shown.
                    if (this.Customer.ctype == CUSTOMER_TYPE.WEDDING)
                    {
                        bool bb = this.Customer.boy_mobile == null || this.Customer.boy_mobile.ToString() == "";
                        bool gb = this.Customer.girl_mobile == null || this.Customer.girl_mobile.ToString() == "";
                        if (!bb && !gb)//如果父母电话都不为空
                            return;
                        if (bb && gb)//如果父母电话都为空
                        {
                            message = "该客户电话信息未设置,是否设置？";
                        }
                        else if (!bb || !gb)//如果双亲有一个电话不为空
                        {
                            message = "该客户电话信息不完整,是否设置？";
                        }
                    }
                    else if (this.Customer.ctype == CUSTOMER_TYPE.ART)
                    {
                        // ART needs mobile and BABY needs parent_mobile. Any other ctype reaches
                        // the alert with an empty prompt.
                        bool b = this.Customer.mobile == null || this.Customer.mobile.ToString() == "";
                        if (!b)
                            return;
                        message = "该客户电话信息未设置,是否设置？";
                    }
                    else if (this.Customer.ctype == CUSTOMER_TYPE.BABY)
                    {
                        bool b = this.Customer.parent_mobile == null || this.Customer.parent_mobile.ToString() == "";
                        if (!b)
                            return;
                        message = "该客户家长电话信息未设置,无法发送App到手机,是否设置？";
                    }
                    // If the user agrees, the editor matching Customer.type opens. An unknown type
                    // shows a reinstall message and stops. The ShopType editor also gets the
                    // account passport id, or null when there is no passport.
                    KKSettingALert k = new KKSettingALert(message);
                    var SettingValue = this.wpfHelper.ShowDModalWindow("提示", k);
                    if (SettingValue == true)
                    {
                        KWPFUserControl WPFControl = new WPFCustomerEdit(this.Customer);
                        if (this.Customer.type.Equals(SoftEnv.GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType.PelraVio)))
                        {
                            WPFControl = new WPFCustomerEdit(this.Customer);
                        }
                        else if (this.Customer.type.Equals(SoftEnv.GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType.Student)))
                        {
                            WPFControl = new WPFBabyCustomerEdit(this.Customer);
                        }
                        else if (this.Customer.type.Equals(SoftEnv.GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType.CosJob)))
                        {
                            WPFControl = new WPFArtCustomerEdit(this.Customer);
                        }
                        else if (this.Customer.type.Equals(SoftEnv.GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType.ShopType)))
                        {
                            var passportID = this.wpfHelper.AccountPassport==null?null:this.wpfHelper.AccountPassport._id;
                            WPFControl = new WPFShopTypeCustomerEditView(this.Customer, passportID);
                        }
                        else
                        {
                            this.wpfHelper.ShowMessage("软件版本错误,请重新安装软件。","");
                            return;
                        }
                        var CustomerEditValue = this.wpfHelper.ShowDModalWindow("编辑客户", WPFControl, System.Windows.Application.Current.Windows[0]);
                        // After a saved edit, the sender receives the customer reloaded from the
                        // store.
                        if (CustomerEditValue == true)
                        {
                            var CustomerResult = wpfHelper.ShopDAL.CustomerGetByID(CustomerID);
                            customer_appSender.Customer = CustomerResult.data;


                        }
                    }

                }
                else
                {
                    // A click while the sender is open collapses it and clears the field, so the
                    // next click builds a fresh one.
                    customer_appSender.Height = 0;
                    customer_appSender = null;
                }
            }
            else
            {
                // With no sender, the first pass creates one and calls this handler again so that
                // the nested call opens it. AgainCount stops any further nesting when BuildApp
                // returned null and no sender was made.
                if (AgainCount == 0)
                {
                    this._CreateAPPSender(Customer);
                    AgainCount++;
                    btSendApp_Click(sender, e);
                }
            }
            AgainCount = 0;
        }
        /// <summary>
        /// Grows the sender by 5 on each 10 ms tick, with the send button disabled, until its
        /// height reaches 95 after 19 ticks; the next tick stops the timer and turns the button
        /// back on.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (customer_appSender.Height < 95)
            {
                btSendApp.IsEnabled = false;
                customer_appSender.Height = customer_appSender.Height + 5;

            }
            else
            {
                (sender as System.Windows.Forms.Timer).Stop();
                btSendApp.IsEnabled = true;
            }
        }
        /// <summary>
        /// 编辑客户信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Always opens the general customer editor, whatever the customer's type, and rebinds
            // the header after a save.
            WPFCustomerEdit wpfCE = new WPFCustomerEdit(this.Customer);
            var rs = this.wpfHelper.ShowDModalWindow("编辑客户", wpfCE, System.Windows.Application.Current.Windows[0]);
            if (rs == true)
            {
                _BindCustomerInfo();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Fills music_id from the server first when it is empty, then opens the editor for
        /// Customer.type. An unmatched type leaves a bare KWPFUserControl in the dialog. A save
        /// reloads the customer through ResetCustomer.
        /// </summary>
        private void editLabel_Click(object sender, RoutedEventArgs e)
        {
            KWPFUserControl wpfCC = new KWPFUserControl();
            CheckCustomerMusic(this.Customer);

            if (Customer.type.Equals(SoftEnv.GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType.PelraVio)))
            {
                wpfCC = new WPFCustomerEdit(this.Customer);
            }
            else if (Customer.type.Equals(SoftEnv.GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType.ShopType)))
            {
                string passportId = null;
                if (this.wpfHelper.AccountPassport != null)
                {
                    passportId = this.wpfHelper.AccountPassport._id;
                }
                wpfCC = new WPFShopTypeCustomerEditView(this.Customer, passportId);
            }
            else if (Customer.type.Equals(SoftEnv.GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType.CosJob)))//职业装
            {
                wpfCC = new WPFArtCustomerEdit(this.Customer);
            }
            else if (Customer.type.Equals(SoftEnv.GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType.Student)))//宝宝
            {
                wpfCC = new WPFBabyCustomerEdit(this.Customer);
            }

            var rs = this.wpfHelper.ShowDModalWindow("编辑客户", wpfCC, System.Windows.Application.Current.Windows[0]);
            if (rs == true)
            {
                ResetCustomer();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Pushes the reloaded customer into the open sender and this page; _BindCustomerInfo then
        /// reads the store once more to refresh the header.
        /// </summary>
        private void ResetCustomer()
        {
            var computerRsult = wpfHelper.ShopDAL.CustomerGetByID(CustomerID);
            if (customer_appSender != null)
            {
                customer_appSender.Customer = computerRsult.data;
            }
            this.Customer = computerRsult.data;
            _BindCustomerInfo();
        }

        /// <summary>
        /// 感知是否有音乐。
        /// </summary>
        private void CheckCustomerMusic(MCustomer Customer)
        {
            // Runs only when music_id is empty. It takes the first album matching _AlbumQuery and
            // asks the server for that album's music; when music is found, its _id is written into
            // the given customer and saved to the store. The object is changed in place, which is
            // how btSendApp_Click sees the new value on this.Customer.
            if (string.IsNullOrEmpty(Customer.music_id))
            {
                SRestRequest restReq = PelraVioRemote.GetShopClientRestRequest();
                restReq.AddParameter("offset", 0);
                restReq.AddParameter("limit", 1);
                restReq.AddUrlSegment("customer_id", Customer._id);
                restReq.AddParameter("query", _AlbumQuery);
                var albumResult = restReq.GET<MAlbum[]>("/customer/{customer_id}/album");//1.先查看Customer下的相册
                if (albumResult.success && albumResult.data != null)
                {
                    if (albumResult.data.Length > 0)
                    {
                        var album = albumResult.data[0];
                        SRestRequest restReq1 = PelraVioRemote.GetShopClientRestRequest();
                        restReq1.AddUrlSegment("album_id", album._id);
                        var musicResult = restReq1.GET<MShopMusic>("/application/album/{album_id}/music");//2.再查看相册对应的音乐
                        if (musicResult.success && musicResult.data != null)
                        {
                            Customer.music_id = musicResult.data._id;//表示查询到当前录音信息。
                            this.wpfHelper.ShopDAL.CustomerUpdateByID(Customer._id, Customer);
                        }
                    }
                    else
                    {
                        SoftEnv.Logger.Error("未找到对应的应用信息");
                    }
                }
                else
                {
                    SoftEnv.Logger.Error(albumResult.msg);
                }
            }
        }

        /// <summary>
        /// 选择图片设置头像。
        /// </summary>
        private void btSetIcon_Click(object sender, RoutedEventArgs e)
        {
            // Uses the first selected item, and swaps a small local image for the full-size one
            // before the icon dialog opens.
            if (!DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace))
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作", "");
                e.Handled = true;
                return;
            }

            if (this.lvPhotos.SelectedItems.Count > 0)
            {

                var selPhotos = this.lvPhotos.SelectedItems.OfType<PictureListView.PictureItem>().ToArray();
                var photo = selPhotos[0];
                string path = photo.Path;
                if (photo.IsImageFile && File.Exists(photo.Path))
                {
                    System.Drawing.Size size;
                    // The image is disposed right after its size is read, so the file is not held
                    // open while the dialog uses it.
                    using (var img = System.Drawing.Image.FromFile(photo.Path))
                    {
                        size = img.Size;
                    }
                    // A width of 90 or less is taken as a reduced copy. The server's version is
                    // downloaded beside it as name + "-large" + extension, for example a.jpg
                    // becomes a.jpg-large.jpg, and that file is reused on later clicks. A failed
                    // download is logged and the local file is used.
                    if (size.Width <= 90)
                    {
                        var r = new SRestRequest(SoftEnv.ShopClientManageResourceURL);
                        if (photo.UrlPath != null)
                        {
                            try
                            {
                                string dirPath = System.IO.Path.GetDirectoryName(photo.Path);
                                string uploadPath = System.IO.Path.Combine(dirPath, System.IO.Path.GetFileName(photo.Path) + "-large" + System.IO.Path.GetExtension(photo.Path));

                                if (!File.Exists(uploadPath))
                                {
                                    r.Download(photo.UrlPath, uploadPath);
                                }
                                if (File.Exists(uploadPath))
                                {
                                    path = uploadPath;
                                }
                            }
                            catch (Exception ex)
                            {
                                SoftEnv.Logger.Fatal("设置头像操作中,下载原图出错", ex);
                            }
                        }
                    }
                }

                UcCustomerSetIcon c = new UcCustomerSetIcon(Customer, path);//主要是为了解决有一个反射http做引用导致客户端无法更新镜像文件被占问题。
                var r4 = wpfHelper.ShowDModalWindow("设置应用图标", c, System.Windows.Application.Current.Windows[0]);
                // After a saved icon, both the sender and this page get the reloaded customer, and
                // the header avatar is refreshed.
                if (r4 == true)
                {
                    var CustomerResult = wpfHelper.ShopDAL.CustomerGetByID(CustomerID);
                    if (customer_appSender != null)
                    {
                        customer_appSender.Customer = CustomerResult.data;
                    }
                    this.Customer = CustomerResult.data;
                    _BindCustomerInfo();
                }
            }
            else
            {
                wpfHelper.ShowMessage("请选择图片后设置。", "");
            }

            e.Handled = true;
        }
        /// <summary>
        /// Enters sort mode: items can be dragged within the list, and the save/cancel panel opens
        /// at a height of 40.
        /// </summary>
        private void btSort_Click(object sender, RoutedEventArgs e)
        {
            this.lvPhotos.AllowDropList = true;
            this.lvPhotos.AllowSort = true;
            this.sortPanel.Height = new GridLength(40);
        }

        /// <summary>
        /// Writes the on-screen order back to the store. Each item whose photoIndex differs from
        /// its position gets that position and is updated; if A, B, C were stored as 0, 1, 2 and
        /// are shown as C, A, B, all three are rewritten as C=0, A=1, B=2.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            this.busyIndicator.BusyContent = "保存中,请稍后";
            this.busyIndicator.IsBusy = true;

            ThreadPoolHelper.QueueUserWorkItem((ts) =>
            {
                var items = ts.lvPhotos.PictureItems;
                bool isOk = true;

                for (int i = 0; i < items.Count(); i++)
                {
                    var photo = items[i].Tag as MPhoto;
                    if (photo.photoIndex != i)
                    {
                        photo.photoIndex = i;
                        var r = wpfHelper.ShopDAL.PhotoUpdateByID(photo._id, photo);
                        if (r==null||!r.success)
                        {
                            isOk = false;
                            SoftEnv.Logger.Error(r == null ? "排序保存失败" : r.msg);
                        }
                    }
                }
                // is_builded is cleared whether or not every update succeeded. Any failed update
                // keeps sort mode open and shows a failure message.
                SetCustomerIsBuild(Customer._id, false);
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    if (isOk)
                    {

                        ts.lvPhotos.AllowDropList = false;
                        ts.lvPhotos.AllowSort = false;
                        ts.sortPanel.Height = new GridLength(0);
                    }
                    else
                    {
                        ts.wpfHelper.ShowMessage("排序失败","");
                    }

                }));
            }, this);
        }

        /// <summary>
        /// Leaves sort mode and reloads the list from the store, which drops any moves that were
        /// not saved.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.lvPhotos.AllowDropList = false;
            this.lvPhotos.AllowSort = false;
            this._InitPhotos();
            this.sortPanel.Height = new GridLength(0);
        }

        /// <summary>
        /// Blocked while the server auto-builds. It reads the first album matching _AlbumQuery, and
        /// only an album with an application gives a QR code; the link is SoftEnv.APPDownloadURL
        /// plus the application's private value, shortened by URLHelper.
        /// </summary>
        private void barCode_Click(object sender, RoutedEventArgs e)
        {
            if (this.Customer.is_auto_build == true)
            {
                wpfHelper.ShowMessage("正在生成应用，请生成后查看二维码！","");
                return;
            }
            SRestRequest restReq = PelraVioRemote.GetShopClientRestRequest();
            restReq.AddParameter("offset", 0);
            restReq.AddParameter("limit", 1);
            restReq.AddUrlSegment("customer_id", Customer._id);
            restReq.AddParameter("query", _AlbumQuery);
            //1.先查看Customer下的相册
            var albumResult = restReq.GET<MAlbum[]>("/customer/{customer_id}/album");

            if (albumResult.success && albumResult.data != null)
            {
                if (albumResult.data.Length > 0 && albumResult.data[0].application != null)
                {
                    var album = albumResult.data[0];
                    string downloadURLPath = SoftEnv.APPDownloadURL + album.application.@private;//相册下载地址
                    KKBarCode k = new KKBarCode(URLHelper.GetShortUrl(downloadURLPath), Customer);
                    wpfHelper.ShowDModalWindow("二维码", k, System.Windows.Application.Current.Windows[0]);
                }
                else
                {
                    SoftEnv.Logger.Error("未找到对应的应用信息");
                    wpfHelper.ShowMessage("未生成应用，请生成后查看二维码！","");
                }
            }
            else
            {
                SoftEnv.Logger.Error(albumResult.msg);
                wpfHelper.ShowMessage(albumResult.msg,"");
            }
        }

        /// <summary>
        /// Same lookup as barCode_Click, but the shortened link goes to the clipboard instead of a
        /// QR dialog.
        /// </summary>
        private void btCopyDownloadLink_Click(object sender, RoutedEventArgs e)
        {
            if (this.Customer.is_auto_build == true)
            {
                wpfHelper.ShowMessage("正在生成应用，请生成后查看二维码！", "");
                return;
            }

            SRestRequest restReq = PelraVioRemote.GetShopClientRestRequest();
            restReq.AddParameter("offset", 0);
            restReq.AddParameter("limit", 1);
            restReq.AddUrlSegment("customer_id", Customer._id);
            restReq.AddParameter("query", _AlbumQuery);
            //1.先查看Customer下的相册
            var albumResult = restReq.GET<MAlbum[]>("/customer/{customer_id}/album");

            if (albumResult.success && albumResult.data != null)
            {
                if (albumResult.data.Length > 0 && albumResult.data[0].application != null)
                {
                    var album = albumResult.data[0];
                    string downloadURLPath = SoftEnv.APPDownloadURL + album.application.@private;//相册下载地址
                   System.Windows.Clipboard.SetDataObject(URLHelper.GetShortUrl(downloadURLPath));
                   wpfHelper.ShowMessage("下载连接复制成功\r\n你可以在QQ、微信、飞信等工具中粘贴后发送。","");
                }
                else
                {
                    SoftEnv.Logger.Error("未找到对应的应用信息");
                    wpfHelper.ShowMessage("未生成应用，请生成后查看二维码！","");
                }
            }
            else
            {
                SoftEnv.Logger.Error(albumResult.msg);
                wpfHelper.ShowMessage(albumResult.msg, "");
            }
        }
    }
}
