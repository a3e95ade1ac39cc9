/*
 * Lets the user crop a picture and upload the crop as an invitation's cover. The constructor
 * stores the invitation id and source path, and the Loaded handler shows the rotated image in the
 * cropping control. The OK handler takes the crop on the UI thread, then resizes, saves and PUTs
 * it on a worker thread. Every UI change after the upload goes back through the Dispatcher, and a
 * successful upload closes the hosting window with true.
 */
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Helper;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using PelraVio.SDK;
using System.Windows;
using Mivinex.Threading;
using System;
using Mivinex.Drawing;

namespace PelraVio.InvitationBuilder.Invitations
{
    /// <summary>
    /// UcInvitationSetIcon.xaml 的交互逻辑
    /// </summary>
    public partial class UcInvitationSetIcon : WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        public string invitationID { get; set; }
      
        public string imagePath;

        public UcInvitationSetIcon(string invitationID, string imagePath)
        {
            this.InitializeComponent();

            this.invitationID = invitationID;
            this.imagePath = imagePath;
            this.Loaded += new RoutedEventHandler(UcCustomerSetIcon_Loaded);
        }

        void UcCustomerSetIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // With a null path nothing is loaded and the cropping control stays empty.
            if (imagePath != null)
            {
                this.oImage.ImageSorcePath = imagePath;

                this.oImage.ImageSource = WPFControls._Lib.Helper.ImageHelper.GetImageSource(this.imagePath.RotateImage());
            }
        }

        private void sbOK_Click(object sender, RoutedEventArgs e)
        {
            busyIndicator.IsBusy = true;
            busyIndicator.BusyContent = "正在保存，请稍后...";

            // The crop is taken here on the UI thread as the last argument and reaches the worker
            // as oiSource, so the worker never reads the cropping control.
            ThreadPoolHelper.QueueUserWorkItem<UcInvitationSetIcon, Image>((ts, oiSource) =>
                {

                    try
                    {
                        Image afterImage = oiSource.GetNewSizedImage(512, 512,ImageFormat.Jpeg);
                        // The temp file name carries a timestamp to the second, so two saves
                        // within the same second use the same path.
                        string savePath = SoftEnv.BaseDirectory + SoftEnv.TEMPDirectory + DateTime.Now.ToString("'iavatar_'yyyyMMddhhmmss'.jpg'");
                        afterImage.Save(savePath);

                        SRestRequest restRequest = PelraVioRemote.GetShopClientRestRequest();
                        restRequest.AddFile("file", savePath);
                        restRequest.AddUrlSegment("invitation_id", this.invitationID);
                        // The saved JPEG goes as the multipart field "file" in a PUT on the
                        // invitation whose id fills the {invitation_id} segment.
                        IResult result = restRequest.PUT("/invitation/{invitation_id}");

                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            ts.busyIndicator.IsBusy = false;

                            if (result.success)
                            {
                                wpfHelper.ShowMessage("请帖头像设置成功", "");
                                wpfHelper.CloseOwnerForm(true);
                            }
                            else
                            {
                                SoftEnv.Logger.Error(result.msg);
                                wpfHelper.ShowMessage("请帖头像设置失败，请稍后重试！", "");
                            }


                        }));
                    }
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Error(ex.Message);
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            ts.busyIndicator.IsBusy = false;
                            wpfHelper.ShowMessage("请帖头像设置失败，请稍后重试！", "");
                        }));
                    }
                }, this, this.oImage.GetCropImage());
        }

    
    }
}
