using System.Windows;
namespace PeltaVik.Bespeak
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The startup window is set by StartupUri in App.xaml, so nothing runs here.
        /// </summary>
        public App()
        {
        }
    }
}
