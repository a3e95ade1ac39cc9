/*
 * Makes the user pick exactly one track from the embedded music list before the wizard moves on.
 * The choice is stored in mMusic, and the host is told through SBNextStepAction or
 * SBPrevStepAction. The host should read mMusic only after the next-step event fires.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib.WPFCommon;
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;



namespace PelraVio.APPBuilder.CreateApp
{
    /// <summary>
    /// SettingAPPMusic.xaml 的交互逻辑
    /// </summary>
    public partial class SettingAPPMusic : KWPFUserControl
    {
        public SettingAPPMusic()
        {
            InitializeComponent();
            // With single selection, the more-than-one branch in the next-step handler acts only
            // as a backstop.
            lvMusicList.lvSelectionMode = System.Windows.Controls.SelectionMode.Single;
        }
        public string imagePath;
        public MMusic mMusic;
        public event Action SBNextStepAction;
        private void sbNextStep_Click(object sender, RoutedEventArgs e)
        {
            if (lvMusicList.SelectedItems.Count <= 0)
            {
                wpfHelper.ShowMessage("请选择一首音乐！", "");
            }
            else if (lvMusicList.SelectedItems.Count > 1)
            {
                wpfHelper.ShowMessage("只能选择一首音乐", "");
            }
            else
            {
                // Preview playback is stopped before leaving the step, and mMusic is set before
                // the event is raised so that handlers see the choice.
                lvMusicList.StopMusic();
                mMusic = lvMusicList.SelectedItems[0] as MMusic;
                if (SBNextStepAction != null)
                    SBNextStepAction.Invoke();
            }
            e.Handled = true;
        }


        public event Action SBPrevStepAction;
        private void sbPrevStep_Click(object sender, RoutedEventArgs e)
        {
            if (SBPrevStepAction != null)
                SBPrevStepAction.Invoke();
        }
    }
}
