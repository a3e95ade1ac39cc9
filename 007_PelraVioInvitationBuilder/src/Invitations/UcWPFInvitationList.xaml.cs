/*
 * Shows one customer's invitations one page at a time. The Loaded handler wires the pager and the
 * list's refresh callback once, then loads page 1. Every later load goes through _initData, which
 * fetches the page on a worker thread and applies the result back on the UI thread. A page change,
 * the refresh button, the list's own refresh and a confirmed add all reload through it: the add on
 * page 1, the others on the current page.
 */
using System;
using System.Windows;
using PelraVio.InvitationBuilder.Invitations.Editors;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Controls.Paging;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;

namespace PelraVio.InvitationBuilder.Invitations
{
    /// <summary>
    /// 一个客户的微请帖：分页列表（WPFInvitationsList）、添加请帖、返回客户列表
    /// </summary>
    public partial class UcWPFInvitationList : KWPFUserControl
    {
        public string CustomerID { get; set; }

        public UcWPFInvitationList(string customerId)
        {
            InitializeComponent();
            this.CustomerID = customerId;
            this.Loaded += UcWPFInvitationList_Loaded;
        }

        /// <summary>
        /// Once: the host shows the page again after an invitation is closed.
        /// </summary>
        private void UcWPFInvitationList_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= UcWPFInvitationList_Loaded;
            this.listPager.PageSize = SoftEnv.PageSize;
            this.listPager.PageChanged += new DataPager.PageChangedRouteEventHandler(listPager_PageChanged);
            // The list's own refresh reloads the page now shown rather than going back to page 1.
            this.listInvitations.RefreshAction += () => _initData(this.listPager.PageIndex);
            _initData(1);
        }

        private void listPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            _initData(this.listPager.PageIndex);
        }

        private void _initData(int pageIndex)
        {
            // The busy indicator is cleared in the Dispatcher callback on both success and
            // failure.
            this.busyIndicator.IsBusy = true;
            ThreadPoolHelper.QueueUserWorkItem<UcWPFInvitationList, int>((ts, pi) =>
            {
                SRestRequest restRequest = PelraVioRemote.GetShopClientRestRequest();
                restRequest.AddUrlSegment("customer_id", ts.CustomerID);
                // The page number is 1-based: with a page size of 20, page 3 asks for offset 40
                // and limit 20.
                restRequest.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                restRequest.AddParameter("limit", SoftEnv.PageSize);
                IResult<MInvitation[]> result = restRequest.GET<MInvitation[]>("/customer/{customer_id}/invitation");
                // Controls may only be touched on the UI thread, so the reply is applied through
                // the Dispatcher.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    if (result.success && result.data != null)
                    {
                        ts.listPager.TotalCount = result.total;
                        ts.listPager.PageIndex = pi;
                        ts.listInvitations.ItemsSource = result.data;
                    }
                    else
                    {
                        SoftEnv.Logger.Error(result.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                        // A failed reply or one with no data resets the pager and list to an empty
                        // first page, so no rows from an earlier load are left.
                        ts.listPager.TotalCount = 0;
                        ts.listPager.PageIndex = 1;
                        ts.listInvitations.ItemsSource = null;
                    }
                }));
            }, this, pageIndex);
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            WPFInvitationEdit edit = new WPFInvitationEdit(this.CustomerID);
            if (wpfHelper.ShowDModalWindow("添加请帖", edit, Application.Current.Windows[0]) == true)
            {
                // The list reloads only when the dialog returns true, and it reloads page 1.
                _initData(1);
            }
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            _initData(this.listPager.PageIndex);
        }

        /// <summary>
        /// Back to the customer list, on the page the list opened this on.
        /// </summary>
        private void btReturn_Click(object sender, RoutedEventArgs e)
        {
            WPFHelper._RegisteredMainWindow.BackPageControl(FormPage.PageCustomerSingle);
        }
    }
}
