/*
 * Asks the server to send a password reset for an email address. The constructor can prefill the
 * field. The OK click validates it, posts it as the email parameter to /resetpassword
 * synchronously on the UI thread, and shows the server's message on success or a failure prefix
 * followed by the message otherwise.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using Microsoft.Windows.Controls;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PelraVio.Main.Passports
{
    public partial class WPFForgotPassword : KWPFUserControl
    {
        public WPFForgotPassword(string email = null)
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(email))
            {
                username.Text = email;
            }
        }

        private void sbOK_Click(object sender, RoutedEventArgs e)
        {
            string msg = InputsValidate();

            if (!string.IsNullOrEmpty(msg))
            {
                SoftEnv.Logger.Warn("找回密码输入验证失败,提示信息：" + msg + ".");
                wpfHelper.ShowMessage(msg);
            }
            else
            {
                SRestRequest restGroup = PelraVioRemote.GetWeiShopManageRestRequest();
                restGroup.AddParameter("email", username.Text);
                var resultQ = restGroup.POST("/resetpassword");
                if (resultQ.success)
                {
                    SoftEnv.Logger.Info("提交重置密码请求成功," + resultQ.msg);
                    wpfHelper.ShowMessage(resultQ.msg);
                }
                else
                {
                    wpfHelper.ShowMessage("重置密码请求失败" + resultQ.msg);
                }
            }
        }

        private string InputsValidate()
        {
            string msg = "";
            // The required check runs first, so an empty box gets that message instead of a format
            // error. The format check runs only on a non-empty value.
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(this.username.Text, "邮箱") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckEmail(this.username.Text, "邮箱") : msg;
            return msg;
        }
    }
}
