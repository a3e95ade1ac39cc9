/*
 * A WPF user control that lists shop addresses and offers per-row edit and delete actions.
 * Assigning the address array switches between the list and an empty-state message. Button clicks
 * bubble up to a row Grid whose Tag holds the address. Editing opens a modal editor, and deleting
 * sends a REST DELETE from a pool thread, then returns to the UI thread. After a confirmed edit or
 * a successful delete, subscribers of RefreshAction are invoked, and they are expected to reload
 * the data.
 */
using PelraVio.SDK.Models.Shop;
using PelraVio.Shop.Remote;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Threading;
using PelraVio.SDK;

namespace PelraVio.Main.Shop.Address.Lists
{
    /// <summary>
    /// UCAddressList.xaml 的交互逻辑
    /// </summary>
    public partial class UCAddressList : PelraVio.WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        public UCAddressList()
        {
            InitializeComponent();

        }

        #region 对外属性

        public PelraVio.SDK.Models.Shop.MShopAddress[] ItemSource
        {
            get
            {
                this.lsDataList.Visibility = System.Windows.Visibility.Visible;
                return (PelraVio.SDK.Models.Shop.MShopAddress[])this.lsDataList.ItemsSource;
            }
            set
            {
                // The list is made visible before the check, and the code below decides the final
                // state of both the list and the empty message.
                this.lsDataList.Visibility = System.Windows.Visibility.Visible;
                this.lsDataList.ItemsSource = value;


                //判断是否有地址列表，没有默认显示一条信息
                if (this.lsDataList.ItemsSource != null)
                {
                    // Each item is cast to MShopAddress, so the source must hold only that type.
                    // For example, an empty array gives a count of 0 and falls through to show the
                    // message.
                    if (this.lsDataList.ItemsSource.Cast<PelraVio.SDK.Models.Shop.MShopAddress>().Count() > 0)
                    {
                        this.lsDataList.Visibility = System.Windows.Visibility.Visible;
                        this.tbEmptyMsg.Visibility = System.Windows.Visibility.Hidden;
                        return;
                    }
                }

                // This is reached for a null source or an empty one, which hides the list and
                // shows tbEmptyMsg.
                this.lsDataList.Visibility = System.Windows.Visibility.Hidden;
                this.tbEmptyMsg.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion

        #region 工具箱处理

        /// <summary>
        /// The handler sits on the row Grid, so the sender is that Grid and e.Source is the button
        /// that raised the click. The button is told apart by its XAML name.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Grid target = sender as Grid;
            FrameworkElement element = e.Source as FrameworkElement;
            PelraVio.SDK.Models.Shop.MShopAddress MShopAddress = (PelraVio.SDK.Models.Shop.MShopAddress)target.Tag;
            switch (element.Name)
            {
                case "btDelete":
                    this._DeleteInfo(MShopAddress);
                    break;
                case "btEdit":
                    this._EditInfo(MShopAddress, target);
                    break;
            }

            // The event is marked handled for any button name, even one with no matching case, so
            // the click bubbles no further.
            e.Handled = true;
        }

        private void _EditInfo(PelraVio.SDK.Models.Shop.MShopAddress MShopAddress, Grid grid)
        {
            PelraVio.Main.Shop.Address.Editors.UCAddressEditor ucAddressEditor = new PelraVio.Main.Shop.Address.Editors.UCAddressEditor(MShopAddress);
            // The editor's dialog result drives the refresh, and the dialog is owned by the
            // application's first window.
            bool? dresult = this.wpfHelper.ShowDModalWindow("编辑地址信息", ucAddressEditor, Application.Current.Windows[0]);
            // Only true triggers a refresh. A false or null result, as from a cancelled dialog,
            // leaves the list untouched.
            if (dresult == true)
            {
                if (this._RefreshAction != null)
                {
                    this._RefreshAction();
                }
            }
        }

        private void _DeleteInfo(MShopAddress MShopAddress)
        {
            if (this.wpfHelper.ShowConfirm("是否删除该地址？"))
            {
                // The busy indicator stays set until one of the dispatcher callbacks below clears
                // it.
                this.busyIndicator.BusyContent = "正在删除，请稍后。";
                this.busyIndicator.IsBusy = true;
                Action<PelraVio.Main.Shop.Address.Lists.UCAddressList, PelraVio.SDK.Models.Shop.MShopAddress> act = (ts, a) =>
                {
                    if (MShopAddress != null)
                    {
                        // This runs on a thread-pool thread, so the blocking REST call does not
                        // freeze the UI.
                        var req = PelraVioRemote.GetWeiShopManageRestRequest();
                        req.AddUrlSegment("address_id", MShopAddress._id);

                        var rsResult = req.DELETE("/address/{address_id}");
                        // The busy indicator, logger messages and dialogs are touched through the
                        // Dispatcher because WPF elements belong to the UI thread.
                        this.Dispatcher.Invoke(() =>
                        {
                            this.busyIndicator.IsBusy = false;
                            if (rsResult.success == true)
                            {
                                SoftEnv.Logger.Info("地址删除成功！");
                                if (this._RefreshAction != null)
                                {
                                    this._RefreshAction();
                                }
                            }
                            else
                            {
                                SoftEnv.Logger.Info("地址删除失败，错误信息：" + rsResult.msg);
                                this.wpfHelper.ShowMessage(rsResult.msg, "");
                            }
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.busyIndicator.IsBusy = false;
                            this.wpfHelper.ShowMessage("你要删除的音乐不存在，或者已被删除，请刷新后重试！", "");
                        });
                    }
                };

                Mivinex.Threading.ThreadPoolHelper.QueueUserWorkItem<PelraVio.Main.Shop.Address.Lists.UCAddressList, PelraVio.SDK.Models.Shop.MShopAddress>(act, this, MShopAddress);
            }
        }

        #endregion

        #region 事件 刷新列表

        private Action _RefreshAction;
        public event Action RefreshAction
        {
            add
            {
                Action _act;

                Action _savedHandler;
                do
                {
                    // This is a lock-free add. The current delegate is read, the new handler is
                    // combined with it, and the result is stored only if the field still holds the
                    // value read. If another thread changed it in between, CompareExchange returns
                    // that newer value, the comparison fails and the loop retries with it.
                    _savedHandler = _act = this._RefreshAction;
                    _act = (Action)Delegate.Combine(_act, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this._RefreshAction, _act, _savedHandler) != _savedHandler);
            }
            remove
            {
                Action _act;

                Action _savedHandler;
                do
                {
                    _savedHandler = _act = this._RefreshAction;
                    // This is the same retry loop as add. Removing a handler that is not
                    // subscribed returns the delegate unchanged, so the exchange succeeds at once.
                    _act = (Action)Delegate.Remove(_act, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this._RefreshAction, _act, _savedHandler) != _savedHandler);
            }
        }

        #endregion
    }
}
