/*
 * Shows the current shop's logo and lets the user replace it with a 200 by 200 PNG. When the
 * control loads, the logo is cached at a local path built from the passport id. Loading uses that
 * file if it exists; otherwise it fetches the shop record on a worker thread and downloads the
 * logo into that path. An upload posts the chosen file to the service and, on success, copies it
 * over the cached path so the follow-up load reads it locally.
 */
using System;
using System.Windows;
using Mivinex.Net.Restful;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using Mivinex.Threading;
using System.IO;
using System.Drawing;
using PelraVio.WPFControls._Lib.Helper;
using System.Windows.Forms;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.Main.Shop.Logo
{
    /// <summary>
    /// 设置Logo
    /// </summary>
    public partial class UCLogoManager : KWPFUserControl
    {

        /// <summary>
        /// Cache path for the logo; it stays null until Loaded runs, and both loading and uploading
        /// rely on it.
        /// </summary>
        public String logoPath = null;


        public UCLogoManager()
        {
            InitializeComponent();

            Loaded += UCLogoManager_Loaded;
        }

        private void UCLogoManager_Loaded(object sender, RoutedEventArgs e)
        {
            // The parts are joined by plain concatenation with no separator or extension added, so
            // the file name is "logo" followed directly by the passport id.
            logoPath = SoftEnv.BaseDirectory
                       + SoftEnv.ICONDirectory
                       + "logo"+wpfHelper.Passport._id;

            LoadLogo();

        }


        /// <summary>
        /// 加载logo
        /// 先检查本地是否存在
        /// 如果本地不存在，则从远程加载
        /// </summary>
        private void LoadLogo()
        {

            busyIndicator.IsBusy = true;
            busyIndicator.BusyContent = "正在查询，请稍后。";
                

            // An existing cached file skips the remote lookup entirely and is not compared with
            // the server's copy.
            if (!File.Exists(logoPath))
            {

                ThreadPoolHelper.QueueUserWorkItem<UCLogoManager>(delegate(UCLogoManager ts)
                {

                    //远程取商户信息



                    var client = PelraVioRemote.GetWeiShopManageRestRequest();
                    client.AddUrlSegment("shop_id", wpfHelper.Passport._id);
                    // The shop record is fetched here only to read its logo reference.
                    var result = client.GET<PelraVio.SDK.Models.MShop>("/shop/{shop_id}");

                    ts.Dispatcher.Invoke(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        if (result.success && result.data.logo != null)
                        {
                            // The download runs inside the dispatcher callback, so it executes on
                            // the UI thread, and the image is shown only if a file exists at the
                            // cache path afterwards.
                            var request = new SRestRequest(SoftEnv.ShopClientManageResourceURL);
                            request.Download(result.data.logo, logoPath);

                            if (File.Exists(logoPath))
                            {
                                logoFile.Source = ImageHelper.GetImageSource(logoPath);
                            }
                        }
                    });
                }, this);

            }
            else
            {
                // The indicator was switched on above for both branches, so this branch switches
                // it off at once.
                busyIndicator.IsBusy = false;
                logoFile.Source = ImageHelper.GetImageSource(logoPath);
            }
        }

        /// <summary>
        /// 浏览文件选择Logo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btAdd_Click(object sender, RoutedEventArgs e)
        {

            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = "选择Logo文件";
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = "LOGO文件 (*.png;)|*.png;";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    UploadFile(openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="p"></param>
        private void UploadFile(string p)
        {
            if (string.IsNullOrEmpty(p)||!File.Exists(p))
            {
                this.wpfHelper.ShowMessage("未选择文件或者选择的文件不存在", "");
                return;
            }

            using (Image img = Image.FromFile(p))
            {
                // The image is loaded only to read its size, which must be exactly 200 by 200; a
                // 200 by 199 image is rejected before any request is made.
                if (img.Width != 200 || img.Height != 200)
                {
                    this.wpfHelper.ShowMessage("所选图片必须为200像素正方形图片", "");
                    return;
                }





                busyIndicator.IsBusy = true;
                busyIndicator.BusyContent = "正在上传Logo文件，请稍后。";

                ThreadPoolHelper.QueueUserWorkItem<UCLogoManager, string>(delegate(UCLogoManager ts, string fn)
                {

                    //上传Logo



                    var client = PelraVioRemote.GetWeiShopManageRestRequest();
                    client.AddUrlSegment("shop_id", wpfHelper.Passport._id);
                    // The file is sent from its path on disk as a multipart field named logoFile.
                    client.AddFile("logoFile", fn);

                    var result = client.POST("/shop/{shop_id}/logo");

                    ts.Dispatcher.Invoke(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        if (result.success)
                        {

                            // Overwriting the cache with the uploaded file means the LoadLogo call
                            // below finds it locally and shows it without another remote fetch.
                            File.Copy(fn, logoPath, true);

                            this.wpfHelper.ShowMessage("上传成功", "");

                            LoadLogo();

                        }
                        else
                        {
                            this.wpfHelper.ShowMessage("上传失败", "");
                        }
                    });

                }, this, p);
            }
        }
    }
}
