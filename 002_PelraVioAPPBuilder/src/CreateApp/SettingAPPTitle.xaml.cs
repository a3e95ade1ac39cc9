/*
 * Collects an app name and an icon image for one step of a multi-step flow and hands control back
 * through two events. Setting the icon path loads the image into two image controls when the file
 * exists. The next button raises its event only when the name check returns no message, and shows
 * that message otherwise. The previous button raises its event with no check.
 */
using System;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.Helper;

namespace PelraVio.APPBuilder.CreateApp
{
    /// <summary>
    /// SettingAPPTitle.xaml 的交互逻辑
    /// </summary>
    public partial class SettingAPPTitle : KWPFUserControl
    {

        private string appIconImagePath = "";
        public string AppIconImagePath
        {
            get
            {
                return appIconImagePath;
            }
            set
            {
                // The path is kept even when no file exists there, and then both image controls
                // keep their earlier picture.
                appIconImagePath = value;

                if (FileHelper.Exists(value))
                {
                    // The two controls share one loaded image, so they always show the same
                    // picture.
                    var img = ImageHelper.GetImageSource(value);

                    appIcon.Source = img;
                    iconImage.Source = img;
                }
            }
        }

        public string AppTitle
        {
            get
            {
                // The text is returned untrimmed, so it can carry spaces that validation ignores.
                return tbAppName.Text;
            }
        }

        public SettingAPPTitle()
        {
            InitializeComponent();
        }

        #region 下一步

        public event Action SBNextStepAction;
        private void sbNextStep_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty result means every check passed; any other text is the message to show.
            var ls = ValidateInputs();
            if (string.IsNullOrEmpty(ls))
            {
                if (SBNextStepAction != null)
                {
                    SBNextStepAction();
                }
            }
            else
            {
                wpfHelper.ShowMessage(ls, "");
            }

            // Set on both branches, so the click stops here either way.
            e.Handled = true;
        }

        #endregion


        #region 上一步

        public event Action SBPrevStepAction;
        private void sbPrevStep_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SBPrevStepAction != null)
            {
                SBPrevStepAction();
            }

        }


        #endregion


        #region 3.检查Layout

        private string ValidateInputs()
        {
            var ls = "";


            // The ternary keeps an earlier message; with this one check it is always empty, so the
            // result is CheckRequire's answer on the trimmed name, e.g. "   " is checked as "".
            ls = string.IsNullOrEmpty(ls) ? KKWPFControlsValidator.CheckRequire(this.tbAppName.Text.Trim(), "微相本名称") : ls;


            return ls;

        }

        #endregion


    }
}
