using System;

namespace PelraVio.WPFControls._Lib.Controls.Paging
{
    /// <summary>
    /// Data of a pager's PageChanged; the new page is the pager's PageIndex.
    /// </summary>
    public class PageChangedEventArgs : EventArgs
    {
    }
}
