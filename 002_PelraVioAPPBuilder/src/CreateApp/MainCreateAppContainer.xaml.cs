using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.SDK.RemoteModels;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.APPBuilder.CreateApp
{
    /// <summary>
    /// The quick-make wizard (快速制作APP, or 制作微动像 for a movie): ChoicePhoto picks the photos
    /// and the one that becomes the icon, SettingAPPIcon crops the icon, SettingAPPTitle names the
    /// app and SettingAPPMusic picks its music (an app only). It then makes the customer with the
    /// icon and adds the photos; the data layer's sync builds the app (the customer is flagged
    /// is_auto_build) or the movie (its video album is) once the photos are on the server.
    /// </summary>
    public partial class MainCreateAppContainer : KWPFUserControl
    {
        /// <summary>
        /// The customer the wizard made; ChoicePhoto.InsertPhotoToDB adds the photos to it.
        /// </summary>
        public static string CUSTOMERID;

        private readonly bool _Movie;
        private readonly ChoicePhoto choicePhoto;
        private SettingAPPIcon settingIcon;
        private readonly SettingAPPTitle settingTitle = new SettingAPPTitle();
        private readonly SettingAPPMusic settingMusic = new SettingAPPMusic();
        private string iconPath;

        public override string Title
        {
            get { return _Movie ? "制作微动像" : "快速制作APP"; }
        }

        /// <param name="openFileDialog">open the file dialog as soon as the wizard shows</param>
        /// <param name="movie">make a 微动像 instead of an app</param>
        public MainCreateAppContainer(bool openFileDialog, bool movie = false)
        {
            InitializeComponent();
            _Movie = movie;
            choicePhoto = new ChoicePhoto(openFileDialog);
            choicePhoto.NextStep += choicePhoto_NextStep;
            settingTitle.SBPrevStepAction += () => _ShowStep(settingIcon, "第二步：设置图标");
            settingTitle.SBNextStepAction += settingTitle_SBNextStepAction;
            settingMusic.SBPrevStepAction += () => _ShowStep(settingTitle, "第三步：设置名称");
            settingMusic.SBNextStepAction += () => _Finish(settingMusic.mMusic._id);
            _ShowStep(choicePhoto, "第一步：选择照片/动态影像,并选中一张照片作为图标");
        }

        /// <summary>
        /// Each step stays in the panel once added (its Loaded work runs once) and only the
        /// current one is visible.
        /// </summary>
        private void _ShowStep(KWPFUserControl step, string text)
        {
            tbStep.Text = text;
            if (!stepPanel.Children.Contains(step))
            {
                stepPanel.Children.Add(step);
            }
            foreach (UIElement child in stepPanel.Children)
            {
                child.Visibility = child == step ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void choicePhoto_NextStep()
        {
            var item = choicePhoto.lvPhotos.SelectedItems.OfType<PictureListView.PictureItem>().Single();
            if (!item.IsImageFile)
            {
                wpfHelper.ShowMessage("请选择一张照片作为APP的图标！");
                return;
            }
            // The icon step loads its picture when it is added, so a new one is made for the
            // photo chosen now.
            if (settingIcon != null)
            {
                stepPanel.Children.Remove(settingIcon);
            }
            settingIcon = new SettingAPPIcon();
            settingIcon.imagePath = item.Path;
            settingIcon.SBPrevStepAction += () => _ShowStep(choicePhoto, "第一步：选择照片/动态影像,并选中一张照片作为图标");
            settingIcon.SBNextStepAction += settingIcon_SBNextStepAction;
            _ShowStep(settingIcon, "第二步：设置图标");
        }

        /// <summary>
        /// The crop, 512 by 512 as UcCustomerSetIcon makes it, is kept in the temp folder for the
        /// title step's preview and the customer's icon.
        /// </summary>
        private void settingIcon_SBNextStepAction()
        {
            string directory = SoftEnv.BaseDirectory + SoftEnv.TEMPDirectory;
            Directory.CreateDirectory(directory);
            iconPath = Path.Combine(directory, "appicon_" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var crop = settingIcon.cropImage)
            using (var icon = Mivinex.Drawing.ImageHelper.GetNewSizedImage(crop, 512, 512, System.Drawing.Imaging.ImageFormat.Jpeg))
            {
                icon.Save(iconPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            settingTitle.AppIconImagePath = iconPath;
            _ShowStep(settingTitle, "第三步：设置名称");
        }

        private void settingTitle_SBNextStepAction()
        {
            if (_Movie)
            {
                _Finish(null);
            }
            else
            {
                _ShowStep(settingMusic, "第四步：选择音乐");
            }
        }

        /// <summary>
        /// Makes the customer (and a movie's video album) with the icon and adds the photos; the
        /// customer's page shows the app as 将要自动发送 until the sync has built it.
        /// </summary>
        private void _Finish(string musicId)
        {
            string title = settingTitle.AppTitle.Trim();
            MCustomer customer = new MCustomer()
            {
                customer_no = wpfHelper.ShopDAL.CustomerGenerateNo(),
                name = title,
                app_name = title,
                app_title = title,
                music_id = musicId,
                shop_id = wpfHelper.Passport._id,
                is_builded = false,
                is_auto_build = !_Movie
            };
            // The wizard asks for no contact details: the customer is a single person (写真),
            // edited later with WPFArtCustomerEdit.
            customer.ctype = CUSTOMER_TYPE.ART;
            if (wpfHelper.AccountPassport != null)
            {
                customer.account_id = wpfHelper.AccountPassport._id;
            }
            var created = wpfHelper.ShopDAL.CustomerCreateWithAvator(customer, Image.FromFile(iconPath));
            if (!created.success)
            {
                wpfHelper.ShowMessage(created.msg, "错误提示");
                return;
            }
            CUSTOMERID = created.data._id;
            if (_Movie)
            {
                var album = wpfHelper.ShopDAL.AlbumCreateWithAvator(new RCustomerAlbum() { name = title, customer_id = CUSTOMERID, video = true, is_auto_build = true }, Image.FromFile(iconPath));
                if (!album.success)
                {
                    wpfHelper.ShowMessage(album.msg, "错误提示");
                    return;
                }
                choicePhoto.InsertPhotoToDB(album.data._id, true);
            }
            else
            {
                choicePhoto.InsertPhotoToDB();
            }
            wpfHelper.ShowMessage("客户" + title + "已创建,照片上传后将自动生成" + (_Movie ? "微动像" : "APP") + ",可在客户列表中查看。", "");
            wpfHelper.CloseOwnerForm(true);
        }
    }
}
