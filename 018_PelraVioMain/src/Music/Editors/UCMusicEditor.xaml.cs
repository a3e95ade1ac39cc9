/*
 * Hosts the music editor view; the constructor only loads its XAML-defined content.
 */
using System.Diagnostics.Eventing.Reader;
using System.Windows;

namespace PelraVio.Main.Music.Editors {
    /// <summary>
    /// 音乐编辑
    /// </summary>
    public partial class UCMusicEditor {
        public UCMusicEditor() {
            InitializeComponent();
        }
    }
}
