using System.Windows;
using System.Windows.Controls;

namespace PelraVio.WPFControls._Lib.Controls.Paging
{
    /// <summary>
    /// The small pager of the chat history: previous and next only. Otherwise as DataPager:
    /// PageIndex counts from 1, and PageChanged is raised only when the user moves to another page.
    /// </summary>
    public partial class SimpleDataPager : UserControl
    {
        public delegate void PageChangedRouteEventHandler(object sender, PageChangedEventArgs e);

        public event PageChangedRouteEventHandler PageChanged;

        private int _pageSize = 20;
        private int _pageIndex = 1;
        private int _totalCount;

        public SimpleDataPager()
        {
            InitializeComponent();
            _Show();
        }

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; _Show(); }
        }

        public int PageIndex
        {
            get { return _pageIndex; }
            set { _pageIndex = value; _Show(); }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; _Show(); }
        }

        /// <summary>
        /// At least 1, so an empty list still shows page 1 of 1.
        /// </summary>
        public int PageCount
        {
            get { return _totalCount <= 0 || _pageSize <= 0 ? 1 : (_totalCount + _pageSize - 1) / _pageSize; }
        }

        private void _Show()
        {
            tbPage.Text = _pageIndex + "/" + PageCount;
            btPrevious.IsEnabled = _pageIndex > 1;
            btNext.IsEnabled = _pageIndex < PageCount;
        }

        private void _GoTo(int page)
        {
            PageIndex = page;
            if (PageChanged != null)
            {
                PageChanged(this, new PageChangedEventArgs());
            }
        }

        private void btPrevious_Click(object sender, RoutedEventArgs e)
        {
            _GoTo(_pageIndex - 1);
        }

        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            _GoTo(_pageIndex + 1);
        }
    }
}
