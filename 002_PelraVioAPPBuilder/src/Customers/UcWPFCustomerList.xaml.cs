using System;
using System.Windows;
using System.Windows.Input;
using Mivinex.Models.GeneralArguments;
using Mivinex.Threading;
using PelraVio.APPBuilder.Customers.Editors;
using PelraVio.SDK;
using PelraVio.WPFControls._Lib.Controls.Paging;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.APPBuilder.Customers
{
    /// <summary>
    /// The customer list page (of the app navigation, or of the movie navigation with movie true):
    /// the shop's customers by page from the local store, searched by name or number, with the
    /// three editors to add one; a customer opens from the list.
    /// </summary>
    public partial class UcWPFCustomerList : KWPFUserControl
    {
        public override string Title
        {
            get { return "客户列表"; }
        }

        public UcWPFCustomerList(bool movie = false)
        {
            InitializeComponent();
            listCustomer.Movie = movie;
            this.Loaded += UcWPFCustomerList_Loaded;
        }

        void UcWPFCustomerList_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again when the page is shown again; the pager is wired once.
            this.Loaded -= UcWPFCustomerList_Loaded;
            listPager.PageSize = SoftEnv.PageSize;
            listPager.PageChanged += new DataPager.PageChangedRouteEventHandler(listPager_PageChanged);
            _initData(1);
        }

        /// <summary>
        /// One page of the customers whose name or number holds the search text; a sub-account
        /// sees the customers it made.
        /// </summary>
        void _initData(int pageIndex = 1)
        {
            this.busyIndicator.BusyContent = "正在查询客户数据，请稍后...";
            this.busyIndicator.IsBusy = true;
            string key = tbKey.Text;
            string accountId = wpfHelper.AccountPassport == null ? "" : wpfHelper.AccountPassport._id;
            ThreadPoolHelper.QueueUserWorkItem((ts, pi) =>
            {
                APager pager = new APager() { skip = (pi - 1) * SoftEnv.PageSize, limit = SoftEnv.PageSize };
                var result = ts.wpfHelper.ShopDAL.CustomerFilter(key, ts.wpfHelper.Passport._id, pager, accountId);
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    if (result.success && result.data != null)
                    {
                        listPager.TotalCount = result.total;
                        listPager.PageIndex = pi;
                        listCustomer.ItemsSource = result.data;
                    }
                    else
                    {
                        SoftEnv.Logger.Error(result.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                        listPager.TotalCount = 0;
                        listPager.PageIndex = 1;
                        listCustomer.ItemsSource = null;
                    }
                }));
            }, this, pageIndex);
        }

        void listPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            _initData(listPager.PageIndex);
        }

        private void btSearch_Click(object sender, RoutedEventArgs e)
        {
            _initData(1);
            e.Handled = true;
        }

        private void tbKey_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _initData(1);
                e.Handled = true;
            }
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            _initData(listPager.PageIndex);
            e.Handled = true;
        }

        private void btAddWedding_Click(object sender, RoutedEventArgs e)
        {
            _AddCustomer(new WPFCustomerEdit());
            e.Handled = true;
        }

        private void btAddBaby_Click(object sender, RoutedEventArgs e)
        {
            _AddCustomer(new WPFBabyCustomerEdit());
            e.Handled = true;
        }

        private void btAddArt_Click(object sender, RoutedEventArgs e)
        {
            _AddCustomer(new WPFArtCustomerEdit());
            e.Handled = true;
        }

        /// <summary>
        /// The editor without a customer makes a new one; the list then shows the first page,
        /// where the newest customer is.
        /// </summary>
        private void _AddCustomer(KWPFUserControl editor)
        {
            if (wpfHelper.ShowDModalWindow("添加客户", editor) == true)
            {
                _initData(1);
            }
        }
    }
}
