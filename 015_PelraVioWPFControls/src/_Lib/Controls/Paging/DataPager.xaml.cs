using System.Windows;
using System.Windows.Controls;

namespace PelraVio.WPFControls._Lib.Controls.Paging
{
    /// <summary>
    /// Pages through a list of TotalCount records, PageSize a page. PageIndex counts from 1.
    /// The caller sets TotalCount and PageIndex after each load; PageChanged is raised only when
    /// the user moves to another page, and the caller then loads PageIndex.
    /// </summary>
    public partial class DataPager : UserControl
    {
        public delegate void PageChangedRouteEventHandler(object sender, PageChangedEventArgs e);

        public event PageChangedRouteEventHandler PageChanged;

        private int _pageSize = 20;
        private int _pageIndex = 1;
        private int _totalCount;

        public DataPager()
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
        private int _PageCount
        {
            get { return _totalCount <= 0 || _pageSize <= 0 ? 1 : (_totalCount + _pageSize - 1) / _pageSize; }
        }

        private void _Show()
        {
            tbTotal.Text = "共" + _totalCount + "条";
            tbPage.Text = _pageIndex + "/" + _PageCount;
            btFirst.IsEnabled = btPrevious.IsEnabled = _pageIndex > 1;
            btNext.IsEnabled = btLast.IsEnabled = _pageIndex < _PageCount;
        }

        private void _GoTo(int page)
        {
            if (page < 1 || page > _PageCount || page == _pageIndex)
            {
                return;
            }
            PageIndex = page;
            if (PageChanged != null)
            {
                PageChanged(this, new PageChangedEventArgs());
            }
        }

        private void btFirst_Click(object sender, RoutedEventArgs e)
        {
            _GoTo(1);
        }

        private void btPrevious_Click(object sender, RoutedEventArgs e)
        {
            _GoTo(_pageIndex - 1);
        }

        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            _GoTo(_pageIndex + 1);
        }

        private void btLast_Click(object sender, RoutedEventArgs e)
        {
            _GoTo(_PageCount);
        }
    }
}
