/*
 * Edits one friend record of the shop. Its name, address and phone are saved to the shop
 * management service, while its logo is cached on disk and uploaded separately. Built without a
 * friend, the control works in add mode; built with one, it edits a copy and, once loaded, shows
 * the logo from the local cache, downloading it first when the file is missing. Clicking the logo
 * only records a file. The upload button then checks that the file is a 200×200 image, sends it
 * with a PUT and copies it into the cache so the next display needs no download.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models.Shop;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Helper;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelraVio.Main.Shop.Friend.Editors
{
    public partial class UCFriendEditor : KWPFUserControl
    {
        /// <summary>
        /// This is null while adding; otherwise it holds a copy of the friend passed in, which also
        /// becomes the DataContext.
        /// </summary>
        public MShopFriend mShopFriend { get; set; }

        public PopMode EditMode { get; set; }

        /// <summary>
        /// Local cache file for this friend's logo, built from the friend's id, so it is set only
        /// when a friend exists.
        /// </summary>
        public String logoPath;

        /// <summary>
        /// Image chosen by clicking the logo, kept until the upload button is pressed.
        /// </summary>
        public String tempPath;

        public UCFriendEditor(MShopFriend friend = null)
		{
			InitializeComponent();
            if (friend != null)
            {
                // Fields are copied into a new object, so edits made through bindings leave the
                // caller's instance unchanged.
                this.mShopFriend = new MShopFriend 
                { 
                    _id = friend._id,
                    name = friend.name,
                    path = friend.path,
                    description = friend.description,
                    address = friend.address,
                    tel = friend.tel
                };
            }
			this.Loaded += new RoutedEventHandler(UCFriendEditor_Loaded);
		}

		void UCFriendEditor_Loaded(object sender, RoutedEventArgs e)
		{
            _initData();

            // A new friend has no id, and so no logo, until it is saved.
            if (this.mShopFriend != null)
            {
                // No extension is added: a friend with id 5 is cached in the icon directory as
                // "logo5".
                logoPath = SoftEnv.BaseDirectory + SoftEnv.ICONDirectory + "logo" + this.mShopFriend._id;

                LoadLogo();
            }
		}

        /// <summary>
        /// A cache hit is shown directly. Otherwise the friend is fetched again to learn its
        /// server-side path, and that path is downloaded into logoPath before display.
        /// </summary>
        private void LoadLogo()
        {
            this.busyIndicator.IsBusy = true;
            this.busyIndicator.BusyContent = "正在查询，请稍后。";
            if (!System.IO.File.Exists(logoPath))
            {
                ThreadPoolHelper.QueueUserWorkItem<UCFriendEditor>(ts =>
                {
                    SRestRequest restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                    restRequest.AddUrlSegment("friend_id", mShopFriend._id);
                    IResult<MShopFriend> result = restRequest.GET<MShopFriend>("/friend/{friend_id}");
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        // With no server path nothing is downloaded, and the image stays empty.
                        if (result.success && result.data.path != null)
                        {
                            SRestRequest restRequest2 = new SRestRequest(SoftEnv.ShopClientManageResourceURL);
                            // The download runs inside the Dispatcher call, so it holds the UI
                            // thread until it finishes.
                            restRequest2.Download(result.data.path, logoPath);
                            if (System.IO.File.Exists(logoPath))
                            {
                                this.logoFile.Source = ImageHelper.GetImageSource(logoPath);
                            }
                        }

                    }));
                }, this);
            }
            else
            {
                this.busyIndicator.IsBusy = false;
                this.logoFile.Source = ImageHelper.GetImageSource(logoPath);
            }
        }

        private void _initData()
		{
            if (mShopFriend == null)
            {
                this.EditMode = PopMode.Add;
            }
            else
            {
                this.EditMode = PopMode.Edit;
            }

            _InitFriend(mShopFriend);
		}

        private void _InitFriend(MShopFriend mShopFriend = null)
        {
            this.DataContext = mShopFriend;
        }


        /// <summary>
        /// Adds the friend (POST /friend) or changes it (PUT /friend/{friend_id}); the caller
        /// reloads its list on a true result.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A missing name shows the validator's message and stops before any request is made.
            string msg = PelraVio.WPFControls._Lib.Validate.KKWPFControlsValidator.CheckRequire(tbName.Text.Trim(), "名称");
            if (!string.IsNullOrEmpty(msg))
            {
                this.wpfHelper.ShowMessage(msg, "");
                return;
            }
            // Saving runs on the calling UI thread, unlike the logo requests.
            SRestRequest restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
            restRequest.AddParameter("name", tbName.Text.Trim());
            restRequest.AddParameter("address", tbAddress.Text.Trim());
            restRequest.AddParameter("tel", tbTel.Text.Trim());
            IResult<MShopFriend> result;
            // Edit mode addresses the friend by id with PUT, while add mode posts to the
            // collection without an id.
            if (this.EditMode == PopMode.Edit)
            {
                restRequest.AddUrlSegment("friend_id", mShopFriend._id);
                result = restRequest.PUT<MShopFriend>("/friend/{friend_id}");
            }
            else
            {
                result = restRequest.POST<MShopFriend>("/friend");
            }
            if (result.success)
            {
                // The dialog closes only on success; on failure it stays open and shows the
                // server's message.
                this.wpfHelper.CloseOwnerForm(true);
            }
            else
            {
                SoftEnv.Logger.Error("保存联盟商家失败,错误信息：" + result.msg);
                this.wpfHelper.ShowMessage(result.msg, "");
            }
        }

        /// <summary>
        /// Uploads the logo picked by clicking the image; a friend not yet saved has no id to
        /// upload it to.
        /// </summary>
        private void UploadLogoFile_Click(object sender, RoutedEventArgs e)
        {
            // The upload URL needs the friend's id, so a friend still being added is refused.
            if (this.mShopFriend == null)
            {
                this.wpfHelper.ShowMessage("请先保存联盟商家，再上传Logo", "");
                return;
            }
            UploadFile(tempPath);
        }

        /// <summary>
        /// Picking a file only stores its path; nothing is checked or uploaded until the upload
        /// button is pressed.
        /// </summary>
        private void logoFile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Title = "选择Logo文件";
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = "LOGO文件 (*.png;)|*.png;";
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    tempPath = openFileDialog.FileName;
                }
            } 
        }
        private void UploadFile(String p)
        {
            // This also covers the case where no file has been picked yet.
            if (String.IsNullOrEmpty(p) || !System.IO.File.Exists(p))
            {
                this.wpfHelper.ShowMessage("未选择文件或者选择的文件不存在", "");
                return;
            }
            using (System.Drawing.Image src = System.Drawing.Image.FromFile(p))//要调入的图片
            {
                // The size must be exactly 200 by 200 pixels, so a 200×201 picture is rejected.
                if (src.Width == 200 && src.Height == 200)
                {
                    this.busyIndicator.IsBusy = true;
                    this.busyIndicator.BusyContent = "正在上传Logo文件，请稍后。";
                    // The worker receives only the path; the image opened above is disposed when
                    // its using block ends.
                    ThreadPoolHelper.QueueUserWorkItem<UCFriendEditor, String>((ts, fn) =>
                    {
                        SRestRequest restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                        // The logo becomes the friend's path, cached under the friend's logoPath.
                        restRequest.AddUrlSegment("friend_id", ts.mShopFriend._id);
                        restRequest.AddFile("logoFile", fn);
                        IResult result = restRequest.PUT("/friend/{friend_id}");
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.IsBusy = false;
                            if (result.success)
                            {
                                // Overwriting the cache with the uploaded file lets LoadLogo find
                                // it locally and skip the download.
                                System.IO.File.Copy(fn, logoPath, true);
                                ts.wpfHelper.ShowMessage("上传成功", "");
                                LoadLogo();
                            }
                            else
                            {
                                ts.wpfHelper.ShowMessage("上传失败", "");
                            }

                        }));
                    }, this, p);
                }
                else
                {
                    this.wpfHelper.ShowMessage("所选图片必须为200像素正方形图片", "");
                }
            }
        }

    }
}
