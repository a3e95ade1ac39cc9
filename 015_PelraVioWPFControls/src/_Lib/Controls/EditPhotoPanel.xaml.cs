/*
 * Lets a user collect up to five photos in a panel, mixing photos already on the server with newly
 * picked local files, and reports which photos are new and which were removed. Each photo becomes
 * a small Grid whose Tag holds its MPhoto, and the lists are rebuilt from those Tags: an MPhoto
 * with an _id counts as a server photo, one without an _id counts as new. AddPhotos is the one
 * path into the panel, and it records server photos in ServerPhotos so delPhotos can later compare
 * them with what is still shown. Server images are fetched over HTTP and can be cached to disk,
 * while local images are scaled to a thumbnail in memory.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib.Helper;
using Mivinex.Drawing;
using Mivinex.Net.Restful;
using Mivinex.Threading;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelraVio.WPFControls._Lib.Controls {
    /// <summary>
    /// EditPhotoPanel.xaml 的交互逻辑
    /// </summary>
    public partial class EditPhotoPanel : PelraVio.WPFControls._Lib.WPFCommon.KWPFUserControl {
        #region 字段
        /// <summary>
        /// Upper bound checked before the picker opens and again for each photo added, so AddPhotos
        /// never grows the panel past this count.
        /// </summary>
        public const int PHOTOCOUNT = 5;//最多图片数
        /// <summary>
        /// While this is Size.Empty no dimension check is made; once it is set, each picked file
        /// must match its width and height exactly.
        /// </summary>
        private System.Windows.Size absolutelyPixel = System.Windows.Size.Empty;//设置图片绝对像素
        /// <summary>
        /// Folder, relative to SoftEnv.BaseDirectory, where server images are cached as
        /// &lt;_id&gt;.jpg; when it is null or empty, server images are downloaded each time and
        /// not stored.
        /// </summary>
        public String SaveDerectory;//线程下载保存文件夹
        /// <summary>
        /// Width segment appended to the resource URL for server images, and the bounding box for
        /// local thumbnails.
        /// </summary>
        public int ImageWidth = 100;
        #endregion
        #region 属性
        /// <summary>
        /// 图片绝对像素
        /// </summary>
        public System.Windows.Size AbsolutelyPixel {
            get { return absolutelyPixel; }
            set { absolutelyPixel = value; }
        }
        /// <summary>
        /// Counts every panel child, so it includes both server photos and new photos.
        /// </summary>
        public int PhotoCount { get { return photoPanel.Children.Count; } }
        /// <summary>
        /// AddPhotos fills this with every photo that has an _id, and only ClearPhotosData resets
        /// it, so removing a tile does not remove the photo from this list.
        /// </summary>
        public List<MPhoto> ServerPhotos = new List<MPhoto>();//服务器群聊大图
        #endregion
        #region Init
        public EditPhotoPanel() {
            InitializeComponent();
            InitThemes();
        }

        
        private void InitThemes() {
           
         
        }

        #endregion
        #region 对外方法属性
       
        private List<MPhoto> _oldPhotos = new List<MPhoto>();
        private List<MPhoto> _newPhotos = new List<MPhoto>();
        /// <summary>
        /// 老图片
        /// </summary>
        private List<MPhoto> OldPhotos { get { return _GetOldPhotos(); } }

        /// <summary>
        /// 获得老图片
        /// </summary>
        /// <returns></returns>
        private List<MPhoto> _GetOldPhotos() {
            // Rebuilt from the tiles on every call; the walk runs from the last child to the
            // first, so the list comes out in reverse panel order.
            _oldPhotos = new List<MPhoto>();
            for (int i = photoPanel.Children.Count - 1; i >= 0; i--) {
                Grid grid = photoPanel.Children[i] as Grid;
                if (grid.Tag != null) {
                    MPhoto p = grid.Tag as MPhoto;
                    if (p._id != null) {
                        _oldPhotos.Add(p);
                    }
                }
            }
            return _oldPhotos;
        }


        /// <summary>
        /// 获得新图片
        /// </summary>
        /// <returns></returns>
        private List<MPhoto> _GetNewPhotos() {
            // Same reverse walk as _GetOldPhotos, but it keeps the opposite case: tiles whose
            // MPhoto has no _id.
            _newPhotos = new List<MPhoto>();
            for (int i = photoPanel.Children.Count - 1; i >= 0; i--) {
                Grid grid = photoPanel.Children[i] as Grid;
                if (grid.Tag != null) {
                    MPhoto p = grid.Tag as MPhoto;
                    if (p._id == null) {
                        _newPhotos.Add(p);
                    }
                }
            }
            return _newPhotos;
        }
        
        /// <summary>
        /// 新图片
        /// </summary>
        public List<MPhoto> NewPhotos { get { return _GetNewPhotos(); } }
        /// <summary>
        /// 被删除的图片
        /// </summary>
        public IEnumerable<MPhoto> delPhotos {
            get {
                // Returns the server photos that are no longer on any tile, matched by MPhoto
                // equality; for example, three loaded server photos with one tile deleted yield
                // that one photo.
                return ServerPhotos.Except(OldPhotos);
            }
        }
        /// <summary>
        /// 清除Panel，重新添加新数据
        /// </summary>
        public void ClearPhotosData() {
            // Resets the panel and all the lists together so a later delPhotos does not report
            // photos from the previous data set.
            photoPanel.Children.Clear();
            ServerPhotos = new List<MPhoto>();
            _newPhotos = new List<MPhoto>();
            _oldPhotos = new List<MPhoto>();

        }
        /// <summary>
        /// 添加照片
        /// </summary>
        /// <param name="p"></param>
        /// <param name="isInsert">是否Insert到Panel最前</param>
        public void AddPhotos(string[] p, bool isInsert = false) {
            // One slot per input path; each slot gets either a copy bounded to 2048 in the temp
            // folder or, if processing throws, the original path.
            MPhoto[] photos = new MPhoto[p.Length];
            for (int i = 0; i < p.Length; i++) {
                // The temp name is a timestamp plus the index, so files in one batch get distinct
                // names; the original extension is kept.
                String filename = GetTHUMName(i) + Path.GetExtension(p[i]);
                try {
                    // A size mismatch shows a message and stops the loop, so files after the first
                    // wrong-sized one are not processed.
                    if (this.AbsolutelyPixel != System.Windows.Size.Empty) {
                        using (System.Drawing.Image img = System.Drawing.Image.FromFile(p[i])) {
                            if (this.AbsolutelyPixel.Width != img.Width || this.AbsolutelyPixel.Height != img.Height) {
                                MessageBox.Show("图片:" + p[i] + " 尺寸不符合规定");
                                break;
                            }
                        }
                    }

                    // The copy is written under filename, and that copy, not the source file,
                    // becomes the photo's file_path.
                    using (System.Drawing.Image image = Mivinex.Drawing.ImageHelper.ThumbnailAndRotateImage(p[i], 2048, 2048, filename)) {
                        photos[i] = new PelraVio.SDK.Models.MPhoto() { file_path = filename };
                    }
                } catch (OutOfMemoryException e) {
                    // Each failure is logged, and the photo is still added using its untouched
                    // source file.
                    SoftEnv.Logger.Fatal("图片内存溢出", e);
                    photos[i] = new PelraVio.SDK.Models.MPhoto() { file_path = p[i] };
                } catch (FileNotFoundException e) {
                    SoftEnv.Logger.Fatal("图片没有找到", e);
                    photos[i] = new PelraVio.SDK.Models.MPhoto() { file_path = p[i] };
                } catch (ArgumentException e) {
                    SoftEnv.Logger.Fatal("图片参数错误", e);
                    photos[i] = new PelraVio.SDK.Models.MPhoto() { file_path = p[i] };
                } catch (Exception e) {
                    SoftEnv.Logger.Fatal("旋转图片发生错误", e);
                    photos[i] = new PelraVio.SDK.Models.MPhoto() { file_path = p[i] };
                }
            }
            // All paths go through the MPhoto overload, which applies the five-photo limit and
            // builds the tiles.
            AddPhotos(photos, isInsert);
        }

        private string GetTHUMName(int i) {
            return SoftEnv.BaseDirectory + SoftEnv.TEMPDirectory + DateTime.Now.ToString("yyyyMMddhhmmss") + i;
        }

        /// <summary>
        /// Builds one tile per photo until the panel holds PHOTOCOUNT children, then shows a
        /// message and ignores the rest; any exception ends the batch, and the border is refreshed
        /// in every case.
        /// </summary>
        public void AddPhotos(PelraVio.SDK.Models.MPhoto[] mPhotos, bool isInsert = false) {
            try {
                for (int i = 0; i < mPhotos.Length; i++) {
                    if (photoPanel.Children.Count >= PHOTOCOUNT) {
                        wpfHelper.ShowMessage("最多上传" + PHOTOCOUNT + "张图片");
                        break;
                    }
                    // The Tag carries the MPhoto and is the only link between a tile and the data
                    // that NewPhotos, OldPhotos and delPhotos read back.
                    Grid pGrid = new Grid() {
                        Margin = new Thickness(0, 0, 0, 0),
                        Width = 80,
                        Height = 100,
                        Tag = mPhotos[i]
                    };
                    pGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(80) });
                    pGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20) });
                    System.Windows.Controls.Image image = new System.Windows.Controls.Image() { Width = 70, Height = 70, Name = "photoImage", HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    // An _id marks a photo already on the server: it is recorded in ServerPhotos,
                    // and its image comes from the network or the local cache.
                    if (mPhotos[i]._id != null) {
                        ServerPhotos.Add(mPhotos[i]);
                        if (string.IsNullOrEmpty(SaveDerectory)) {
                            image.Source = ImageDown(mPhotos[i].file_path, ImageWidth);
                        }
                        else {
                            // Cached files are keyed by the server _id; an existing file is used
                            // directly, otherwise ImageDown both shows the image and queues saving
                            // it to this path.
                            String savePath = SoftEnv.BaseDirectory + SaveDerectory + mPhotos[i]._id + ".jpg";
                            if (File.Exists(savePath)) {
                                image.Source = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(savePath);
                            }
                            else {
                                image.Source = ImageDown(mPhotos[i].file_path, ImageWidth, savePath);
                            }
                        }

                    }
                    else {
                        image.Source = CreateBitmapSource(mPhotos[i], ImageWidth, ImageWidth);
                    }
                    pGrid.Children.Add(image);

                    // Named delPhoto so Photo_MouseDown can recognise a click on it through the
                    // event's Source.
                    TextBlock textDel = new TextBlock() { Name = "delPhoto", TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Text = "删除照片", TextDecorations = TextDecorations.Underline, Cursor = Cursors.Hand };
                    Grid.SetRow(textDel, 1);
                    pGrid.Children.Add(textDel);
                    pGrid.MouseDown += Photo_MouseDown;
                    if (isInsert) {
                        // Inserting at index 0 puts each photo at the front, so a batch of picked
                        // files ends up in reverse order of selection.
                        photoPanel.Children.Insert(0, pGrid);

                    }
                    else {
                        photoPanel.Children.Add(pGrid);
                    }


                }
            } catch (Exception e) {
                SoftEnv.Logger.Fatal("创建照片控件出错", e);

            } finally {
                _SetBorder();
            }
        }
        /// <summary>
        /// The panel has no border while it is empty and a one-pixel border once it holds at least
        /// one tile.
        /// </summary>
        private void _SetBorder() {
            if (photoPanel.Children.Count == 0) {
                photoPanelBorder.BorderThickness = new Thickness(0);
                return;
            }
            photoPanelBorder.BorderThickness = new Thickness(1);
        }
        private void Photo_MouseDown(object sender, MouseButtonEventArgs e) {
            // Only a single left-button click acts; the event is marked handled in every case so
            // it does not bubble further.
            if (e.ButtonState == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left && e.ClickCount == 1) {
                Grid grid = sender as Grid;
                FrameworkElement image = e.Source as FrameworkElement;
                // The clicked element's Name decides the action: delPhoto removes the clicked
                // tile, addPhoto opens the picker, and anything else, such as the image, does
                // nothing.
                switch (image.Name) {
                    case "addPhoto":
                        SelectPhotos();
                        _SetBorder();
                        break;
                    case "delPhoto":
                        _delPhoto(grid);
                        _SetBorder();
                        break;
                    default:
                        break;
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// 选择照片
        /// </summary>
        public void SelectPhotos() {
            // The limit is checked before the dialog opens; if more files are picked than the
            // remaining room allows, AddPhotos still adds only up to the limit.
            if (photoPanel.Children.Count >= PHOTOCOUNT) {
                wpfHelper.ShowMessage("最多上传" + PHOTOCOUNT + "张图片");
                return;
            }
            using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog()) {
                fileDialog.DefaultExt = "jpg";
                fileDialog.Title = "选择图片";
                fileDialog.Filter = "图片文件 (*.jpg;*.png;*.jpeg)|*.jpg;*.png;*.jpeg";
                fileDialog.Multiselect = true;

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    AddPhotos(fileDialog.FileNames, true);
                }
            }


        }

#endregion
        #region 私有事件方法
        private void _delPhoto(Grid grid) {
            // Only the tile is removed; ServerPhotos keeps the photo, which is how delPhotos
            // detects it as removed.
            photoPanel.Children.Remove(grid);
        }

        /// <summary>
        /// Native GDI call used to free the handle returned by Bitmap.GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        
        /// <summary>
        /// Loads the local file, stores its full pixel size on the MPhoto, and draws a scaled copy
        /// that fits within width by height for display.
        /// </summary>
        private BitmapSource CreateBitmapSource(MPhoto p, int width, int height) {
            System.Drawing.Image image = System.Drawing.Image.FromFile(p.file_path);
            p.width = image.Width;
            p.height = image.Height;

            System.Drawing.Size thumbnailSize = Mivinex.Drawing.ImageHelper.GetThumbnailSize(image.Size, new System.Drawing.Size(width, height));

            using (Bitmap bitmap = new Bitmap(thumbnailSize.Width, thumbnailSize.Height)) {

                using (Graphics graphics = Graphics.FromImage(bitmap)) {
                    graphics.DrawImage(image,
                                       0,
                                       0,
                                       thumbnailSize.Width,
                                       thumbnailSize.Height);
                }

                // GetHbitmap creates an unmanaged GDI bitmap; the finally block frees it after WPF
                // has copied it into a BitmapSource.
                IntPtr hBitmap = bitmap.GetHbitmap();
                try {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                } finally {
                    DeleteObject(hBitmap);
                }
            }
        }

        /// <summary>
        /// Builds the resource URL from path and width, optionally queues a background save of that
        /// image to savePath, then downloads it again synchronously for display; returns null if
        /// that download fails.
        /// </summary>
        private System.Windows.Media.ImageSource ImageDown(string path, int width, string savePath = "") {
            string imageUrl = SoftEnv.PelraVioManageResourceURL + path + "/" + width;
            if (!string.IsNullOrEmpty(savePath) && !File.Exists(savePath)) {
                // The background job checks again that the file is still missing; if the download
                // fails, it logs the error and retries the same download once.
                ThreadPoolHelper.QueueUserWorkItem((string saPath, string sePath) => {
                    if (!File.Exists(saPath) && sePath != null) {
                        SRestRequest request = new SRestRequest(SoftEnv.PelraVioManageResourceURL);
                        try {
                            request.Download(sePath, saPath);
                        } catch (Exception e) {
                            SoftEnv.Logger.Fatal("下载缩略图失败", e);
                            try {
                                SoftEnv.Logger.Fatal("开始下载原图");
                                request.Download(sePath, saPath);
                            } catch (Exception e1) {
                                SoftEnv.Logger.Fatal("下载原图失败", e1);
                            }

                        }
                    }
                }, savePath, imageUrl);
            }
            BitmapImage bi = null;
            try {
                WebClient wc = new WebClient();
                byte[] imageBytes = wc.DownloadData(imageUrl);
                MemoryStream ms = new MemoryStream(imageBytes);

                // The BitmapImage is created on the control's dispatcher thread so it can be used
                // as the Image source there.
                this.Dispatcher.Invoke(new Action(() => {
                    bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = ms;
                    bi.EndInit();
                }));
            } catch (Exception e) {
                SoftEnv.Logger.Fatal(e.Message);
            }
            // Null on failure, which leaves the tile's image empty.
            return bi;
        }

        #endregion



        private void btAddPhotos_Click(object sender, RoutedEventArgs e) {
            SelectPhotos();
        }
    }
}
