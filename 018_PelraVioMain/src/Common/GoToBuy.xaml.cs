/*
 * WPF user control whose constructor loads its XAML-defined layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace PelraVio.Main.Common
{
    public partial class GoToBuy : PelraVio.WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        public GoToBuy()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
