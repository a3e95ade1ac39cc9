/*
 * Collects free-text feedback, checks that it is filled in, and posts it to the shop's feedback
 * endpoint without blocking the UI. The OK handler validates first and saves only when validation
 * returns an empty message. The save shows a busy indicator and sends the trimmed text on a
 * worker. It then returns to the UI thread to clear the box on success, or to log and report the
 * error.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;
using Microsoft.Win32;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;

namespace PelraVio.Main.FeedBack
{
    /// <summary>
    /// WPFFeedBack.xaml 的交互逻辑
    /// </summary>
    public partial class WPFFeedBack : KWPFUserControl
    {
        /// <summary>
        /// 微网站相册对象
        /// </summary>
        public MGallery gallery { get; set; }

        public WPFFeedBack()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(WPFFeedBack_Loaded);
        }

        void WPFFeedBack_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void sbOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty string means the text passed validation; any other value is the message
            // shown to the user.
            string msg = ValidateFeedBack();
            if (string.IsNullOrEmpty(msg))
            {
                _SaveFeedBack();
            }
            else
            {
                wpfHelper.ShowMessage(msg, "");
            }
        }

        /// <summary>
        /// 保存反馈
        /// </summary>
        private void _SaveFeedBack()
        {
            this.biSave.BusyContent = "正在保存数据，请稍后...";
            this.biSave.IsBusy = true;
            //异步方式保存反馈
            ThreadPoolHelper.QueueUserWorkItem<WPFFeedBack, string>((ts, feedback) =>
            {
                // Runs on the worker, so it uses only the captured control and text; shop_id fills
                // the {shop_id} placeholder in the POST path.
                SRestRequest rest = PelraVioRemote.GetWeiShopManageRestRequest();
                rest.AddParameter("content", feedback);
                rest.AddUrlSegment("shop_id", SoftEnv.Shop._id);
                IResult r = rest.POST("/shop/{shop_id}/feedback");
                // Invoke marshals back to the dispatcher thread, which must happen before biSave,
                // the text box or the message helper are touched.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.biSave.IsBusy = false;
                    if (r.success)
                    {
                        // The box is cleared only on success, so a failed submission keeps the
                        // user's text for another try.
                        this.tbFeedBack.Text = "";
                        ts.wpfHelper.ShowMessage("提交成功,谢谢你对我们的支持！", "");
                    }
                    else
                    {
                        SoftEnv.Logger.Error(r.msg);
                        ts.wpfHelper.ShowMessage("提交意见出错,请稍后重试！", "");
                    }
                }));
            }, this, tbFeedBack.Text.Trim());
        }

        /// <summary>
        /// 验证反馈信息是否填写完整
        /// </summary>
        /// <returns>验证错误消息</returns>
        private string ValidateFeedBack()
        {
            //验证反馈内容是否填写
            string kkmsg = "";

            // kkmsg starts empty, so the required-field check on the raw text box content always
            // decides the result.
            kkmsg = (string.IsNullOrEmpty(kkmsg)) ? PelraVio.WPFControls._Lib.Validate.KKWPFControlsValidator.CheckRequire(
                this.tbFeedBack.Text,
                "建议"
            ) : kkmsg;

            return kkmsg;
        }
    }
}
