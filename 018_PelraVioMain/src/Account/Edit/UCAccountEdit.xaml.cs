/*
 * A user control that creates a new sub-account or edits an existing one through the remote
 * account endpoints. When the control is loaded, it first shows role checkboxes according to
 * SoftEnv feature flags and picks plain-text or masked password inputs. It then decides the mode
 * from AccountId: create binds an empty MAccount, while edit fetches the account and ticks its
 * role checkboxes. Saving validates the inputs, collects the ticked roles as strings, and either
 * POSTs a new account or PUTs the existing one. On success it closes the owning window with true,
 * which callers use to reload their data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using Mivinex.Resources;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib;
using PelraVio.SDK;

namespace PelraVio.Main.Account.Edit
{
    /// <summary>
    /// UCAccountEdit.xaml 的交互逻辑
    /// </summary>
    public partial class UCAccountEdit : KWPFUserControl
    {
        /// <summary>
        /// Returns the same caption in both create and edit mode; it does not look at EditMode.
        /// </summary>
        public override string Title
        {
            get
            {
                return @"添加子账户";
            }
        }

        /// <summary>
        /// The id is only stored here; whether the control creates or edits is decided later, in
        /// the Loaded handler.
        /// </summary>
        public UCAccountEdit(string accountId = null )
        {
            InitializeComponent();

            AccountId = accountId;

            // Because the remote fetch and mode choice wait for Loaded, an AccountId assigned
            // after construction but before the control is shown still takes effect.
            this.Loaded += UCAccountEdit_Loaded;
        }

        private void UCAccountEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // Role visibility and the choice of password controls are set before any account data
            // is bound. Hiding role_advice afterwards is not undone, because _initLevelAccess
            // never touches that checkbox.
            _initLevelAccess();
            _initPasswordBoxOrTextBox();
            if (!SoftEnv.OpenIM)
            {
                this.role_advice.Visibility = Visibility.Collapsed;
            }

            // An empty string counts as no id, the same as null, so it also selects create mode.
            if (string.IsNullOrEmpty(AccountId))
            {
                this.EditMode = PopMode.Create;
                _InitCreate();
            }
            else
            {
                this.EditMode = PopMode.Edit;
                _InitEdit();
            }
        }

        /// <summary>
        /// Only ever switches optional role checkboxes to Visible when their flag is set. It never
        /// collapses one, so a checkbox whose flag is off keeps its existing visibility.
        /// </summary>
        private void _initLevelAccess()
        {
            if (SoftEnv.OpenWeiXiangBen)
            {
                this.role_application.Visibility = Visibility.Visible;
            }
            if (SoftEnv.OpenCoupon)
            {
                this.role_coupon.Visibility = Visibility.Visible;
            }
            if (SoftEnv.OpenGift)
            {
                this.role_marketing.Visibility = Visibility.Visible;
            }
            if (SoftEnv.OpenWeiShop)
            {
                this.role_shop.Visibility = Visibility.Visible;
            }
            if (SoftEnv.OpenBespeak)
            {
                this.role_bespeak.Visibility = Visibility.Visible;
            }
            if (SoftEnv.OpenWeiMovie)
            {
                this.role_weimovie.Visibility = Visibility.Visible;
            }
            if (SoftEnv.OpenInvitation)
            {
                this.role_invitation.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Exactly one pair of inputs is visible. Hidden, unlike Collapsed, keeps their layout
        /// space. The same flag decides which pair save_Click and InputsValidate read.
        /// </summary>
        private void _initPasswordBoxOrTextBox()
        {
            if (SoftEnv.PassWordBoxIsTextBox)
            {
                this.tbaccountPassword.Visibility = Visibility.Visible;
                this.tbaccountConfirmPassword.Visibility = Visibility.Visible;
                this.accountPassword.Visibility = Visibility.Hidden;
                this.accountConfirmPassword.Visibility = Visibility.Hidden;
            }
            else
            {
                this.tbaccountPassword.Visibility = Visibility.Hidden;
                this.tbaccountConfirmPassword.Visibility = Visibility.Hidden;
                this.accountConfirmPassword.Visibility = Visibility.Visible;
                this.accountPassword.Visibility = Visibility.Visible;
            }
        }

        private void _InitEdit()
        {
            var req = PelraVioRemote.GetWeiShopManageRestRequest();
            // The {account_id} placeholder in the GET path below is filled from this segment.
            req.AddUrlSegment("account_id", AccountId);

            var result = req.GET<MAccount>("/account/{account_id}");
            if (result.success)
            {
                // Edit mode shows accountName and collapses tbAccountName, and save_Click reads
                // the name from accountName in this mode.
                this._InitControlData(result.data);
                this.tbAccountName.Visibility = Visibility.Collapsed;
                this.accountName.Visibility = Visibility.Visible;
            }
            else
            {
                SoftEnv.Logger.Error(@"修改子账户信息失败,错误信息：" + result.msg);
                wpfHelper.ShowMessage(result.msg, "");
                this.DataContext = result.data;
            }
        }

        /// <summary>
        /// Each checkbox is ticked when the account's role list contains its string. role_weimovie
        /// maps to "movie", not "weimovie". Example: roles ["shop","movie"] tick only role_shop and
        /// role_weimovie.
        /// </summary>
        private void _InitControlData(MAccount maccount)
        {
            this.DataContext = maccount;
            this.role_application.IsChecked = maccount.role.Contains("application");
            this.role_shop.IsChecked = maccount.role.Contains("shop");
            this.role_marketing.IsChecked = maccount.role.Contains("marketing");
            this.role_weishop.IsChecked = maccount.role.Contains("weishop");
            this.role_weianalysis.IsChecked = maccount.role.Contains("weianalysis");
            this.role_advice.IsChecked = maccount.role.Contains("advice");
            this.role_coupon.IsChecked = maccount.role.Contains("coupon");
            this.role_bespeak.IsChecked = maccount.role.Contains("bespeak");
            this.role_invitation.IsChecked = maccount.role.Contains("invitation");
            this.role_weimovie.IsChecked = maccount.role.Contains("movie");
        }

        private void _InitCreate()
        {
            // A fresh MAccount is bound so the form starts empty, and the name is typed into
            // tbAccountName.
            this.DataContext = new MAccount();
            this.tbAccountName.Visibility = Visibility.Visible;
            this.accountName.Visibility = Visibility.Collapsed;
        }

        #region   context

        /// <summary>
        /// Null or empty means create mode. Otherwise the value is used as the {account_id} segment
        /// for both the GET and the PUT.
        /// </summary>
        public String AccountId { get; set; }

        /// <summary>
        /// Set in the Loaded handler, then read by InputsValidate and save_Click to choose the
        /// checks, the name control and the HTTP method.
        /// </summary>
        public PopMode EditMode { get; set; }

        #endregion

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // Any non-empty message aborts before a request is built, so the server never sees
            // input that fails these checks.
            string message = this.InputsValidate();
            if (!string.IsNullOrEmpty(message))
            {
                SoftEnv.Logger.Debug("修改信息输入验证失败,提示信息：" + message + ".");
                wpfHelper.ShowMessage(message, "");
                return;
            }
           // These strings must match those tested in _InitControlData so roles round-trip in edit
           // mode. For example, role_weimovie is sent as "movie".
           List<string> roles = new List<string>(); 
           if (this.role_application.IsChecked == true)
           {
               roles.Add("application");
           }
           if (this.role_shop.IsChecked == true)
           {
               roles.Add("shop");
           }
           if (this.role_marketing.IsChecked == true)
           {
               roles.Add("marketing");
           }
           if (this.role_weishop.IsChecked == true)
           {
               roles.Add("weishop");
           }
           if (this.role_weianalysis.IsChecked == true)
           {
               roles.Add("weianalysis");
           }
           if (this.role_advice.IsChecked == true)
           {
               roles.Add("advice");
           }
           if (this.role_coupon.IsChecked == true)
           {
               roles.Add("coupon");
           }
           if (this.role_bespeak.IsChecked == true)
           {
               roles.Add("bespeak");
           }
           if (this.role_weimovie.IsChecked == true)
           {
               roles.Add("movie");
           }
           if (this.role_invitation.IsChecked == true)
           {
               roles.Add("invitation");
           }
            

            // One request carries mobile, password and role for both modes; only name, the URL
            // segment and the method differ per branch.
            var req = PelraVioRemote.GetWeiShopManageRestRequest();
            req.AddParameter("mobile", this.accountMobile.Text.ToString());
            var passWord = SoftEnv.PassWordBoxIsTextBox ? this.tbaccountPassword.Text : this.accountPassword.Password;
            // A blank password is not sent. Since InputsValidate requires a password only in
            // create mode, an edit with both fields blank sends no password parameter.
            if (!string.IsNullOrEmpty(passWord))
            {
                req.AddParameter("password", passWord);
            }
            req.AddArray("role", roles.ToArray());
            
            if (EditMode == PopMode.Create)
            {
                req.AddParameter("name", this.tbAccountName.Text);
                var resultCreate = req.POST("/account");
                if (resultCreate.success)
                {
                    wpfHelper.ShowMessage(resultCreate.msg, "");
                    // Closing with true makes WPFAccountList's ShowDModalWindow return true, so
                    // the list reloads.
                    wpfHelper.CloseOwnerForm(true);
                }
                else
                {
                    SoftEnv.Logger.Error(@"添加子账户信息失败,错误信息：" + resultCreate.msg);
                    wpfHelper.ShowMessage(resultCreate.msg, "");
                }
            }
            else
            {
                // Edit mode sends the name from accountName, the control made visible by
                // _InitEdit.
                req.AddParameter("name", this.accountName.Text);
                req.AddUrlSegment("account_id", this.AccountId);
                var resultEdit = req.PUT("/account/{account_id}");
                if (resultEdit.success)
                {
                    wpfHelper.ShowMessage(resultEdit.msg, "");
                    wpfHelper.CloseOwnerForm(true);
                }
                else
                {
                    SoftEnv.Logger.Error(@"修改子账户信息失败,错误信息：" + resultEdit.msg);
                    wpfHelper.ShowMessage(resultEdit.msg, "");
                }
            }
        }

        #region InputsValidate 输入数据类型验证

        /// <summary>
        /// InputsValidate 输入数据类型验证
        /// </summary>
        /// <returns></returns>
        private string InputsValidate()
        {
            // Each check runs only while message is still empty, so the first failure is returned.
            // The order is: name (create only), required passwords (create only), password format,
            // match, then mobile.
            string message = "";
            if (this.EditMode == PopMode.Create)
            {
                // In create mode the name is typed into tbAccountName, the name that save sends.
                message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(this.tbAccountName.Text, "用户名") : message;
            }
            string passWord = SoftEnv.PassWordBoxIsTextBox ? this.tbaccountPassword.Text : this.accountPassword.Password;
            string confirPassWord = SoftEnv.PassWordBoxIsTextBox ? this.tbaccountConfirmPassword.Text : this.accountConfirmPassword.Password;
            if (EditMode == PopMode.Create)
            {
                message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(passWord, "密码") : message;
                message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(confirPassWord, "确认密码") : message;
            }
            // Format and match checks run in both modes, including an edit where the password
            // fields were left blank.
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckPwd(passWord, "密码") : message;
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckPwd(confirPassWord, "确认密码") : message;
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckConfirmValue(passWord, confirPassWord, "密码", "确认密码") : message;
            // Mobile is checked last, so a missing mobile is reported only once every password
            // check passes.
            message = string.IsNullOrEmpty(message) ? KKWPFControlsValidator.CheckRequire(accountMobile.Text, "手机") : message;
            return message;
        }
        #endregion

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing with false makes the caller skip its reload.
            wpfHelper.CloseOwnerForm(false);
        }
    }
}
