/*
 * Changes the logged-in user's password through ShopDAL.ChangePassword. Each password field exists
 * twice, as a TextBox and as a PasswordBox, and SoftEnv.PassWordBoxIsTextBox decides which set is
 * shown and read, on load as well as when validating and saving. With noPassword set, the
 * old-password field is hidden and skipped by validation.
 */
using PelraVio.SDK;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Resources;
using Mivinex.Threading;
using System.Windows;
using System.Windows.Controls;

namespace PelraVio.Main.Passports
{
    public partial class WPFUpdatePassport : KWPFUserControl
    {
        public WPFUpdatePassport()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(WPFUpdatePassport_Loaded);
        }

        /// <summary>
        /// True when the login has no password yet: then no old password is asked for.
        /// </summary>
        private readonly bool noPassword;

        /// <summary>
        /// Chains to the parameterless constructor, which builds the controls and subscribes
        /// Loaded. The field is assigned afterwards but before Loaded can fire, so the handler sees
        /// it.
        /// </summary>
        public WPFUpdatePassport(bool noPassword) : this()
        {
            this.noPassword = noPassword;
        }

        void WPFUpdatePassport_Loaded(object sender, RoutedEventArgs e)
        {
            _initPasswordBoxOrTextBox();
            // Runs after _initPasswordBoxOrTextBox, which would otherwise make one of the
            // old-password boxes visible again.
            if (noPassword)
            {
                this.lbPassword_old.Visibility = Visibility.Collapsed;
                this.password_old.Visibility = Visibility.Collapsed;
                this.tbPassword_old.Visibility = Visibility.Collapsed;
            }
        }

        private void _initPasswordBoxOrTextBox()
        {
            // Hidden, unlike Collapsed, keeps the layout space of the unused boxes.
            if (SoftEnv.PassWordBoxIsTextBox)
            {
                //密码
                this.tbPassword_old.Visibility = Visibility.Visible; //表示
                this.tbPassword_new.Visibility = Visibility.Visible;
                this.tbPassword_confirm.Visibility = Visibility.Visible;
                this.password_new.Visibility = Visibility.Hidden; //不显示
                this.password_old.Visibility = Visibility.Hidden;
                this.password_confirm.Visibility = Visibility.Hidden;
            }
            else
            {

                this.tbPassword_old.Visibility = Visibility.Hidden; //不显示
                this.tbPassword_new.Visibility = Visibility.Hidden;
                this.tbPassword_confirm.Visibility = Visibility.Hidden;
                this.password_new.Visibility = Visibility.Visible; //表示
                this.password_old.Visibility = Visibility.Visible;
                this.password_confirm.Visibility = Visibility.Visible;

            }
        }

        private void sbOK_Click(object sender, RoutedEventArgs e)
        {
            string msg = InputsValidate();

            if (!string.IsNullOrEmpty(msg))
            {
                SoftEnv.Logger.Warn("修改密码输入验证失败,提示信息：" + msg + ".");
                wpfHelper.ShowMessage(msg);
                return;
            }
            else
            {
                // Only the old and new passwords go to ChangePassword, with the passport id; the
                // confirmation was already matched in InputsValidate. With noPassword, the hidden
                // old box is read and sent as it stands.
                string pwdOld = SoftEnv.PassWordBoxIsTextBox ? tbPassword_old.Text : password_old.Password;
                string pwdNew = SoftEnv.PassWordBoxIsTextBox ? tbPassword_new.Text : password_new.Password;
                string pwdConfirm = SoftEnv.PassWordBoxIsTextBox ? tbPassword_confirm.Text : password_confirm.Password;

                var result = wpfHelper.ShopDAL.ChangePassword(pwdOld, pwdNew, wpfHelper.Passport._id);
                if (result.success)
                {
                    SoftEnv.Logger.Debug("密码修改成功");
                    wpfHelper.ShowMessage("密码修改成功");
                }
                else
                {
                    SoftEnv.Logger.Error("密码修改失败,错误信息：" + result.msg);
                    wpfHelper.ShowMessage(result.msg);
                }
            }
        }

        private string InputsValidate()
        {
            string msg = "";
            string pwdOld = SoftEnv.PassWordBoxIsTextBox ? tbPassword_old.Text : password_old.Password;
            string pwdNew = SoftEnv.PassWordBoxIsTextBox ? tbPassword_new.Text : password_new.Password;
            string pwdConfirm = SoftEnv.PassWordBoxIsTextBox ? tbPassword_confirm.Text : password_confirm.Password;

            // The old password gets the same format and length checks as the new one, but only
            // when the login already has a password.
            if (!noPassword)
            {
                msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckPwd(pwdOld, "密码") : msg;
                msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckLength(pwdOld, "密码", 12, 6) : msg;
            }

            // Each check runs only while msg is empty, so the message of the first failure is
            // returned. The confirmation must pass its own format and length checks before it is
            // compared with the new password.
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckPwd(pwdNew, "新密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckLength(pwdNew, "新密码", 12, 6) : msg;

            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckPwd(pwdConfirm, "确认密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckLength(pwdConfirm, "确认密码", 12, 6) : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckConfirmValue(pwdNew, pwdConfirm, "新密码", "确认密码") : msg;
            return msg;
        }
    }
}
