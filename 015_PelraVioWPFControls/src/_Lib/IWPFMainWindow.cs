using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.WPFControls._Lib
{
    /// <summary>
    /// The program's main window, which hosts the pages of FormPage. It registers itself with
    /// WPFHelper.RegisterMainWindow, and the controls reach it as WPFHelper._RegisteredMainWindow.
    /// </summary>
    public interface IWPFMainWindow
    {
        /// <summary>
        /// Shows the control on the page, over the controls already there.
        /// </summary>
        void AddPageControl(FormPage formPage, KWPFUserControl control);

        /// <summary>
        /// Goes back from the page's top control to the one under it.
        /// </summary>
        void BackPageControl(FormPage formPage);

        void ShowPage(FormPage formPage);

        /// <summary>
        /// Closes every window of the program.
        /// </summary>
        void CloseALL();
    }
}
