/*
 * Manages the photos of one album. It loads the album's photo list from the shop REST service into
 * a picture list view, and it uploads photos picked in a file dialog or dragged in from the OS. It
 * also deletes the selected photos and opens an editor for a single one. Uploads and deletions run
 * on thread-pool workers, which send progress updates and list reloads back through the Dispatcher
 * while the busy indicator is shown. Every request builds its URL from mAlbum._id, so the album
 * must be set before the first Loaded event.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WeiShop.Album.Photos.Edit;
using PelraVio.WPFControls;
using Mivinex;
using Mivinex.Drawing;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.WPFCommon;
using Microsoft.Windows.Controls;
using Forms = System.Windows.Forms;

namespace PelraVio.WeiShop.Album.Photos
{
    /// <summary>
    /// UCPhotoList.xaml 的交互逻辑
    /// </summary>
    public partial class UCPhotoList : KWPFUserControl
    {
        /// <summary>
        /// The album whose photos are listed. Its _id fills the album_id segment of every GET, POST
        /// and DELETE in this control.
        /// </summary>
        public MAlbum mAlbum;
        public UCPhotoList(MAlbum mAlbum = null)
        {
            InitializeComponent();
            this.mAlbum = mAlbum;
            Loaded += UCPhotoList_Loaded;
        }

        /// <summary>
        /// Setup runs on the first Loaded only: the control is loaded again each time its tab is
        /// shown, and the handlers must be attached once.
        /// </summary>
        private void UCPhotoList_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= UCPhotoList_Loaded;
            _initListPhotosConfig();
            _InitDragFromOS();
            // This first load is a synchronous GET on the UI thread, unlike the uploads and
            // deletes, which are queued to worker threads.
            _initListData();
        }

        private void _InitDragFromOS()
        {
            lvPhotos.PictureDragingFromOS += delegate(object sender, PictureListView.PictureDragingFromOSEventArgs e)
            {

                // Files dropped from the OS are marked cancelled on the event and sent down the
                // same compress-and-upload path as the Add button.
                e.Cancel = true;
                AddPhotos(e.Files);

            };
        }

        private void AddPhotos(MPhoto mp)
        {
            // Wraps one photo in an array so it can use the batch upload, which queues its own
            // worker.
            MPhoto[] mps = new MPhoto[] { mp };
            AddPhotos(mps);
        }

        private void AddPhotos(MPhoto[] mps)
        {
            if (mps != null && mps.Length > 0)
            {
                // Runs on a pool thread and posts each photo separately as a multipart file with
                // its width and height. It counts successes and failures, and failReason keeps
                // only the message of the last failure.
                Action<UCPhotoList, MPhoto[]> action = delegate(UCPhotoList ts, MPhoto[] tmps)
                {

                    int success = 0;
                    int failure = 0;
                    string failReason = "";
                    for (var i = 0; i < tmps.Count(); i++)
                    {
                        var mp = tmps[i];
                        var restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                        restRequest.AddUrlSegment("album_id", mAlbum._id);
                        restRequest.AddParameter("width", mp.width);
                        restRequest.AddParameter("height", mp.height);
                        restRequest.AddFile("file", mp.path);
                        var result = restRequest.POST<MAlbum>("/album/{album_id}/photo");
                        if (result.success)
                        {
                            success++;
                            SoftEnv.Logger.Info("保存成功");
                        }
                        else
                        {
                            failure++;
                            failReason = result.msg;
                            SoftEnv.Logger.Error("保存失败：" + result.msg);
                        }

                    }

                    string message = "";
                    // Any failure in the batch shows the message and skips the reload, so the list
                    // is refreshed only when every photo in the batch was accepted.
                    if (failure > 0)
                    {
                        message = "上传失败,失败原因" + failReason;
                        ts.wpfHelper.ShowMessage(message);
                        return;
                    }
                    ts.Dispatcher.Invoke(delegate
                    {
                        _initListData();
                    });
                };
                ThreadPoolHelper.QueueUserWorkItem(action, this, mps);
            }

        }


        public void AddPhotos(string[] p)
        {
            // The busy indicator is shown before queuing. The worker hides it after the last file,
            // or earlier if compressing a file throws.
            this.busyIndicator.DataContext = new MBusyIndicator { value = 0, content = "正在添加照片，请稍后." };
            this.busyIndicator.IsBusy = true;
            Action<UCPhotoList, string[]> action = delegate(UCPhotoList ts, string[] pfs)
            {
                MPhoto mPhoto = new MPhoto();
                string filepath = "";
                // 获取所选文件的路径

                for (var i = 0; i < p.Length; i++)
                {
                    // The temporary target keeps the source file's extension after the generated
                    // name, e.g. a .png source gives a .png thumbnail.
                    filepath = GetTHUMName(i) + System.IO.Path.GetExtension(pfs[i]); ;
                    try
                    {
                        try
                        {
                            // Writes a copy scaled to fit within 2048x2048, with rotation applied,
                            // to the temp path. If this throws, the error is shown, the indicator
                            // is hidden and the whole worker returns, so the remaining files are
                            // not processed.
                            ImageHelper.ThumbnailAndRotateImageAndNoReturn(pfs[i], 2048, 2048, filepath);
                        }
                        catch (Exception ex)
                        {
                            SoftEnv.Logger.Fatal("压缩样照照片并保存时出错。", ex);
                            ts.Dispatcher.Invoke(delegate
                            {
                                ts.wpfHelper.ShowMessage(ex.Message);
                                ts.busyIndicator.IsBusy = false;
                            });
                            return;
                        }
                        mPhoto = new MPhoto { path = filepath };

                    }
                    //旋转图片发生错误，取原图
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Fatal("旋转图片发生错误", ex);
                        mPhoto = new MPhoto { path = p[i] };
                        continue;
                    }

                    // Dispatcher.Invoke blocks until the delegate finishes, so the i and mPhoto it
                    // reads are those of the current pass. With 3 files, the integer progress goes
                    // 33, 66 and then 100.
                    ts.Dispatcher.Invoke(delegate
                        {
                            this.busyIndicator.DataContext = new MBusyIndicator { value = Convert.ToInt32((i + 1) * 100 / pfs.Count()), content = "正在添加第" + (i + 1) + "张照片/共" + pfs.Count() + "张" };
                            // Each compressed photo goes to the single-photo overload, which
                            // queues another worker. The upload therefore runs alongside the
                            // compression of the next file.
                            ts.AddPhotos(mPhoto);
                        });

                    System.Threading.Thread.Sleep(100);

                }
                // Hides the indicator and reloads once compression is done. The queued uploads may
                // still be in progress, and each one reloads again on its own success.
                ts.Dispatcher.Invoke(delegate
                        {
                            this.busyIndicator.IsBusy = false;
                            _initListData();

                        });
            };
            ThreadPoolHelper.QueueUserWorkItem(action, this, p);
        }

        /// <summary>
        /// The name is the temp directory plus a timestamp down to the second plus the file's
        /// index, so files in one batch that are processed within the same second still get
        /// distinct names.
        /// </summary>
        private string GetTHUMName(int i)
        {
            return SoftEnv.BaseDirectory + SoftEnv.TEMPDirectory + DateTime.Now.ToString("yyyyMMddhhmmss") + i;
        }


        #region private

        /// <summary>
        /// Wires the list: the image base URL, the selection callback and double-click editing.
        /// Dragging and sorting inside the list are turned off.
        /// </summary>
        private void _initListPhotosConfig()
        {
            this.lvPhotos.PictureResourceUrl = SoftEnv.WeiShopManageResourceURL; //地址
            this.lvPhotos.action += Action;
            this.lvPhotos.ItemDoubleClick += EditPhotoAction;
            this.lvPhotos.AllowDropList = false;
            this.lvPhotos.AllowSort = false;
        }

        void EditPhotoAction(object arg1, MouseButtonEventArgs arg2)
        {
            EditPhoto();
        }

        /// <summary>
        /// Attached to lvPhotos.action in _initListPhotosConfig. It refreshes the Delete button
        /// state and the description panel together.
        /// </summary>
        public void Action()
        {
            resetButton();
            _ShowSelectedItemDescription();
        }
        #region 一级
        /// <summary>
        /// Delete is enabled for one or more selected items and disabled when nothing is selected.
        /// </summary>
        private void resetButton()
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


        /// <summary>
        /// A description is shown only when exactly one item is selected. It is read from the
        /// MPhoto kept in the item's Tag. Zero or several selections clear the panel.
        /// </summary>
        private void _ShowSelectedItemDescription()
        {
            if (this.lvPhotos.SelectedItems.Count == 1)
            {
                PictureListView.PictureItem item = this.lvPhotos.SelectedItems.OfType<PictureListView.PictureItem>().ToArray()[0];
                if (item == null)
                {
                    return;
                }

                MPhoto mphoto = item.Tag as MPhoto;

                this.SetTbDecValue(mphoto.description);
            }
            else
            {
                this.SetTbDecValue("");
            }
        }

        /// <summary>
        /// A null or empty value collapses the box and zeroes its margin so it takes no space.
        /// Otherwise the text also goes into a tooltip 500 wide, and the margin is restored to 7.
        /// </summary>
        private void SetTbDecValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                this.tbDes.Text = "";
                this.tbDes.Visibility = Visibility.Collapsed;
                this.tbDes.Margin = new Thickness(0);
                return;
            }
            this.tbDes.Text = value;
            this.tbDes.ToolTip = new ToolTip
            {
                Content = value,
                Width = 500
            };
            this.tbDes.Visibility = Visibility.Visible;
            this.tbDes.Margin = new Thickness(7);
        }


        /// <summary>
        /// Fetches the album's photos synchronously on the calling thread. If the request fails or
        /// returns no data, the current items stay as they are.
        /// </summary>
        private void _initListData()
        {
            var restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
            restRequest.AddUrlSegment("album_id", mAlbum._id);
            var retData = restRequest.GET<MPhoto[]>("/album/{album_id}/photo");
            if (retData.success && retData.data != null)
            {
                _initPhotosListData(retData.data);
            }
        }

        private void _initPhotosListData(MPhoto[] mPhotos)
        {
            // Replaces the whole item collection, sorted by _id descending, with each photo
            // converted through _GetPictureItem.
            this.lvPhotos.PictureItems = this.lvPhotos.CreatePictureItemCollection(mPhotos.OrderByDescending(p => p._id).Select(p => this._GetPictureItem(p)).ToArray());
        }

        /// <summary>
        /// 转换Mapum
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private PictureListView.PictureItem _GetPictureItem(MPhoto p)
        {

            // A local path of the form BaseDirectory\album\{album id}\{photo id}.jpg is passed as
            // both of the first two arguments, and the server path p.path as the third.
            string savepath = SoftEnv.BaseDirectory + "album\\" + mAlbum._id + "\\" + p._id + ".jpg";
            return new PictureListView.PictureItem(savepath, savepath,
                        p.path, "", true)
            {
                Tag = p
            };
        }
        #endregion 一级
        #endregion private

        private void btReturn_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the previous page through the registered shop main control.
            WPFHelper._RegisteredWeiShopMainUserControl.BackPageControl();
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            // Multiple jpg, jpeg or png files can be chosen. The chosen paths go to the string[]
            // overload of AddPhotos, and the dialog is disposed by the using block.
            using (Forms.OpenFileDialog dialog = new Forms.OpenFileDialog())
            {
                dialog.DefaultExt = "jpg";
                dialog.Title = "选择图片";
                dialog.Filter = "图片文件 (*.jpg;*.png;*.jpeg)|*.jpg;*.png;*.jpeg";
                dialog.Multiselect = true;
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    this.AddPhotos(dialog.FileNames);

                }
            }
            e.Handled = true;
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSeletedPhotos();
            e.Handled = true;
        }

        /// <summary>
        /// Requires at least one selected item and a confirmation that states the count. The
        /// selected items are copied into an array before queuing, so the worker does not depend on
        /// the live selection.
        /// </summary>
        private void DeleteSeletedPhotos()
        {
            if (this.lvPhotos.SelectedItems.Count == 0)
            {
                this.wpfHelper.ShowMessage("请选择要删除的照片");
                return;
            }
            if (!this.wpfHelper.ShowConfirm(string.Format("此操作不可逆,确定删除这{0}个照片吗？", this.lvPhotos.SelectedItems.Count)))
            {

                return;
            }
            var array = this.lvPhotos.SelectedItems.OfType<PictureListView.PictureItem>().ToArray<PictureListView.PictureItem>();

            this.busyIndicator.DataContext = new MBusyIndicator { value = 0, content = "正在删除照片，请稍后." };
            this.busyIndicator.IsBusy = true;
            Action<UCPhotoList, PictureListView.PictureItem[]> action = delegate(UCPhotoList ts, PictureListView.PictureItem[] its)
            {
                try
                {
                    if (its == null)
                    {
                        SoftEnv.Logger.Error("未找到要删除的图片！at UCPhotoList.xaml.cs ,action：DeleteSeletedPhotos");
                        return;
                    }

                    var count = 0;
                    for (var i = 0; i < its.Length; i++)
                    {
                        // The progress update runs synchronously before each delete, so it shows
                        // the current index. With 4 items the value goes 25, 50, 75 and then 100.
                        ts.Dispatcher.Invoke(delegate
                        {
                            this.busyIndicator.DataContext = new MBusyIndicator { value = Convert.ToInt32((i + 1) * 100 / its.Count()), content = "正在删除第" + (i + 1) + "张照片/共" + its.Count() + "张" };
                        });


                        PictureListView.PictureItem item = its[i];
                        try
                        {
                            MPhoto mphoto = item.Tag as MPhoto;

                            // A false result from the service adds to count. An exception while
                            // reading the photo or deleting it is only logged and does not add to
                            // count.
                            if (!DeletePhotoById(mphoto._id))
                            {
                                count++;
                                //删除失败
                            }
                        }
                        catch (Exception ex)
                        {
                            SoftEnv.Logger.Fatal("或者要删除的照片id时发生错误", ex);
                        }

                    }

                    // If count is above zero, the indicator is hidden and the number of failures
                    // is reported without a reload. Otherwise the list is reloaded.
                    ts.Dispatcher.Invoke(delegate
                    {
                        this.busyIndicator.IsBusy = false;
                        if (count > 0)
                        {
                            this.wpfHelper.ShowMessage(count + "个照片删除失败");
                            return;
                        }
                        _initListData();
                    });
                }
                catch (Exception ex)
                {

                    SoftEnv.Logger.Error("删除图片发生错误！", ex);
                }

            };
            ThreadPoolHelper.QueueUserWorkItem(action, this, array);
        }

        /// <summary>
        /// Sends a DELETE to the photo's URL within the current album and returns the service's
        /// success flag, logging either outcome with the photo id.
        /// </summary>
        private bool DeletePhotoById(string pid)
        {
            var restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
            restRequest.AddUrlSegment("photo_id", pid);
            restRequest.AddUrlSegment("album_id", mAlbum._id);
            var result = restRequest.DELETE<MAlbum[]>("/album/{album_id}/photo/{photo_id}");
            if (result.success)
            {
                SoftEnv.Logger.Info("删除图片" + pid + "成功");
                return true;
            }
            else
            {
                SoftEnv.Logger.Info("删除图片" + pid + "失败");
                return false;
            }
        }

        /// <summary>
        /// Editing needs exactly one selected item. Zero or several selections get a message and
        /// return.
        /// </summary>
        public void EditPhoto()
        {
            if (this.lvPhotos.SelectedItems.Count == 0)
            {
                this.wpfHelper.ShowMessage("请选择要编辑的照片");
                return;
            }
            if (this.lvPhotos.SelectedItems.Count > 1)
            {
                this.wpfHelper.ShowMessage("只能选择一个照片进行编辑");
                return;
            }
            PictureListView.PictureItem item = this.lvPhotos.SelectedItems.OfType<PictureListView.PictureItem>().ToArray()[0];
            if (item == null)
            {
                return;
            }

            MPhoto mphp = item.Tag as MPhoto;
            WPFPhotosEdit oDom = new WPFPhotosEdit(this.mAlbum._id, mphp);
            // Opens the editor as a modal window owned by the first application window. The list
            // is reloaded only when the dialog returns true.
            var isOK = this.wpfHelper.ShowDModalWindow("编辑照片", oDom, Application.Current.Windows[0]);
            if (isOK == true)
            {
                _initListData();
            }
        }
        private void btEdit_Click(object sender, RoutedEventArgs e)
        {
            EditPhoto();
            e.Handled = true;
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the list on demand with the same synchronous GET used on first load.
            _initListData();
        }
    }
}
