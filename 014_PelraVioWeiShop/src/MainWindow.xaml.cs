using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using PelraVio.WPFControls;
using PelraVio.SDK;
using PelraVio.SDK.Models;

using Mivinex.Net.Restful;

using PelraVio.WeiShop.Series;

namespace PelraVio.WeiShop
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window       
    {
        /// <summary>
        /// App.xaml's StartupUri names it; in this library (the program hosts MainUI.MainPage)
        /// nothing opens it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }  
    }
}
