using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using PelraVio.WPFControls;
using PelraVio.WPFControls.KWPFInterfaces;
using PelraVio.WPFControls.KWPFMenu;
using PelraVio.SDK;
using PelraVio.SDK.Models;

using Mivinex.Net.Restful;
using Mivinex.Utility;

using PelraVio.WeiShop.Series;

namespace PelraVio.WeiShop
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window       
    {
        /// <summary>
        /// Opened at startup through StartupUri in App.xaml.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }  
    }
}
