/*
 * Shows an array of shop music items and switches between the list and an empty message depending
 * on whether the array has entries. A click on an item's delete button asks for confirmation,
 * raises the busy indicator and sends a REST DELETE on a thread-pool thread. The result is passed
 * back to the UI thread through the dispatcher. Success calls the handlers subscribed to
 * RefreshAction, and failure logs and shows the server message. Subscribers are held in the
 * private bw delegate, which RefreshAction updates with a compare-and-swap loop.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Windows.Controls;
using Mivinex.Resources;
using Mivinex.Threading;
using PelraVio.Shop.Remote;
using PelraVio.SDK.Models;
using Mivinex.Net.Restful;

namespace PelraVio.Main.Music.Lists {
    /// <summary>
    /// 用户列表加载控件
    /// </summary>
    public partial class UCMusicList {
        public UCMusicList() {
            InitializeComponent();
        }
        public MShopMusic[] ItemSource {
            get {
                lsDataList.Visibility = Visibility.Visible;
                return (MShopMusic[])lsDataList.ItemsSource;
            }
            // Assigning null or an empty array hides the list and shows tbEmptyMsg; an array of
            // three items shows the list and collapses the message.
            set {
                lsDataList.Visibility = Visibility.Visible;
                lsDataList.ItemsSource = value;
                if ((MShopMusic[])lsDataList.ItemsSource != null && ((MShopMusic[])lsDataList.ItemsSource).Count() > 0) {
                    lsDataList.Visibility = Visibility.Visible;
                    tbEmptyMsg.Visibility = Visibility.Collapsed;
                } else {
                    lsDataList.Visibility = Visibility.Collapsed;
                    tbEmptyMsg.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Shared click handler for the item templates: the sender Grid's Tag holds the item, and
        /// e.Source names the clicked element. Only "btDelete" acts, and the event is marked
        /// handled in every case so it does not bubble further.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            var rootElement = sender as Grid;
            var target = e.Source as FrameworkElement;
            var MShopMusic = (MShopMusic)rootElement.Tag;
            var strElementName = target.Name;
            switch (strElementName) {
                case "btDelete":
                    _DeleteInfo(MShopMusic);
                    break;
            }
            e.Handled = true;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="MShopMusic"></param>
        private void _DeleteInfo(MShopMusic MShopMusic) {
            // Cancelling the confirmation returns before the busy indicator is raised, so no
            // request is sent.
            var confirm = wpfHelper.ShowConfirm("是否删除该音乐？");
            if (!confirm)
                return;
            busyIndicator.BusyContent = "正在删除，请稍后。";
            busyIndicator.IsBusy = true;
            // The blocking REST call runs on a pool thread so the UI stays responsive; the control
            // is passed in as ts, and every UI change goes through ts.Dispatcher.Invoke.
            ThreadPoolHelper.QueueUserWorkItem<UCMusicList, MShopMusic>((ts, a) => {
                if (MShopMusic != null) {
                    var rest = PelraVioRemote.GetShopClientRestRequest();
					// The item's id fills the {music_id} placeholder in the path used by the
					// DELETE below.
					rest.AddUrlSegment("music_id", MShopMusic._id);
                    IResult res = rest.DELETE("/music/{music_id}");
					ts.Dispatcher.Invoke(new Action(() => {
                                             // The busy indicator is cleared first, so it goes
                                             // away on both success and failure.
                                             ts.busyIndicator.IsBusy = false;
                                             if (res.success) {
                                                 PelraVio.SDK.SoftEnv.Logger.Info("音乐" + MShopMusic.name + "删除成功！");
                                                 // bw stays null until something subscribes to
                                                 // RefreshAction, hence the check before calling it.
                                                 if (bw != null) {
                                                     bw();
                                                 }
                                             } else {
                                                 SDK.SoftEnv.Logger.Info("音乐" + MShopMusic.name + "删除失败，错误信息：" + res.msg);
                                                 ts.wpfHelper.ShowMessage(res.msg, "");
                                             }
                                         })
						);
                } else {
					ts.Dispatcher.Invoke(new Action(() => {
								ts.busyIndicator.IsBusy = false;
								ts.wpfHelper.ShowMessage("你要删除的音乐不存在，或者已被删除，请刷新后重试！", "");
						}));
                }
            }, this, MShopMusic);
        }
        /// <summary>
        /// Each accessor builds a new combined delegate from the current bw and stores it with
        /// CompareExchange only if bw has not changed in the meantime. If another thread changed bw
        /// first, the loop retries with the newer value, so concurrent subscribe and unsubscribe
        /// calls don't overwrite each other.
        /// </summary>
        public event Action RefreshAction {
            add {
                Action l = bw;
                Action a;
                do {
                    a = l;
                    Action b = (Action)Delegate.Combine(a, value);
                    l = System.Threading.Interlocked.CompareExchange(ref bw, b, a);
                } while (l != a);
            }
            remove {
                Action l = bw;
                Action a;
                do {
                    a = l;
                    Action b = (Action)Delegate.Remove(a, value);
                    l = System.Threading.Interlocked.CompareExchange(ref bw, b, a);
                } while (l != a);
            }
        }
        private Action bw;
    }
}
