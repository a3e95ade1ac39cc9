using System.Windows.Forms;

namespace Mivinex.WinForm
{
    /// <summary>
    /// Plain button that STabControl and SPhotoListViewGroup style themselves. Not a KButton: its
    /// state looks would replace their BackgroundImage and ForeColor on every hover.
    /// </summary>
    public class SButton : Button
    {
    }
}
