/*
 * Lets the user collect photo and video files into a picture list and then either pick one as the
 * APP icon or upload them all. Files can come from a file dialog, from the add button, or from
 * files dragged in from the OS. The button and drag routes first check free disk space, and every
 * route ends in _AddPhotos. _AddPhotos filters the files, then on a worker thread skips
 * duplicates, enforces the total and video limits, and inserts items through the dispatcher.
 * _GetPictureItem builds each list item and extracts a cover image for videos.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.DAL;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Video;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Path = System.IO.Path;
using Mivinex.Threading;

namespace PelraVio.APPBuilder.CreateApp
{
    /// <summary>
    /// ChoicePhoto.xaml 的交互逻辑
    /// </summary>
    public partial class ChoicePhoto : KWPFUserControl
    {
        #region 成员
        /// <summary>
        /// Set from the constructor argument and read once in the Loaded handler to decide whether
        /// to open the file dialog automatically.
        /// </summary>
        public bool isOpenFileDialog = false;
        #endregion

        #region 构造/初始化/析构
        private void InitThemes()
        {

        }

        public ChoicePhoto(bool openFileDialog = false)
        {
            InitializeComponent();
            InitThemes();
            this.isOpenFileDialog = openFileDialog;
            // List configuration and drag handling are wired on Loaded rather than here, so
            // lvPhotos is set up only once the control is actually shown.
            this.Loaded += ChoicePhoto_Loaded;
        }

        void ChoicePhoto_Loaded(object sender, RoutedEventArgs e)
        {
            this._initListPhotosConfig();
            this._InitDragFromOS();
            if (this.isOpenFileDialog)
            {
                //显示上载照片对话框
                this._ShowSelectPhotoDilog();
            }

        }

        void _initListPhotosConfig()
        {
            // Enables drag and reordering in the list; drops from the OS arrive through
            // PictureDragingFromOS, which is handled in _InitDragFromOS.
            this.lvPhotos.AllowDropList = true; //允许拖动
            this.lvPhotos.AllowSort = true; //允许排序
            this.lvPhotos.action += lvPhotos_action;
            this.lvPhotos.SortAction += lvPhotos_SortAction;
        }
        #endregion

        #region 功能按钮
        /// <summary>
        /// Runs on each list action and keeps the delete button enabled only while at least one
        /// item is selected, so btDelete_Click rarely sees an empty selection.
        /// </summary>
        void lvPhotos_action()
        {
            if (this.lvPhotos.SelectedItems.Count > 0)
            {
                this.btDelete.IsEnabled = true;
            }
            else
            {
                this.btDelete.IsEnabled = false;
            }
        }

        void lvPhotos_SortAction(int arg1, int arg2)
        {

        }

        /// <summary>
        /// Opens the dialog after a one-shot 500 ms WinForms timer instead of directly, so it
        /// appears after the Loaded handler has returned rather than inside it.
        /// </summary>
        void _ShowSelectPhotoDilog() //显示上载照片对话框
        {
            //use one time timer to add photo
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 500;
            t.Tick += timer_Tick;
            t.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            System.Windows.Forms.Timer t = sender as System.Windows.Forms.Timer;
            // Stopping the timer first makes it fire only once, so the dialog is not reopened
            // every 500 ms.
            t.Stop();
            this.AddPhotoClick();
        }

        void StartHideToolTipTimer() //计时隐藏操作提示
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            t.Interval = 3000;
            t.Tick += t_Tick;
            t.Start();
        }

        void HideToolTipImage() //隐藏操作提示
        {
            this.imgAddPhotosAndWeiDongXiangToolTip.Visibility = System.Windows.Visibility.Hidden;
        }

        void t_Tick(object sender, EventArgs e)
        {
            System.Windows.Forms.Timer t = sender as System.Windows.Forms.Timer;
            this.HideToolTipImage();
            t.Stop();
        }

        public event System.Action NextStep;
        /// <summary>
        /// Raises NextStep only when exactly one item is selected; zero or several selected items
        /// show a prompt to choose a single image as the APP icon.
        /// </summary>
        private void sbNextStep_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvPhotos.SelectedItems.Count == 1)
            {
                if (this.NextStep != null)
                {
                    this.NextStep();
                }
            }
            else
            {
                wpfHelper.ShowMessage("请选择一张图片作为APP的图标！");
                return;
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvPhotos.SelectedItems.Count == 0)//没有选择图片
            {
                return;
            }
            //提示是否删除
            bool r = wpfHelper.ShowConfirm(string.Format("此操作不可逆,确定删除这{0}个照片/动态影像吗？",
                this.lvPhotos.SelectedItems.Count));
            if (r)//删除
            {
                //防止集合修改错误
                var selectItems = this.lvPhotos.SelectedItems.OfType<PictureListView.PictureItem>().ToArray();
                try
                {
                    foreach (PictureListView.PictureItem pic in selectItems)
                    {
                        this.lvPhotos.PictureItems.Remove(pic);
                    }
                }
                catch (Exception ex)
                {
                    SoftEnv.Logger.Error("移除图片发生错误！", ex);
                }
            }
        }

        /// <summary>
        /// 添加
        /// </summary>
        private void btAddPhotos_Click(object sender, RoutedEventArgs e)
        {
            //判断磁盘
            if (!DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace))
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作");
                e.Handled = true;
                return;
            }

            AddPhotoClick();
            e.Handled = true;
        }

        void _InitDragFromOS()
        {
            this.lvPhotos.PictureDragingFromOS += (sender, e) =>
            {
                if (!DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace))
                {
                    wpfHelper.ShowMessage("磁盘空间不足无法继续操作");
                    e.Cancel = true;
                    return;
                }
                // Cancel is set on the success path too; the dropped files are added through
                // _AddPhotos instead, so they get the same filtering, duplicate and limit checks
                // as files chosen in the dialog.
                e.Cancel = true;
                //获取图片及视频文件文件
                _AddPhotos(e.Files);

            };
        }
        /// <summary>
        /// Shared by the add button and the delayed auto-open timer; the timer route does not
        /// repeat the disk-space check.
        /// </summary>
        public void AddPhotoClick()
        {
            using (System.Windows.Forms.OpenFileDialog oDlg = new System.Windows.Forms.OpenFileDialog())
            {
                oDlg.DefaultExt = "jpg";
                oDlg.Title = "选择文件";
                oDlg.Filter = "微动像文件 (*.jpg;*.png;*.jpeg;*.mp4;*.avi;*.mpeg;*.mpg;*.mov;*.flv;*.wmv)|*.jpg;*.png;*.jpeg;*.mp4;*.avi;*.mpeg;*.mpg;*.mov;*.flv;*.wmv";
                oDlg.Multiselect = true;
                if (oDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (oDlg.FileNames.Length > 0)
                    {
                        _AddPhotos(oDlg.FileNames);
                    }
                }
            }
        }

        private void _AddPhotos(string[] fileNames)
        {
            //检查文件合法性,不合法提示
            string errorMessage = "";
            var allowFiles = FileHelper.GetAllowFiles(fileNames, out errorMessage);

            // When only one file was given and it was rejected, its specific error is shown; when
            // several were given and any were rejected, the generic SoftEnv.VideoFileErrorMessage
            // is shown instead.
            if (allowFiles.Length < fileNames.Length)
            {
                if (fileNames.Length == 1)
                {
                    wpfHelper.ShowMessage(errorMessage);
                }
                else
                {
                    errorMessage = SoftEnv.VideoFileErrorMessage;
                    wpfHelper.ShowMessage(errorMessage);
                }
            }
          
            
            //获取列表数据
            if (allowFiles.Length == 0)
            {
                return;
            }
            try
            {
                // Creates an empty collection when none exists yet, so the Count and Insert calls
                // in the worker below have a collection to work on.
                if (this.lvPhotos.PictureItems == null)
                {
                    PictureListView.PictureItem[] lists = new PictureListView.PictureItem[] { };
                    this.lvPhotos.PictureItems = this.lvPhotos.CreatePictureItemCollection(lists);
                }
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Fatal("初始化PhotoListView数据源错误,错误信息：" + ex.Message + ". at ChoicePhoto.xaml.cs action _AddPhotos");
            } 

            //插入到列表
            this.HideToolTipImage();

            // File checks and cover extraction run on a pool thread; each item is created and
            // inserted through ts.Dispatcher.Invoke, which blocks until it finishes, so the count
            // checks in the next iteration already see the item just added.
            ThreadPoolHelper.QueueUserWorkItem(ts =>
            {
                bool is_error = false;
                //插入到列表
                foreach (var fileName in allowFiles)
                {
                    try
                    {
                        // A path already in the list is skipped and only flagged, so a single
                        // summary message is shown after the loop instead of one message per
                        // duplicate.
                        if (this.lvPhotos.PictureItems.Count(p => p.Path == fileName) > 0)
                        {
                            is_error = true;
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Fatal("判断影像信息是否存在时出错,错误信息：" + ex.Message + "保存路径:" + fileName + ". at ChoicePhoto.xaml.cs action _AddPhotos");
                    }
                    //try catch 防止临时取消列表线程同步部分导致错误
                    try
                    {
                        // Reaching the total limit stops the whole batch with break, so later
                        // files in the same selection are dropped as well.
                        if (this.lvPhotos.PictureItems.Count >= SoftEnv.ListPhotoMaxCount)
                        {
                            wpfHelper.ShowMessage("最多可添加" + SoftEnv.ListPhotoMaxCount + "个文件。");
                            break;
                        }
                        // Only a video is skipped once the count of non-image items equals
                        // VideoFileMaxCount; with a limit of 3 and three videos listed, a fourth
                        // video is skipped with a message while later images in the batch are
                        // still added.
                        if (lvPhotos.PictureItems.Count(p => p.IsImageFile == false) == SoftEnv.VideoFileMaxCount && VideoHelper.CheckVideoFile(fileName))
                        {
                            wpfHelper.ShowMessage("最多可添加" + SoftEnv.VideoFileMaxCount + "个微动像文件。");
                            continue;
                        }
                        ts.Dispatcher.Invoke(new System.Action(() =>
                        {
                            var item = this._GetPictureItem(fileName);
                            this.lvPhotos.PictureItems.Insert(this.lvPhotos.PictureItems.Count, item);
                        }));

                    }
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Fatal("插入影像信息错误,错误信息：" + ex.Message + ". at ChoicePhoto.xaml.cs action _AddPhotos");
                    }
                }

                if (is_error)
                {
                    wpfHelper.ShowMessage("部分照片/动态影像名称重复,未添加！");
                }
            }, this);
        }

        //同时添加数据库
        public void InsertPhotoToDB(string albumID = "", bool video = false)
        {
            // Uploads the UrlPath of every item in the list, not only the selected ones, taken as
            // a snapshot before the worker thread starts.
            string[] fileNames = this.lvPhotos.PictureItems.OfType<PictureListView.PictureItem>().Select(p => p.UrlPath).ToArray();
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // Sends the files under MainCreateAppContainer.CUSTOMERID with the given album
                    // and video flag; a success with data is only logged, and any other result
                    // shows the returned message.
                    var result = wpfHelper.ShopDAL.PhotoAddWithFile(fileNames, MainCreateAppContainer.CUSTOMERID, albumID, "", 0, video);
                    if (result != null && result.success && result.data != null)
                    {
                        SoftEnv.Logger.Debug("添加图片完成！");
                    }
                    else
                    {
                        wpfHelper.ShowMessage(result.msg);
                    }
                }
                catch (Exception ex)
                {
                    SoftEnv.Logger.Error("添加图片发生错误！", ex);
                }
            });
        }

        PictureListView.PictureItem _GetPictureItem(string fileName)
        {
            if (VideoHelper.CheckVideoFile(fileName)) //视频文件
            {
                // The cover is written to the temp directory as the file name plus "_conver.jpg";
                // for example, D:\v\clip.mp4 becomes BaseDirectory + TEMPDirectory +
                // "clip_conver.jpg", so two videos with the same base name share one cover path.
                var file = String.Format("{0}{1}{2}_conver.jpg", SoftEnv.BaseDirectory,
                SoftEnv.TEMPDirectory,
                Path.GetFileNameWithoutExtension(fileName));
                VideoHelper.GetCoverImage(fileName, file);
                // For a video the cover image is passed as the second argument and the last flag
                // is false; for an image the file itself fills all three path arguments and the
                // flag is true.
                return new PictureListView.PictureItem(fileName, file, fileName, "",false);
            }
            else//图片文件
	        {
                return new PictureListView.PictureItem(fileName, fileName, fileName, "", true);
	        }
        }

        #endregion
    }
}
