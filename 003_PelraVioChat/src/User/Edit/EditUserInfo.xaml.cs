/*
 * A dialog for editing the remark on a friend relation. On load the relation becomes the
 * DataContext, so the XAML bindings show its fields. Saving validates the typed nickname and sends
 * it as friend.remark in a PUT. A busy indicator covers the dialog until the reply arrives. A
 * successful save closes the owner form with true, and a failure shows a message and leaves the
 * dialog open.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PelraVio.SDK.Models.IM;
using PelraVio.SDK.Models;
using System.Windows;
using Mivinex.Net.Restful;
using PelraVio.Shop.Remote;
using Mivinex.Threading;

namespace PelraVio.Chat.User.Edit
{
    /// <summary>
    /// EditUserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class EditUserInfo
    {
        public MIMRelation mRelation { get; set; }
        public EditUserInfo(MIMRelation mRelation)
        {
            InitializeComponent();
            this.mRelation = mRelation;
            this.Loaded += EditUserInfo_Loaded;
        }

        private void EditUserInfo_Loaded(object sender, RoutedEventArgs e)
        {
            _initData();
        }
        /// <summary>
        /// 填充数据
        /// </summary>
        private void _initData()
        {
            if (mRelation != null)
            {
                // The bindings in the XAML read from the relation itself, so nothing is copied
                // into the controls by hand.
                this.DataContext = this.mRelation;
            }
            else
            {
                // With no relation only a message is shown and the dialog stays open.
                wpfHelper.ShowMessage("获取用户信息失败，请稍后重试","");
            }
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            String remark = this.tbNickName.Text;
            // Whitespace-only input is rejected. Accepted text is sent untrimmed, including any
            // leading or trailing spaces.
            if (String.IsNullOrEmpty(this.tbNickName.Text) || String.IsNullOrWhiteSpace(this.tbNickName.Text))
            {
                wpfHelper.ShowMessage("昵称必须输入","");
                return;
            }
            SaveNickName(remark);
        }

        private void SaveNickName(String nickName)
        {
            busyIndicator.BusyContent = "正在提交数据,请稍后...";
            // The indicator stays on until the dispatcher callback clears it, whether the save
            // succeeds or fails.
            busyIndicator.IsBusy = true;

            // Runs the PUT off the UI thread; the result is handled back on the UI thread, where
            // a saved remark closes the dialog with true.
            ThreadPoolHelper.QueueUserWorkItem<EditUserInfo, String>((ts, nn) =>
            {
                var request = PelraVioRemote.GetShopIMRestRequest();
                request.AddParameter("friend.remark", nn);
                request.AddUrlSegment("relation_id", mRelation._id);
                var result = request.PUT("/relationship/{relation_id}");
                // The reply is handled through the dispatcher because controls may only be touched
                // on the UI thread.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    if (result.success)
                    {
                        ts.wpfHelper.CloseOwnerForm(true);
                    }
                    else
                    {
                        ts.wpfHelper.ShowMessage("保存失败", "");
                    }
                }));
            }, this, nickName);
        }
    }
}
