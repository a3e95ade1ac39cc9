/*
 * Shows an image in the oImage editor so the user can pick an icon crop, with next and previous
 * buttons for stepping between screens. When the control loads, imagePath, if already set, is read
 * through RotateImage and displayed, and cropImage reads the crop back from the editor. The
 * buttons only raise events, so the host decides what each step does.
 */
using Mivinex;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelraVio.APPBuilder.CreateApp
{
    /// <summary>
    /// 编辑APP图片
    /// </summary>
    public partial class SettingAPPIcon : PelraVio.WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        public System.Drawing.Image cropImage
        {
            // Read fresh on each access, so it follows the current crop.
            get { return oImage.GetCropImage(); }
        }
        public string imagePath;
        public SettingAPPIcon()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SettingAPPIcon_Loaded);
        }
        void SettingAPPIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a path the editor stays empty and no error is shown.
            if (imagePath != null)
            {
                try
                {
                    oImage.ImageSorcePath = imagePath;                    
                    oImage.ImageSource = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(
                        Mivinex.Drawing.ImageHelper.RotateImage(imagePath)
                        );
                }
                catch (System.IO.FileNotFoundException fne)
                {
                    // Only a missing file is reported here; other load errors are not caught.
                    wpfHelper.ShowMessage("文件未找到，请确保文件存在" + fne.Message, "");
                }
            }
        }

        public event Action SBNextStepAction;

        private void sbNextStep_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no handler is attached.
            if (this.SBNextStepAction != null) this.SBNextStepAction();
        }

        public event Action SBPrevStepAction;

        private void sbPrevStep_Click(object sender, RoutedEventArgs e)
        {
            if (this.SBPrevStepAction != null) this.SBPrevStepAction();
        }
    }
}
