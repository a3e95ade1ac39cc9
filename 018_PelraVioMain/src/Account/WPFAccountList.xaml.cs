/*
 * Shows the sub-accounts returned by GET /account in accountList and offers add, edit, delete and
 * refresh. Edit and delete act only when exactly one item is selected. Add and edit open
 * UCAccountEdit in a modal window; add passes no id (create mode) and edit passes the selected id
 * (edit mode). The whole list is reloaded through _InitData after a successful delete, after a
 * dialog returns true, or on refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelraVio.SDK;
using Mivinex.Resources;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.Main.Account
{
    /// <summary>
    /// WPFAccountList.xaml 的交互逻辑
    /// </summary>
    public partial class WPFAccountList : KWPFUserControl
    {
        public WPFAccountList()
        {
            InitializeComponent();
            this.InitThemes();

            this.Loaded += WPFAccountList_Loaded;
        }

        private void WPFAccountList_Loaded(object sender, RoutedEventArgs e)
        {
            _InitData();
        }

        /// <summary>
        /// Replaces ItemsSource with the full server list; on failure the previous items stay in
        /// place.
        /// </summary>
        private void _InitData()
        {
            var req = PelraVioRemote.GetWeiShopManageRestRequest();
            var result = req.GET<MAccount[]>("/account");
            if (result.success)
            {
                this.accountList.ItemsSource = result.data;
            }
            else
            {
                SoftEnv.Logger.Error(@"修改子账户信息失败,错误信息：" + result.msg);
                wpfHelper.ShowMessage(result.msg, "");
            }
        }

        private void InitThemes()
        {
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            // Both zero and several selected items fall through to the prompt asking for a single
            // selection.
            if (this.accountList.SelectedItems != null && this.accountList.SelectedItems.Count == 1)
            {
                if(System.Windows.MessageBox.Show("确定删除该子账户么！","系统提示", MessageBoxButton.OKCancel)== MessageBoxResult.OK)
                {
                    // The cast relies on the items being the MAccount objects that _InitData
                    // bound.
                    MAccount account=(MAccount)this.accountList.SelectedItems[0];
                    bool delAccount=this._DeleteAccount(account._id);
                    if(delAccount)
                    {
                        this._InitData();
                    }
                }
            }
            else
            {
                wpfHelper.ShowMessage(@"请选择一项后进行操作", "");
            }
        }

        /// <summary>
        /// Shows the server message whether the delete succeeds or fails, and returns the success
        /// flag so the caller reloads only after a successful deletion.
        /// </summary>
        private bool _DeleteAccount(String _id)
        {
            var req = PelraVioRemote.GetWeiShopManageRestRequest();
            req.AddUrlSegment("account_id", _id);
            var result = req.DELETE("/account/{account_id}");
            if (result.success)
            {
                wpfHelper.ShowMessage(result.msg, "");
            }
            else
            {
                SoftEnv.Logger.Error(@"修改子账户信息失败,错误信息：" + result.msg);
                wpfHelper.ShowMessage(result.msg, "");
            }
            return result.success;
        }

        private void btEdit_Click(object sender, RoutedEventArgs e)
        {
            if (this.accountList.SelectedItems != null && this.accountList.SelectedItems.Count == 1)
            {
                MAccount account = (MAccount)this.accountList.SelectedItems[0];

                // Passing the id puts the editor into edit mode, where it fetches that account
                // when loaded.
                var frm = new Edit.UCAccountEdit(account._id);

                // The first application window is used as the dialog's owner. Only an explicit
                // true result triggers a reload; false and null do not.
                bool? rlt = wpfHelper.ShowDModalWindow("编辑子账户", frm, Application.Current.Windows[0]);
                if (rlt == true)
                {
                    this._InitData();
                }
            }
            else
            {
                wpfHelper.ShowMessage(@"请选择一项后进行操作", "");
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // With no id the editor opens in create mode.
            var frm = new Edit.UCAccountEdit();

            bool? rlt = wpfHelper.ShowDModalWindow("添加子账户", frm, Application.Current.Windows[0]);

            if (rlt == true)
            {
                this._InitData();
            }
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            this._InitData();
        }
    }
}
