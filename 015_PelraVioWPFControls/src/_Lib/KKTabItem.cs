using System.Windows.Controls;

namespace PelraVio.WPFControls._Lib
{
    /// <summary>
    /// The tab item of the suite's tab controls; it looks and works as a TabItem.
    /// </summary>
    public class KKTabItem : TabItem
    {
    }
}
