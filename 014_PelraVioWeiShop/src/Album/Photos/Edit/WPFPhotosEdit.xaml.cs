/*
 * Edits or creates one album photo in a modal dialog. With a null photo the control is in create
 * mode: shortly after loading it opens a file picker, and the picked file's path and pixel size
 * become an MPhoto. That MPhoto is shown as a thumbnail and kept in PhotoImage.Tag, and cancelling
 * the picker closes the dialog. With an existing photo the control is in edit mode: its thumbnail
 * comes from disk or the resource server, and only its description is sent back. Saving POSTs the
 * file with its size in create mode or PUTs the description in edit mode, and success closes the
 * owner window with true.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Drawing;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Drawing.Image;
using Size = System.Drawing.Size;

namespace PelraVio.WeiShop.Album.Photos.Edit
{
    /// <summary>
    /// WPFPhotosEdit.xaml 的交互逻辑
    /// </summary>
    public partial class WPFPhotosEdit : KWPFUserControl
    {
        /// <summary>
        /// null for a new photo. In edit mode it supplies the photo id and serves as the data
        /// context.
        /// </summary>
        private MPhoto photo;
        /// <summary>
        /// Fills the album_id segment of both save URLs.
        /// </summary>
        private string albumId;

        public WPFPhotosEdit(string albumId, MPhoto photo = null)
        {
            InitializeComponent();
            this.photo = photo;
            this.albumId = albumId;
            this.Loaded += new RoutedEventHandler(WPFPhotosEdit_Loaded);
        }

        /// <summary>
        /// 控件加载完毕事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WPFPhotosEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // EditMode is set only here, once the control has loaded.
            if (photo == null)
            {
                this.EditMode = PopMode.CREATE;
                _InitCreate();
                _StartShowAddPhotoDialogTimer();
            }
            else
            {
                this.EditMode = PopMode.EDIT;
                _InitEdit();
            }
        }

        /// <summary>
        /// 开启显示添加图片对话框timer
        /// </summary>
        private void _StartShowAddPhotoDialogTimer()
        {
            // A WinForms timer ticks on the UI thread, so the tick handler can open the dialog
            // directly. The first tick after 500 ms stops the timer, so the picker opens once.
            System.Windows.Forms.Timer timerShowAddPhotoDialog = new System.Windows.Forms.Timer();
            timerShowAddPhotoDialog.Tick += new EventHandler(timer_Tick);
            timerShowAddPhotoDialog.Interval = 500;
            timerShowAddPhotoDialog.Start();
        }

        /// <summary>
        /// timer启动函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Forms.Timer).Stop();
            ShowAddPhotoDialog();
        }

        /// <summary>
        /// 初始化创建操作
        /// </summary>
        private void _InitCreate()
        {
            // A blank MPhoto backs the bindings. The picked photo itself lives in PhotoImage.Tag,
            // not in the DataContext.
            this.DataContext = new MPhoto();
        }

        /// <summary>
        /// 初始化编辑操作
        /// </summary>
        private void _InitEdit()
        {
            this.DataContext = photo;
            // If the stored path does not exist on disk, AddPhoto downloads the thumbnail instead.
            AddPhoto(photo);
        }

        /// <summary>
        /// 弹窗模式 create创建 edit编辑
        /// </summary>
        public PopMode EditMode { get; set; }

        /// <summary>
        /// 保存照片信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            // CheckInputs returns an empty string, so this branch is not taken.
            var check = this.CheckInputs();
            if (!string.IsNullOrEmpty(check))
            {
                SoftEnv.Logger.Debug("照片信息输入验证失败,提示信息：" + check + ".");
                this.wpfHelper.ShowMessage(check);
                return;
            }
            // The photo to save is the one AddPhoto stored in the Tag. Without a path, nothing is
            // sent.
            MPhoto mp = this.PhotoImage.Tag as MPhoto;
            if (mp == null || string.IsNullOrEmpty(mp.path))
            {
                SoftEnv.Logger.Debug("你未选择图片");
                this.wpfHelper.ShowMessage(check);
                return;
            }
            var request = PelraVioRemote.GetWeiShopManageRestRequest();
            if (this.EditMode == PopMode.EDIT)
            {
                // Edit mode sends only the description; the image and its size are left as they
                // are.
                request.AddUrlSegment("album_id", albumId);
                request.AddUrlSegment("photo_id", photo._id);
                request.AddParameter("description", this.tbDescription.Text);
                var result = request.PUT<MAlbum>("/album/{album_id}/photo/{photo_id}");
                if (result.success == true)
                {
                    SoftEnv.Logger.Info("修改照片成功");
                    this.wpfHelper.ShowMessage("修改照片完成");
                    // true tells the owner window the photo was changed.
                    this.wpfHelper.CloseOwnerForm(true);
                    return;
                }
                else
                {
                    SoftEnv.Logger.Info("修改照片信息失败" + result.msg);
                    this.wpfHelper.ShowMessage("修改照片失败" + result.msg);
                    return;
                }
            }
            else
            {
                request.AddUrlSegment("album_id", albumId);
                request.AddParameter("description", tbDescription.Text);
                // Create mode uploads the file under the field name file, together with the width
                // and height read when it was picked.
                request.AddParameter("width", mp.width);
                request.AddParameter("height", mp.height);
                request.AddFile("file", mp.path);
                var result = request.POST<MAlbum>("/album/{album_id}/photo");
                if (result.success == true)
                {
                    SoftEnv.Logger.Info("保存成功");
                    this.wpfHelper.ShowMessage("保存成功");
                    // true tells the owner window a photo was added.
                    this.wpfHelper.CloseOwnerForm(true);
                    return;
                }
                else
                {
                    SoftEnv.Logger.Info("保存失败：" + result.msg);
                    this.wpfHelper.ShowMessage("保存失败" + result.msg);
                    return;
                }
            }
        }

        /// <summary>
        /// 验证输入
        /// </summary>
        /// <returns></returns>
        private string CheckInputs()
        {
            return "";
        }

        /// <summary>
        /// 展示添加图片
        /// </summary>
        private void ShowAddPhotoDialog()
        {
            // Only one .jpg, .png or .jpeg file can be picked.
            using (OpenFileDialog dig = new OpenFileDialog())
            {
                dig.DefaultExt = "jpg";
                dig.Title = @"选择图片";
                dig.Filter = "图片文件 (*.jpg;*.png;*.jpeg)|*.jpg;*.png;*.jpeg";
                dig.Multiselect = false;
                if (dig.ShowDialog() == DialogResult.OK)
                {
                    var m = new MPhoto();
                    // The image is opened only to read its size and is disposed right away,
                    // releasing its hold on the file.
                    using (Image image = Image.FromFile(dig.FileName))
                    {
                        m = new MPhoto
                        {
                            path = dig.FileName,
                            width = image.Width,
                            height = image.Height
                        };
                    }
                    AddPhoto(m);
                }
                else
                {
                    // Cancelling the picker closes the whole dialog with false, since a new photo
                    // cannot be saved without a file.
                    this.wpfHelper.CloseOwnerForm(false);
                }
            }
        }

        /// <summary>
        /// 增加图片
        /// </summary>
        /// <param name="mp"></param>
        private void AddPhoto(MPhoto mp)
        {
            // Tag keeps the MPhoto that save_Click sends.
            PhotoImage.Tag = mp;
            // A path that exists on disk is a picked local file. Any other path is treated as a
            // server path and fetched at width 400.
            if (File.Exists(mp.path))
            {
                PhotoImage.Source = CreateBitmapSource(mp, 400, 400);
            }
            else
            {
                PhotoImage.Source = ImageDown(mp.path, 400);
            }
        }

        /// <summary>
        /// 统一处理缩略图
        /// </summary>
        /// <param name="p"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Builds a thumbnail from the local file and overwrites p.width and p.height with the
        /// file's real pixel size.
        /// </summary>
        private BitmapSource CreateBitmapSource(MPhoto p, int width, int height)
        {
            Image image = Image.FromFile(p.path);
            p.width = image.Width;
            p.height = image.Height;
            // The target size comes from ImageHelper.GetThumbnailSize with a width by height
            // bound, here 400 by 400.
            Size newsize = ImageHelper.GetThumbnailSize(image.Size, new Size(width, height));
            using (Bitmap bitmap = new Bitmap(newsize.Width, newsize.Height))
            {
                using (Graphics mygraphics = Graphics.FromImage(bitmap))
                {
                    mygraphics.DrawImage(image, 0, 0, newsize.Width, newsize.Height);
                }
                // GetHbitmap creates a GDI bitmap that the garbage collector does not free. The
                // finally deletes it after WPF has built its own BitmapSource from it.
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                                                                                          IntPtr.Zero,
                                                                                          System.Windows.Int32Rect.Empty,
                                                                                          BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }

        /// <summary>
        /// 加载缩略图
        /// </summary>
        /// <param name="path"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private ImageSource ImageDown(string path, int width)
        {
            BitmapImage bi = null;
            try
            {
                WebClient wc = new WebClient();
                // The URL is the resource base, the path, a slash and the width, so path /a/b.jpg
                // with width 400 ends in /a/b.jpg/400.
                MemoryStream ms = new MemoryStream(wc.DownloadData(SoftEnv.WeiShopManageResourceURL + path + "/" + width));
                // The BitmapImage is built on the control's dispatcher, so it belongs to the UI
                // thread that shows it.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = ms;
                    bi.EndInit();
                }));
            }
            catch (Exception ex)
            {
                // A failed download is logged and null is returned, so the image shows nothing.
                SoftEnv.Logger.Fatal(ex.Message);
            }
            return bi;
        }

        /// <summary>
        /// 取消按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without passing a result, unlike save and the cancelled picker.
            this.wpfHelper.CloseOwnerForm();
        }
    }
}
