/*
 * Shows the shop's addresses as a paged list. On load it sets the pager size, hooks the paging and
 * refresh events, then fetches page 1. Every reload goes through _initData, which calls the
 * /address endpoint on a pool thread and marshals the result back to the UI thread to update the
 * pager and the list. Adding an address opens the editor in a modal window and reloads page 1 when
 * the window returns true.
 */
using PelraVio.Main.Shop.Address.Editors;
using PelraVio.SDK;
using PelraVio.SDK.Models.Shop;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Controls.Paging;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelraVio.Main.Shop.Address
{
    public partial class UCWPFAddressList : KWPFUserControl
    {
        public UCWPFAddressList()
        {
            InitializeComponent();
            this.Loaded += UCWPFAddressList_Loaded;
            
        }

        void UCWPFAddressList_Loaded(object sender, RoutedEventArgs e)
        {
            _initDataPagerConfig();

            _initAction();
            _initData();
        }

        private void _initData(int pageIndex = 1)
        {
            busyIndicator.BusyContent = "正在加载数据，请稍后...";
            busyIndicator.IsBusy = true;
            ThreadPoolHelper.QueueUserWorkItem<UCWPFAddressList,int>((ts, pi) =>
            {
                SRestRequest restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                // Page numbers start at 1, so page 3 with a PageSize of 20 sends offset 40 and
                // limit 20.
                restRequest.AddParameter("offset", (pi-1) * PelraVio.SDK.SoftEnv.PageSize);
                restRequest.AddParameter("limit",  PelraVio.SDK.SoftEnv.PageSize);
                IResult<MShopAddress[]> result = restRequest.GET<MShopAddress[]>("/address");
                // The request runs on a pool thread, so the controls are touched only inside
                // Dispatcher.Invoke.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    if (result.success && result.data != null)
                    {
                        ts.listPager.TotalCount = result.total;
                        ts.listPager.PageIndex = pi;
                        _initListData(result.data);
                    }
                    else
                    {
                        SoftEnv.Logger.Error(result.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                        // On failure the pager is reset to a single empty page, and the list is
                        // given result.data, which may be null.
                        ts.listPager.TotalCount = 0;
                        ts.listPager.PageIndex = 1;
                        _initListData(result.data);
                    }
                }));

            }, this, pageIndex);
        }

        private void _initListData(MShopAddress[] mShopAddress)
        {
            this.listMusic.ItemSource = mShopAddress;
        }

        private void _initAction()
        {
            this.listPager.PageChanged += listPager_PageChanged;
            this.listMusic.RefreshAction += listSeries_RefreshAction;
        }

        void listSeries_RefreshAction()
        {
            _initData(1);
        }
        void listPager_PageChanged(object sender, WPFControls._Lib.Controls.Paging.PageChangedEventArgs e)
        {
            // The pager already holds the new index when PageChanged fires, so the index is read
            // back from it.
            _initData(this.listPager.PageIndex);
        }

        private void _initDataPagerConfig()
        {
            this.listPager.PageSize = SoftEnv.PageSize;
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            UCAddressEditor ucWPFAddressEditor = new UCAddressEditor(null);
            // The first open application window owns the dialog, and only a true result causes a
            // reload.
            bool? result = wpfHelper.ShowDModalWindow("添加地址信息", ucWPFAddressEditor, Application.Current.Windows[0]);
            if (result == true)
            {
                _initData(1);
            }
        }


        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            _initData(1);
        }

     }
}
