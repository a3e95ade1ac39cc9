/*
 * Main application window, whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
namespace PeltaVik.Bespeak
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
