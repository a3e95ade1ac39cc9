/*
 * WPF application class for the app builder; its constructor only calls the base Application
 * constructor and adds no startup logic of its own.
 */
using PelraVio.Shop.Remote;
using PelraVio.SDK.Models;
using PelraVio.SDK;
using System.Windows;
using System.Windows.Threading;
using PelraVio.WPFControls._Lib.WPFCommon;
using System.Windows.Forms;
using PelraVio.Shop.DAL;
using PelraVio.APPBuilder.CreateApp;
using Mivinex.Resources;
using Mivinex.Video;
using PelraVio.WPFControls;
using Mivinex;
using PelraVio.WPFControls._Lib;
using Mivinex.Threading;

namespace PelraVio.APPBuilder
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public App()
            : base()
        {

        }
        
    }
}
