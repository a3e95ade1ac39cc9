/*
 * Loads a shop's album, activity and series tags from the shop management REST service, caches
 * each tag's image in a per-shop folder and fills three groups of controls with them. Loading and
 * saving run on a worker thread. Each result goes back through Dispatcher.Invoke, because only the
 * UI thread may touch the controls, and the busy indicator covers the control meanwhile. The
 * pick-image buttons accept only 25 by 25 pixel images and store the chosen path in a text box,
 * which save_Click reads. Saving creates a tag when the group's ID box is empty and updates it
 * otherwise, then everything is reloaded.
 */
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Helper;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PelraVio.SDK;

namespace PelraVio.Main.Shop.Tag
{
    /// <summary>
    /// UCTagManager.xaml 的交互逻辑
    /// </summary>
    public partial class UCTagManager : KWPFUserControl
    {
        public UCTagManager()
        {
            InitializeComponent();
            // Data is fetched on Loaded rather than in the constructor, so it runs again whenever
            // the control is reloaded into the visual tree.
            this.Loaded += UCTagManager_Loaded;
        }

        void UCTagManager_Loaded(object sender, RoutedEventArgs e)
        {
            _initData();
        }

        private void _initData()
        {
            // The indicator is raised on the UI thread before the work is queued, and both
            // branches below lower it, so it stays up until the request ends.
            busyIndicator.IsBusy = true;
            busyIndicator.BusyContent = "正在加载数据请稍后......";
            // The lambda runs off the UI thread with this control passed in as ts, and it touches
            // controls only inside Dispatcher.Invoke.
            ThreadPoolHelper.QueueUserWorkItem((UCTagManager ts) =>
            {
                var request = PelraVioRemote.GetWeiShopManageRestRequest();
                // The current passport's _id fills the {shop_id} segment of the GET path.
                request.AddUrlSegment("shop_id", wpfHelper.Passport._id);

                var r = request.GET<MTag[]>("/shop/{shop_id}/tag");
                // Cache folder for each shop: with base directory C:\App\ and shop id 42 it
                // becomes C:\App\shop\42\tag\. The trailing backslash lets file names be appended
                // directly.
                string saveDirectory = SoftEnv.BaseDirectory + "shop\\" + wpfHelper.Passport._id + "\\tag\\";

                if (r.success && r.data != null)
                {
                    // Images are downloaded still on the worker thread and before the UI update,
                    // so BindFormControlValues finds the files already on disk.
                    DownAllTagImage(request, r, saveDirectory);
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        BindFormControlValues(ts, r, saveDirectory);
                        ts.busyIndicator.IsBusy = false;
                    }));
                }
                else
                {
                    // On a failed or empty response the controls keep their current values and
                    // only the indicator is lowered.
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                    }));
                }
            }, this);
        }

        /// <summary>
        /// Must run on the UI thread. Each returned tag goes to its group by type, compared in
        /// lower case: series, activity or album, and any other type is ignored. If two tags share
        /// a type, the later one in the array overwrites the earlier. A group's image is replaced
        /// only when its cached file exists, while ID, name and hidden flag are always set. Filling
        /// the ID box here is what makes a later save update the tag instead of creating a new one.
        /// </summary>
        private static void BindFormControlValues(UCTagManager ts, IResult<MTag[]> r, string saveDirectory)
        {
            for (int i = 0; i < r.data.Count(); i++)
            {
                if (r.data[i].type.ToLower().Equals("series"))
                {
                    if (System.IO.File.Exists(saveDirectory + r.data[i].filename + "." + r.data[i].extension))
                    {
                        ts.imageSeries.Source = ImageHelper.GetImageSource(saveDirectory + r.data[i].filename + "." + r.data[i].extension);
                    }
                    ts.tbSeriesTagID.Text = r.data[i]._id;
                    ts.tbSeriesTagName.Text = r.data[i].name;
                    ts.cbSeriesHidden.IsChecked = r.data[i].hidden;
                }
                else if (r.data[i].type.ToLower().Equals("activity"))
                {
                    if (System.IO.File.Exists(saveDirectory + r.data[i].filename + "." + r.data[i].extension))
                    {
                        ts.imageActivity.Source = ImageHelper.GetImageSource(saveDirectory + r.data[i].filename + "." + r.data[i].extension);
                    }
                    ts.tbActivityTagID.Text = r.data[i]._id;
                    ts.tbActivityTagName.Text = r.data[i].name;
                    ts.cbActivityHidden.IsChecked = r.data[i].hidden;
                }
                else if (r.data[i].type.ToLower().Equals("album"))
                {
                    if (System.IO.File.Exists(saveDirectory + r.data[i].filename + "." + r.data[i].extension))
                    {
                        ts.imageAlbum.Source = ImageHelper.GetImageSource(saveDirectory + r.data[i].filename + "." + r.data[i].extension);
                    }
                    ts.tbAlbumTagID.Text = r.data[i]._id;
                    ts.tbAlbumTagName.Text = r.data[i].name;
                    ts.cbAlbumHidden.IsChecked = r.data[i].hidden;
                }
            }
        }

        /// <summary>
        /// 下载本地尚不存在的标签图片
        /// </summary>
        private static void DownAllTagImage(SRestRequest request, IResult<MTag[]> r, string saveDirectory)
        {
            for (int i = 0; i < r.data.Count(); i++)
            {
                // Each tag has its own try, so a failed download is logged and the loop goes on
                // with the next tag.
                try
                {
                    // Null entries and tags without a remote path are skipped, and a file already
                    // present locally is kept rather than downloaded again.
                    if (r.data[i] != null && !string.IsNullOrEmpty(r.data[i].path))
                    {
                        // For example, filename abc and extension png give <saveDirectory>abc.png,
                        // the same path BindFormControlValues checks.
                        string savePath = saveDirectory + r.data[i].filename + "." + r.data[i].extension;
                        if (!System.IO.File.Exists(savePath))
                        {
                            request.Download(r.data[i].path, saveDirectory + r.data[i].filename + "." + r.data[i].extension);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SoftEnv.Logger.Fatal("下载标签图片出错", ex);
                }
            }
        }

        /// <summary>
        /// Picks one image for the album tag. It is shown at once but uploaded only when save_Click
        /// runs, which reads the path from tbAlbumImageFilePath.
        /// </summary>
        private void btAddAlbumImage_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog OptionFileDlg = new System.Windows.Forms.OpenFileDialog())
            {
                OptionFileDlg.DefaultExt = "jpg";
                OptionFileDlg.Title = "选择图片";
                OptionFileDlg.Filter = "图片文件 (*.jpg;*.png;*.jpeg)|*.jpg;*.png;*.jpeg";
                OptionFileDlg.Multiselect = false;
                // Cancelling leaves the path box and the image as they were.
                if (OptionFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only an image of exactly 25 by 25 pixels is accepted. Otherwise a message is
                    // shown and the earlier choice stays.
                    if (CheckIcoSize(OptionFileDlg.FileName, 25, 25))
                    {
                        tbAlbumImageFilePath.Text = OptionFileDlg.FileName;
                        this.imageAlbum.Source = ImageHelper.GetImageSource(OptionFileDlg.FileName);
                    }
                    else
                    {
                        wpfHelper.ShowMessage("需上传大小为25*25的小图标");
                    }
                }
            }
            // Marks the routed Click event as handled so it does not bubble to parent elements.
            e.Handled = true;
        }
        #region 验证图片尺寸
        /// <summary>
        /// Returns true only when both dimensions match exactly: 25x25 passes, while 26x25 or 50x50
        /// fails. The using block disposes the image and releases the file once the size has been
        /// read. A file that is not a readable image makes FromFile throw.
        /// </summary>
        private bool CheckIcoSize(string imgPath, int width, int height)
        {
            using (System.Drawing.Image actual = System.Drawing.Image.FromFile(imgPath))
            {
                if (actual.Width == width && actual.Height == height)
                    return true;
                else
                    return false;
            }
        }
        #endregion

        /// <summary>
        /// Same flow as the album handler, but for the series group's path box and image.
        /// </summary>
        private void btAddSeriesImage_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog OptionFileDlg = new System.Windows.Forms.OpenFileDialog())
            {
                OptionFileDlg.DefaultExt = "jpg";
                OptionFileDlg.Title = "选择图片";
                OptionFileDlg.Filter = "图片文件 (*.jpg;*.png;*.jpeg)|*.jpg;*.png;*.jpeg";
                OptionFileDlg.Multiselect = false;
                if (OptionFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (CheckIcoSize(OptionFileDlg.FileName, 25, 25))
                    {
                        tbSeriesImageFilePath.Text = OptionFileDlg.FileName;
                        this.imageSeries.Source = ImageHelper.GetImageSource(OptionFileDlg.FileName);
                    }
                    else
                    {
                        wpfHelper.ShowMessage("需上传大小为25*25的小图标");
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same flow as the album handler, but for the activity group's path box and image.
        /// </summary>
        private void btAddActivityImage_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog OptionFileDlg = new System.Windows.Forms.OpenFileDialog())
            {
                OptionFileDlg.DefaultExt = "jpg";
                OptionFileDlg.Title = "选择图片";
                OptionFileDlg.Filter = "图片文件 (*.jpg;*.png;*.jpeg)|*.jpg;*.png;*.jpeg";
                OptionFileDlg.Multiselect = false;
                if (OptionFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (CheckIcoSize(OptionFileDlg.FileName, 25, 25))
                    {
                        tbActivityImageFilePath.Text = OptionFileDlg.FileName;
                        this.imageActivity.Source = ImageHelper.GetImageSource(OptionFileDlg.FileName);
                    }
                    else
                    {
                        wpfHelper.ShowMessage("需上传大小为25*25的小图标");
                    }
                }
            }
            e.Handled = true;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            busyIndicator.BusyContent = "正在保存数据,请稍后...";
            busyIndicator.IsBusy = true;

            // Every control is read here on the UI thread, because the worker lambda below must
            // not touch them. These copies are what gets saved.
            string albumTagName = tbAlbumTagName.Text;
            string albumTagID = tbAlbumTagID.Text;
            string albumTagIamgeFilePath = tbAlbumImageFilePath.Text;
            bool? albumTagHidden = this.cbAlbumHidden.IsChecked;

            string seriesTagName = tbSeriesTagName.Text;
            string seriesTagID = tbSeriesTagID.Text;
            string seriesTagIamgeFilePath = tbSeriesImageFilePath.Text;
            bool? seriesTagHidden = this.cbSeriesHidden.IsChecked;

            string activityTagName = tbActivityTagName.Text;
            string activityTagID = tbActivityTagID.Text;
            string activityTagIamgeFilePath = tbActivityImageFilePath.Text;
            bool? activityHidden = this.cbActivityHidden.IsChecked;

            // Saves album, then activity, then series, one after another on the worker thread. A
            // group is sent only when its name or chosen image path is non-empty, so a group where
            // only the hidden box changed is not sent.
            ThreadPoolHelper.QueueUserWorkItem((UCTagManager ts) =>
            {
                bool result = false;
                // Collects the text for each group that failed. If it is still empty at the end,
                // every attempted save succeeded or none was attempted.
                string failMsg = "";

                //如果样照标签名称或图片被填写上了
                if (!string.IsNullOrEmpty(albumTagName) || !string.IsNullOrEmpty(albumTagIamgeFilePath))
                {
                    // Status text is set through Invoke so it shows while the worker blocks on the
                    // request.
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.BusyContent = "正在保存样照标签,请稍后...";
                        ts.busyIndicator.IsBusy = true;
                    }));

                    // An empty ID creates the album tag and a filled one updates it; see SaveTag.
                    result = SaveTag(albumTagName, albumTagIamgeFilePath, albumTagID, albumTagHidden, "album");
                    if (!result)
                    {
                        failMsg += "样照数据保存失败。";
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.BusyContent = "样照数据保存失败。";
                            ts.busyIndicator.IsBusy = true;
                        }));
                    }
                    else
                    {
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.BusyContent = "样照数据保存成功。";
                            ts.busyIndicator.IsBusy = true;
                        }));
                    }
                }

                //标签名称或标签图片被填写上了
                if (!string.IsNullOrEmpty(activityTagIamgeFilePath) || !string.IsNullOrEmpty(activityTagName))
                {
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.BusyContent = "正在保存活动标签,请稍后...";
                        ts.busyIndicator.IsBusy = true;
                    }));
                    result = SaveTag(activityTagName, activityTagIamgeFilePath, activityTagID, activityHidden, "activity");
                    if (!result)
                    {
                        failMsg += "活动数据保存失败。";
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.BusyContent = "活动数据保存失败。";
                            ts.busyIndicator.IsBusy = true;
                        }));
                    }
                    else
                    {
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.BusyContent = "活动数据保存成功。";
                            ts.busyIndicator.IsBusy = true;
                        }));
                    }
                }
                //标签名称或标签图片被填写上了
                if (!string.IsNullOrEmpty(seriesTagIamgeFilePath) || !string.IsNullOrEmpty(seriesTagName))
                {
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        busyIndicator.BusyContent = "正在保存套系标签,请稍后...";
                        busyIndicator.IsBusy = true;
                    }));

                    result = SaveTag(seriesTagName, seriesTagIamgeFilePath, seriesTagID, seriesTagHidden, "series");
                    if (!result)
                    {
                        failMsg += "套系数据保存失败。";
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.BusyContent = "套系数据保存失败。";
                            ts.busyIndicator.IsBusy = true;
                        }));
                    }
                    else
                    {
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.BusyContent = "套系数据保存成功。";
                            ts.busyIndicator.IsBusy = true;
                        }));
                    }
                }

                // After all groups, one message reports either completion or the joined failure
                // texts; if album and series both fail, their two messages are concatenated. The
                // tags are then reloaded, so new IDs reach the ID boxes and the next save updates
                // rather than creates.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    wpfHelper.ShowMessage(string.IsNullOrEmpty(failMsg) ? "操作完成" : failMsg);
                    ts.busyIndicator.IsBusy = false;
                    _initData();
                }));
            }, this);
            e.Handled = true;
        }

        /// <summary>
        /// Builds one request for a tag. The name is added only if non-empty, the type is always
        /// sent in lower case, the image file is attached only if a path was chosen, and hidden is
        /// always sent. An empty _id posts a new tag under the current shop, and any other value
        /// puts to that tag's own path. Returns whether the response reports success. Runs on the
        /// worker thread and touches no controls.
        /// </summary>
        private bool SaveTag(string name, string filePath, string _id, bool? hidden, string type)
        {
            var request = PelraVioRemote.GetWeiShopManageRestRequest();
            if (!string.IsNullOrEmpty(name))
            {
                request.AddParameter("name", name);
            }
            request.AddParameter("type", type.ToLower());
            if (!string.IsNullOrEmpty(filePath))
            {
                request.AddFile("file", filePath);
            }
            // An unchecked box and a null value both send "false", and a checked box sends "true":
            // ToLower turns bool's "False" or "True" into lower case.
            request.AddParameter("hidden", (hidden == null ? false : hidden).ToString().ToLower());

            bool result = false;

            if (string.IsNullOrEmpty(_id))
            {
                request.AddUrlSegment("shop_id", wpfHelper.Passport._id);

                var r = request.POST("/shop/{shop_id}/tag");

                if (r.success)
                    result = true;

            }
            else
            {
                request.AddUrlSegment("tag_id", _id);

                var r = request.PUT("/tag/{tag_id}");

                if (r.success)
                    result = true;
            }

            return result;
        }

        /// <summary>
        /// Closes the host window with false as its result and sends nothing.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            wpfHelper.CloseOwnerForm(false);
            e.Handled = true;
        }
    }
}
