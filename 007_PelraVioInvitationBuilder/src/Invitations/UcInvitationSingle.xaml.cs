/*
 * Shows one invitation's page: its name, its locally cached cover, a paged photo list fetched from
 * the shop server, and actions to add, delete, share and set the cover. Network work mostly runs
 * on ThreadPoolHelper workers, which receive the control as ts and send visible changes back
 * through the Dispatcher. On Loaded the pager is wired first, then the header and page 1 are
 * requested. Paging, adding photos and the first load all go through _initListData, which maps
 * each MPhoto to a PictureItem whose Tag keeps the model. Deleting removes items from the list at
 * once and calls the server afterwards, and choosing a cover hands a local file path to
 * UcInvitationSetIcon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.IO;

using PelraVio.SDK.Models;
using PelraVio.SDK;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Helper;
using Microsoft.Windows.Controls;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using Mivinex.Drawing;
using Mivinex.Resources;
using Mivinex.Net.Restful;
using Mivinex.Net;
using System.Windows.Media.Effects;


namespace PelraVio.InvitationBuilder.Invitations
{
    /// <summary>
    /// UCInvitationSingle.xaml 的交互逻辑
    /// </summary>
    public partial class UcInvitationSingle : WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        public string InvitationID { get; set; }

        public MInvitation Invitation { get; set; }

        public string invitationLink;

        public UcInvitationSingle(string invitationID)
        {
            this.InitializeComponent();

            this.InvitationID = invitationID;
            // The link is the resource URL plus "invitation/" and the id; it is shortened before
            // it is shown as a QR code or copied to the clipboard.
            this.invitationLink = SoftEnv.WeiShopResourceURL + "invitation/" + this.InvitationID;
            InitThemes();
            this.Loaded += new RoutedEventHandler(UcInvitationSingle_Loaded);
            // The photo list settings are applied in the constructor, so they are in place before
            // Loaded requests the first page.
            _InitPhotoListConfig();
        }

   
        void InitThemes()
        {

        }


        void UcInvitationSingle_Loaded(object sender, RoutedEventArgs e)
        {
            //绑定请帖数据
            _initDataPagerConfig();
            // The header request and the page-1 request run on separate workers, so their results
            // may arrive in either order.
            _BindInvitationInfo();
            _initListData();
        }

        void _initDataPagerConfig()
        {
            this.listPager.PageSize = SoftEnv.PageSize;
            this.listPager.PageChanged += new WPFControls._Lib.Controls.Paging.DataPager.PageChangedRouteEventHandler(listPager_PageChanged);
        }

        void listPager_PageChanged(object sender, WPFControls._Lib.Controls.Paging.PageChangedEventArgs e)
        {
            // The pager's PageIndex is 1-based here; _initListData turns it into an offset.
            _initListData(this.listPager.PageIndex);
        }

        void _initListData()
        {
            // Always reloads the first page; it is used on load and after photos are added.
            _initListData(1);
        }

        private void _InitPhotoListConfig()
        {
            this.lvPhotos.PictureResourceUrl = SoftEnv.ShopClientResourceURL;
            this.lvPhotos.AllowDropList = false;
            this.lvPhotos.AllowSort = true;
        }

        /// <summary>
        /// Fills the header with the invitation's name and the cover the invitation list cached.
        /// </summary>
        void _BindInvitationInfo()
        {
            // The GET runs on a worker and only the Dispatcher callback touches ts's controls; on
            // failure or empty data the header is left as it was and nothing is logged.
            ThreadPoolHelper.QueueUserWorkItem<UcInvitationSingle>(ts =>
            {
                var restRequest = PelraVioRemote.GetShopClientRestRequest();
                restRequest.AddUrlSegment("invitation_id", ts.InvitationID);
                var result = restRequest.GET<MInvitation>("/invitation/{invitation_id}");
                ts.Dispatcher.Invoke(new Action(delegate
                {
                    if (result.success && result.data != null)
                    {
                        ts.Invitation = result.data;
                        ts.lcName.Text = result.data.name;
                        // The cover is read from <BaseDirectory>invitation\<id>\<id>_icon.jpg; if
                        // that file is missing, user_photo is not changed.
                        string icon = SoftEnv.BaseDirectory + "invitation\\" + ts.InvitationID + "\\" + ts.InvitationID + "_icon.jpg";
                        if (File.Exists(icon))
                        {
                            ts.user_photo.Source = WPFControls._Lib.Helper.ImageHelper.GetImageSource(icon);
                        }
                    }
                }));
            }, this);
        }

        /// <summary>
        /// pageIndex is 1-based and is captured as pi for the worker; the offset is (pi - 1) ×
        /// PageSize, so with a PageSize of 20, page 3 asks for offset 40 and limit 20.
        /// </summary>
        void _initListData(int pageIndex)
        {

            biSearch.BusyContent = "正在加载数据，请稍后...";
            biSearch.IsBusy = true;

            ThreadPoolHelper.QueueUserWorkItem<UcInvitationSingle, int>((ts, pi) =>
            {
                SRestRequest restRequest = PelraVioRemote.GetShopClientRestRequest();
                restRequest.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                restRequest.AddParameter("limit", SoftEnv.PageSize);
                restRequest.AddUrlSegment("invitation_id", this.InvitationID);
                var result = restRequest.GET<MPhoto[]>("/invitation/{invitation_id}/photo");

                this.Dispatcher.Invoke(new Action(delegate
                {
                    ts.biSearch.IsBusy = false;

                    if (result.success && result.data != null)
                    {
                        // The server's total drives the pager's page count, and PageIndex is set
                        // only after the data arrives, so the pager shows the page that was
                        // actually loaded.
                        ts.listPager.TotalCount = result.total;
                        ts.listPager.PageIndex = pi;

                        _initPhotosListData(result.data);
                    }
                    else
                    {
                        SoftEnv.Logger.Error(result.msg);

                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                        // On failure the pager is reset to an empty first page, and the list is
                        // rebuilt from whatever data came back, which may be null.
                        ts.listPager.TotalCount = 0;
                        ts.listPager.PageIndex = 1;

                        _initPhotosListData(result.data);

                    }
                }));
            }, this, pageIndex);
        }

        void _initPhotosListData(MPhoto[] mPhotos)
        {
            // A null array becomes empty, so a failed load clears the list; the whole collection
            // is replaced, not merged, with items ordered by _id descending compared as strings.
            this.lvPhotos.PictureItems = this.lvPhotos.CreatePictureItemCollection((from p in (mPhotos ?? new MPhoto[0])
                                                                                    orderby p._id descending
                                                                                    select _GetPictureItem(p)
                                                                            ).ToArray());
        }

        WPFControls.PictureListView.PictureItem _GetPictureItem(MPhoto p)
        {
            // The thumbnail and display paths both point to a local file named after the photo id
            // in the invitation's folder; Tag keeps the MPhoto so deletion can read its _id later.
            string thumb_path = SoftEnv.BaseDirectory + "invitation\\" + InvitationID + "\\" + p._id + ".jpg";

            return new WPFControls.PictureListView.PictureItem(thumb_path, thumb_path, p.path, ""
            , true) { Tag = p };
        }


        private void barCode_Click(object sender, RoutedEventArgs e)
        {
            var restRequest = PelraVioRemote.GetShopClientRestRequest();
            restRequest.AddUrlSegment("invitation_id", this.InvitationID);
            // This GET runs on the UI thread and does not read the Invitation property filled by
            // _BindInvitationInfo, so the window waits for the reply.
            var result = restRequest.GET<MInvitation>("/invitation/{invitation_id}");
            if (result.success && result.data != null)
            {
                KKBarCode ams = new KKBarCode(URLHelper.GetShortUrl(this.invitationLink), result.data);
                wpfHelper.ShowDModalWindow("二维码", ams, Application.Current.Windows[0]);
            }
            else
            {
                SoftEnv.Logger.Error((result.msg));
                wpfHelper.ShowMessage((result.msg), "");
            }
        }

        private void editLabel_Click(object sender, RoutedEventArgs e)
        {
            var restRequest = PelraVioRemote.GetShopClientRestRequest();
            restRequest.AddUrlSegment("invitation_id", this.InvitationID);
            var result = restRequest.GET<MInvitation>("/invitation/{invitation_id}");
            if (result.success && result.data != null)
            {
                // The edit dialog takes the owning customer's id from the fetched invitation as
                // well as the invitation itself.
                Editors.WPFInvitationEdit editControl = new Editors.WPFInvitationEdit(result.data.customer._id, result.data);

                wpfHelper.ShowDModalWindow("编辑请帖", editControl, Application.Current.Windows[0]);

                e.Handled = true;
            }
            else
            {
                SoftEnv.Logger.Error((result.msg));
                wpfHelper.ShowMessage((result.msg), "");
            }
        }


        private void btReturn_Click(object sender, RoutedEventArgs e)
        {

            // Goes back by asking the registered main window for the invitation list page.
            WPFControls._Lib.WPFHelper._RegisteredMainWindow.BackPageControl(WPFControls.FormPage.InvitationList);
        }

        private void btAddPhotos_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms dialog is disposed by using, and multiselect lets several files go to
            // AddPhotos in one batch.
            using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                fileDialog.DefaultExt = "jpg";
                fileDialog.Title = "选择图片";
                fileDialog.Filter = "图片文件 (*.jpg;*.png;*.jpeg)|*.jpg;*.png;*.jpeg";
                fileDialog.Multiselect = true;

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    AddPhotos(fileDialog.FileNames);

                }
            }
            e.Handled = true;
        }

        string GetTHUMName(int i)
        {
            // The name is BaseDirectory + TEMPDirectory + a timestamp to the second + the index,
            // so the index keeps names distinct within one batch; the caller appends the source
            // file's extension.
            string name = SoftEnv.BaseDirectory + SoftEnv.TEMPDirectory + DateTime.Now.ToString("yyyyMMddhhmmss") + i;

            return name;
        }


        /// <summary>
        /// Shows a progress indicator, then on a worker writes a copy of each chosen file through
        /// ThumbnailAndRotateImageAndNoReturn with 2048 × 2048, uploads it through
        /// AddPhotos(MPhoto), updates progress, and finally reloads page 1.
        /// </summary>
        void AddPhotos(string[] p)
        {
            busyIndicator.DataContext = new WPFControls._Lib.MBusyIndicator { value = 0, content = "正在添加照片，请稍后." };
            busyIndicator.IsBusy = true;

            ThreadPoolHelper.QueueUserWorkItem<UcInvitationSingle, string[]>((ts, pfs) =>
            {

                MPhoto mp;
                string thumb = "";

                for (int i = 0; i < p.Length; i++)
                {
                    thumb = GetTHUMName(i) + Path.GetExtension(pfs[i]);
                    try
                    {
                        try
                        {
                            // If writing the resized copy fails, the error is shown, the indicator
                            // is cleared and the whole batch stops at this file, without the final
                            // list refresh.
                            pfs[i].ThumbnailAndRotateImageAndNoReturn(2048, 2048, thumb);
                        }
                        catch (Exception ex)
                        {
                            SoftEnv.Logger.Fatal("压缩样照照片并保存时出错。", ex);

                            this.Dispatcher.Invoke(new Action(delegate
                            {
                                ts.wpfHelper.ShowMessage(ex.Message, "");
                                ts.busyIndicator.IsBusy = false;
                            }));

                            return;
                        }

                        mp = new MPhoto { path = thumb };

                    }
                    catch (System.Exception erx)
                    {
                        SoftEnv.Logger.Fatal("旋转图片发生错误", erx);

                        mp = new MPhoto { path = p[i] };
                        continue;
                    }

                    // Each photo is uploaded synchronously on this worker before progress
                    // advances, so the progress reflects finished uploads.
                    ts.AddPhotos(mp);

                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        // Invoke is synchronous, so i still holds this file's index when the
                        // delegate runs; progress is (i + 1) * 100 / count in integer math, so 3
                        // files show 33, 66, then 100.
                        busyIndicator.DataContext = new WPFControls._Lib.MBusyIndicator { value = Convert.ToInt32(((i + 1) * 100) / pfs.Count()), content = "正在添加第" + (i + 1) + "张照片/共" + pfs.Count() + "张" };
                    }));
                }

                this.Dispatcher.Invoke(new Action(delegate
                {
                    ts.busyIndicator.IsBusy = false;
                    // Reloading from page 1 picks up the newly uploaded photos from the server.
                    ts._initListData();
                }));

                //所有照片添加完毕后刷新列表

            },
        this, p);
        }

        private void AddPhotos(MPhoto mp)
        {
            MPhoto[] mps = { mp };
            AddPhotos(mps);

        }


        /// <summary>
        /// Posts each photo separately as multipart "file" with width and height parameters,
        /// counting successes and failures; a null or empty array does nothing, and only the last
        /// failure's message is shown, once, after all uploads.
        /// </summary>
        private void AddPhotos(MPhoto[] mps)
        {
            if (mps != null && mps.Length > 0)
            {
                int ss = 0;
                int fr = 0;
                string msg = "";
                foreach (var p in mps)
                {
                    SRestRequest restRequest = PelraVioRemote.GetShopClientRestRequest();
                    restRequest.AddUrlSegment("invitation_id", this.InvitationID);
                    restRequest.AddParameter("width", p.width);
                    restRequest.AddParameter("height", p.height);
                    restRequest.AddFile("file", p.path);
                    IResult result = restRequest.POST("/invitation/{invitation_id}/photo");

                    if (result.success)
                    {
                        ss++;
                        SoftEnv.Logger.Info("保存成功");
                    }
                    else
                    {
                        fr++;
                        msg = result.msg;
                        SoftEnv.Logger.Error("保存失败：" + result.msg);
                    }
                }
                string pmsg = "";
                if (fr > 0)
                {
                    pmsg = "上传失败,失败原因" + msg;
                    wpfHelper.ShowMessage(pmsg, "");
                }

            }
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            // At least one selection is required, and the confirm text includes the selection
            // count.
            if (this.lvPhotos.SelectedItems.Count == 0)
            {
                wpfHelper.ShowMessage("请选择要删除的照片", "");
                return;
            }


            if (wpfHelper.ShowConfirm(string.Format("此操作不可逆,确定删除这{0}个相册吗？", this.lvPhotos.SelectedItems.Count)))
            {
                // The selection is copied to an array, so the removal loop and the worker keep the
                // full set while items are taken out of the list.
                var pitems = this.lvPhotos.SelectedItems.OfType<WPFControls.PictureListView.PictureItem>().ToArray();
                try
                {
                    foreach (WPFControls.PictureListView.PictureItem pitem in pitems)
                    {
                        // Items leave the list before the server deletes them, so the view updates
                        // at once even if a delete later fails; the list is not reloaded
                        // afterwards.
                        this.lvPhotos.PictureItems.Remove(pitem);
                    }
                }
                catch (Exception ex)
                {
                    SoftEnv.Logger.Error("移除图片发生错误！", ex);
                }

                ThreadPoolHelper.QueueUserWorkItem<UcInvitationSingle, WPFControls.PictureListView.PictureItem[]>((ts1, its2) =>
                {
                    try
                    {
                        if (its2 == null)
                        {
                            SoftEnv.Logger.Error("未找到要删除的图片！at UCAlbumList.xaml.cs ,action：btDelete_Click");

                            return;
                        }

                        int err_int = 0;
                        MPhoto mp;
                        foreach (WPFControls.PictureListView.PictureItem pitem in its2)
                        {
                            try
                            {
                                mp = pitem.Tag as MPhoto;
                                // Each id comes from the MPhoto stored in Tag by _GetPictureItem;
                                // failed deletes are counted, while an exception for one item is
                                // only logged and is not counted.
                                if (!DeletePhotoById(mp._id))
                                {
                                    err_int++;
                                }
                            }
                            catch (Exception erp)
                            {
                                SoftEnv.Logger.Fatal("或者要删除的照片id时发生错误", erp);
                            }
                        }

                        if (err_int > 0)
                        {
                            wpfHelper.ShowMessage(err_int + "个照片删除失败", "");
                        }
                        else
                        {
                            wpfHelper.ShowMessage("删除完成", "");
                        }
                    }
                    catch (Exception eryt)
                    {
                        SoftEnv.Logger.Error("删除图片发生错误！", eryt);
                    }

                }, this, pitems);

            }

            e.Handled = true;
        }

        /// <summary>
        /// Sends DELETE /invitation/{invitation_id}/photo/{photo_id} and returns result.success;
        /// both outcomes are logged at Info level.
        /// </summary>
        bool DeletePhotoById(string pid)
        {

            var restRequest = PelraVioRemote.GetShopClientRestRequest();
            restRequest.AddUrlSegment("invitation_id", this.InvitationID);
            restRequest.AddUrlSegment("photo_id", pid);
            IResult result = restRequest.DELETE("/invitation/{invitation_id}/photo/{photo_id}");
            if (result.success)
            {
                SoftEnv.Logger.Info("删除照片成功");

                return true;
            }
            SoftEnv.Logger.Info("删除照片失败");
            return false;
        }

        private void btCopyDownloadLink_Click(object sender, RoutedEventArgs e)
        {
            // The same shortened link the QR code uses is placed on the clipboard.
            Clipboard.SetDataObject(URLHelper.GetShortUrl(this.invitationLink));
            wpfHelper.ShowMessage("下载连接复制成功\r\n你可以在QQ、微信、飞信等工具中粘贴后发送。", "");
        }

        private void btSetIcon_Click(object sender, RoutedEventArgs e)
        {
            // Stops early when free disk space is below SoftEnv.MinDriveFreeSpace, because the
            // cover flow writes files.
            if (!DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace))
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作", "");
                e.Handled = true;
                return;
            }

            if (this.lvPhotos.SelectedItems.Count > 0)
            {
                var pitems = this.lvPhotos.SelectedItems.OfType<WPFControls.PictureListView.PictureItem>().ToArray();
                // Only the first selected item is used for the cover.
                var pfItem = pitems[0];
                string path = pfItem.Path;

                if (File.Exists(pfItem.Path))
                {
                    var imgSize = System.Drawing.Image.FromFile(pfItem.Path).Size;
                    // A local image 90 pixels wide or narrower is treated as a thumbnail, and a
                    // larger copy is fetched from pfItem.UrlPath when one is present.
                    if (imgSize.Width <= 90)
                    {
                        SRestRequest RestRequest = new SRestRequest(SoftEnv.ShopClientManageResourceURL);
                        if (pfItem.UrlPath != null)
                        {
                            try
                            {
                                string directory = Path.GetDirectoryName(pfItem.Path);
                                // The larger copy is stored under a "-large" name and downloaded
                                // only if that file does not exist yet; path switches to it only
                                // if it exists afterwards, so a failed download falls back to the
                                // thumbnail.
                                string orgPath = directory + Path.GetFileName(pfItem.Path) + "-large" + Path.GetExtension(pfItem.Path);
                                if (!File.Exists(orgPath))
                                {
                                    RestRequest.Download(pfItem.UrlPath, orgPath);
                                }

                                if (File.Exists(orgPath))
                                {
                                    path = orgPath;
                                }
                            }
                            catch (System.Exception er)
                            {
                                SoftEnv.Logger.Fatal("设置头像操作中,下载原图出错", er);
                            }
                        }

                    }
                }
                // The chosen path, whether the item's own file or the larger copy, is handed to
                // the cover dialog, which reads it in its Loaded handler.
                UcInvitationSetIcon modalWindow = new UcInvitationSetIcon(this.InvitationID, path);
                wpfHelper.ShowDModalWindow("设置请帖头像", modalWindow, Application.Current.Windows[0]);
            }
            else
            {
                wpfHelper.ShowMessage("请选择图片后设置。", "");
            }
            e.Handled = true;
        }
    }
}
