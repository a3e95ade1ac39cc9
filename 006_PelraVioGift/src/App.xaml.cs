using System.Windows;
using Mivinex;
using System.Windows.Threading;
using PelraVio.SDK;
using Mivinex.Resources;

namespace PelraVio.Gift
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
