/*
 * Edits the name of a voucher user. Passing an instance to the constructor puts the control in
 * edit mode, and passing none puts it in add mode. The name is checked on the UI thread, then sent
 * on a worker thread as a PUT to the user's path or a POST to /user. The host window closes with
 * true only when the service reports success.
 */
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using PelraVio.SDK;

namespace PelraVio.Main.VoucherUser.Editors
{
    /// <summary>
    /// UCVoucherUserEditor.xaml 的交互逻辑
    /// </summary>
    public partial class UCVoucherUserEditor : KWPFUserControl
    {

        /// <summary>
        /// 编辑时传到编辑控件上的代金卡用户实例
        /// </summary>
        public MVoucherUser mVoucherUser { get; set; }

        /// <summary>
        /// 编辑控件的编辑模式
        /// </summary>
        public PopMode EditMode { get; set; }

        public UCVoucherUserEditor(MVoucherUser voucher = null)
        {
            InitializeComponent();
            if (voucher != null)
            {
                // Only _id and name are copied into a new instance, so edits bound through the
                // data context never change the caller's object.
                mVoucherUser = new MVoucherUser
                {
                    _id = voucher._id,
                    name = voucher.name
                };
            }
            this.Loaded += UCVoucherUserEditor_Loaded;
        }
        /// <summary>
        /// 加载完成后开始加载数据
        /// </summary>
        private void UCVoucherUserEditor_Loaded(object sender, RoutedEventArgs e)
        {
            _initData();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void _initData()
        {
            if (mVoucherUser == null)
            {
                // The mode is decided by whether an instance exists when the control loads.
                // btnSave_Click may create one later, but the mode then stays Add.
                EditMode = PopMode.Add;
            }
            else
            {
                EditMode = PopMode.Edit;
            }
            _InitVoucherUser(mVoucherUser);
        }

        /// <summary>
        /// 将实例设为数据上下文
        /// </summary>
        private void _InitVoucherUser(MVoucherUser mVoucherUser = null)
        {
            // In add mode this sets the data context to null.
            this.DataContext = mVoucherUser;
        }

        /// <summary>
        /// 提交信息
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // An empty name stops here and nothing is sent.
            if (string.IsNullOrEmpty(tbName.Text))
            {
                wpfHelper.ShowMessage("名称必须输入");
                return;
            }
            if (this.mVoucherUser == null)
            {
                // The instance created in add mode has no _id, and the POST path below does not
                // use one.
                this.mVoucherUser = new MVoucherUser();
            }
            this.mVoucherUser.name = tbName.Text;
            SaveVoucher(this.mVoucherUser);
        }

        /// <summary>
        /// 保存代金卡用户名称
        /// </summary>
        private void SaveVoucher(MVoucherUser mVoucherUser)
        {
            busyIndicator.BusyContent = "正在提交数据,请稍后...";
            busyIndicator.IsBusy = true;
            // The instance reaches the worker as sVoucherUser, and EditMode is read there as
            // _initData set it.
            ThreadPoolHelper.QueueUserWorkItem((UCVoucherUserEditor ts, MVoucherUser sVoucherUser) =>
            {
                var request = PelraVioRemote.GetWeiShopManageRestRequest();
                request.AddParameter("name", sVoucherUser.name);
                IResult<MVoucherUser> r;
                if (EditMode == PopMode.Edit)
                {
                    request.AddUrlSegment("voucherUser_id", sVoucherUser._id);
                    r = request.PUT<MVoucherUser>("/user/{voucherUser_id}");
                }
                else
                {
                    r = request.POST<MVoucherUser>("/user");
                }
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    // On success the window closes with true. On failure the service message is
                    // logged and shown, and the form stays open for another try.
                    if (r.success)
                    {
                        wpfHelper.ShowMessage("修改地址成功");
                        wpfHelper.CloseOwnerForm(true);
                    }
                    else
                    {
                        SoftEnv.Logger.Info("修改失败" + r.msg);
                        wpfHelper.ShowMessage("修改未完成" + r.msg);
                    }
                }));
            }, this, mVoucherUser);
        }
    }
}
