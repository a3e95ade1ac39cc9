/*
 * Drives a login and registration control with two tabs. On load it uses PassWordBoxIsTextBox to
 * choose between plain text boxes and password boxes for the password fields, and binds a fresh
 * argument object to each tab. When built with isLogin, it also prefills and locks the account
 * field. Login and Register each run a chain of validators and show the first failure; only when
 * every check passes do they call the shop data layer. A successful login stores the returned
 * passport and closes the owning form. Entering the register tab generates a new four-character
 * code, kept in strVerifyCode and drawn as an image, which Register compares case-insensitively.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PelraVio.SDK.Arguments;
using static PelraVio.SDK.SoftEnv;
using PelraVio.WPFControls._Lib.Validate;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using Brush = System.Drawing.Brush;
using Point = System.Drawing.Point;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.SDK.Models;

namespace PelraVio.Main.Passports
{
    /// <summary>
    /// WPFAccountLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WPFAccountLogin : KWPFUserControl
    {
        /// <summary>
        /// Number of characters in each verification code. It also sets the image width, since
        /// CreateImage allots 21 pixels per character, so 4 gives 84.
        /// </summary>
        private const int iVerifyCodeLength = 4;

        #region 属性
        /// <summary>
        /// Set by the constructor and read in the Loaded handler; when true, the login tab is
        /// prefilled with account_name and the account field is disabled.
        /// </summary>
        public bool isLogin;
        public string account_name;
        /// <summary>
        /// Chooses which control of each password pair is shown and read. Every password read
        /// checks this flag, so it must be set before Loaded runs _initPasswordBoxOrTextBox, or the
        /// visible control and the one read will differ.
        /// </summary>
        public bool PassWordBoxIsTextBox = false;
        public override string Title {
            get {
                return "登录";
            }
        }
        /// <summary>
        /// The code currently shown in the verification image; it is replaced each time
        /// UpdateVerifyCode runs and is compared in Register.
        /// </summary>
        private string strVerifyCode = "";
        #endregion

        #region 构造方法
        /// <summary>
        /// The fields are assigned before InitializeComponent and the Loaded subscription, so the
        /// Loaded handler sees the values passed here.
        /// </summary>
        public WPFAccountLogin(bool isLogin = false, string account_name = "")
        {
            this.isLogin = isLogin;
            this.account_name = account_name;
            InitializeComponent();
            this.Loaded += WPFAccountLogin_Loaded;
        }
        #endregion

        #region 窗口加载时
        private void WPFAccountLogin_Loaded(object sender, RoutedEventArgs e)
        {
            _initPasswordBoxOrTextBox();
            // Each tab gets a new, empty argument object as its binding source; the login one is
            // replaced just below when isLogin is set.
            LoginTab.DataContext = new ALoginShop();
            RegisterTab.DataContext = new ARegisterShop();
            if (isLogin)
            {
                // Replacing the DataContext with a prefilled object puts account_name into the
                // bound email field, and disabling the box keeps it from being edited.
                LoginTab.DataContext = new ALoginShop { email = account_name };
                username.IsEnabled = false;
            }
        }
        #endregion

        #region 初始化tbctrl
        private void _initPasswordBoxOrTextBox()
        {
            // Shows one control of each pair and hides the other, for the login password and both
            // registration password fields; Hidden keeps their layout space.
            if (PassWordBoxIsTextBox)
            {
                tbPassword.Visibility = Visibility.Visible;
                tbRegConfirmPassword.Visibility = Visibility.Visible;
                tbRegPassword.Visibility = Visibility.Visible;

                password.Visibility = Visibility.Hidden;
                RegPassword.Visibility = Visibility.Hidden;
                RegConfirmPassword.Visibility = Visibility.Hidden;
            }
            else
            {
                tbPassword.Visibility = Visibility.Hidden;
                tbRegConfirmPassword.Visibility = Visibility.Hidden;
                tbRegPassword.Visibility = Visibility.Hidden;

                password.Visibility = Visibility.Visible;
                RegPassword.Visibility = Visibility.Visible;
                RegConfirmPassword.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region 切换Tab控制
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resizes the host to fit the selected tab: 450 by 350 for login, 450 by 585 for
            // registration.
            if (this.LoginTabControle.SelectedItem == this.LoginTab)
            {
                this.Width = 450;
                this.Height = 350;
            }
            else
            {
                this.Width = 450;
                this.Height = 585;

                // Every switch to the register tab draws a new verification code, so both
                // sbreg_Click and a manual tab change produce a fresh one.
                this.UpdateVerifyCode();
            }
        }
        #endregion

        #region 登录
        private void sblogin_Click(object sender, RoutedEventArgs e)
        {
            this.Login();
        }
        private void Login()
        {
            // An empty string means all checks passed; anything else is the message to show, and
            // the server is not called.
            string strValidata = this.LoginValidate();
            if (!string.IsNullOrEmpty(strValidata))
            {
                Logger.Warn("用户名或密码输入验证失败,提示信息：" + strValidata + ".");
                this.wpfHelper.ShowMessage(strValidata);
                return;
            }

            // The request carries the account box as email, the account name box as name, and the
            // password from whichever control the flag selects.
            Mivinex.Resources.IResult<MShop> result = this.wpfHelper.ShopDAL.Login(new ALoginShop
            {
                email = this.username.Text,
                name = this.accountname.Text,
                password = PassWordBoxIsTextBox ? tbPassword.Text : password.Password
            });

            if (result.success)
            {
                Logger.Debug("客户登录成功");
                // The returned shop is kept as the passport before the owning form is closed with
                // true.
                this.wpfHelper.Passport = result.data;
                this.wpfHelper.CloseOwnerForm(true);
            }
            else
            {
                Logger.Error("客户登录失败,错误信息：" + result.msg);
                this.wpfHelper.ShowMessage(result.msg);
            }
        }
        private string LoginValidate()
        {
            // Reads the password from the same control that _initPasswordBoxOrTextBox made
            // visible.
            string pwd = PassWordBoxIsTextBox ? tbPassword.Text : password.Password;
            string strValidata = "";
            // Each step runs only while no message has been set, so the first failing check's
            // message is returned and later checks are skipped. For example, an empty account
            // stops at the required check and never reaches the email format check.
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckRequire(this.username.Text, "用户名") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckEmail(this.username.Text, "用户名") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckRequire(pwd, "密码") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckPwd(pwd, "密码") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckLength(pwd, "密码", 12, 6) : strValidata;
            return strValidata;
        }
        #endregion

        #region 注册
        private string RegisterValidate()
        {
            string pwd = PassWordBoxIsTextBox ? tbRegPassword.Text : RegPassword.Password;
            // The confirmation is read through the same flag, then validated on its own before
            // being compared with the password.
            string pwdcfm = PassWordBoxIsTextBox ? tbRegConfirmPassword.Text : RegConfirmPassword.Password;

            string strValidata = "";
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckRequire(this.RegEmail.Text, "邮箱") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckEmail(this.RegEmail.Text, "邮箱") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckRequire(pwd, "密码") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckPwd(pwd, "密码") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckLength(pwd, "密码", 12, 6) : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckRequire(pwdcfm, "确认密码") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckPwd(pwdcfm, "确认密码") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckLength(pwdcfm, "确认密码", 12, 6) : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckConfirmValue(pwd, pwdcfm, "密码", "确认密码") : strValidata;
            // Mobile and landline are checked together by CheckAlternative, after the mobile
            // format check has passed.
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckMobile(this.RegMobile.Text, "手机") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckAlternative(this.RegMobile.Text, this.RegPhone.Text, "手机", "座机") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckRequire(this.RegLinkman.Text, "联系人") : strValidata;
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckRequire(this.RegShopName.Text, "店名") : strValidata;
            // Only the presence of the code is checked here; Register compares its value with
            // strVerifyCode afterwards.
            strValidata = string.IsNullOrEmpty(strValidata) ? KKWPFControlsValidator.CheckRequire(this.RegVerificationCode.Text, "验证码") : strValidata;
            return strValidata;
        }
        /// <summary>
        /// 检查表单中的数据是否有效
        /// </summary>
        private bool IsValid(DependencyObject node)
        {
            // Depth-first walk of the logical tree. The first node with a validation error gets
            // keyboard focus if it can take it, and the walk stops by returning false.
            if (node != null && Validation.GetHasError(node))
            {
                if (node is IInputElement) Keyboard.Focus((IInputElement)node);
                return false;
            }

            // Recurses into each child that is a DependencyObject; other children, such as plain
            // strings, are skipped.
            foreach (object subnode in LogicalTreeHelper.GetChildren(node))
            {
                if (subnode is DependencyObject)
                {
                    if (!IsValid((DependencyObject)subnode)) return false;
                }
            }
            return true;
        }
        #endregion

        #region 注册动作
        private void sbreg_Click(object sender, RoutedEventArgs e)
        {
            // Selecting the register tab fires TabControl_SelectionChanged, which resizes the host
            // and draws a new code.
            this.LoginTabControle.SelectedItem = this.RegisterTab;
        }

        private void btnReg_Click(object sender, RoutedEventArgs e)
        {
            this.Register();
        }
        private void Register()
        {
            string strValidata = this.RegisterValidate();
            if (!string.IsNullOrEmpty(strValidata))
            {
                Logger.Debug("注册时信息输入验证失败,提示信息：" + strValidata + ".");
                // A new code is drawn and the typed one cleared whenever validation or the code
                // check fails here, or the server rejects the registration.
                this.RefreshValidateCode();
                this.wpfHelper.ShowMessage(strValidata);
                return;
            }

            // Both sides are lowered, so typing "e7k2" matches a generated "E7K2".
            if (!this.RegVerificationCode.Text.ToLower().Equals(this.strVerifyCode.ToLower()))
            {
                Logger.Warn("客户验证码输入错误.");
                this.wpfHelper.ShowMessage("验证码输入错误");
                this.RefreshValidateCode();
                return;
            }

            // This is checked here as well as through the button state, because pressing Enter
            // calls Register directly whatever btnReg.IsEnabled is.
            if (this.cbagree.IsChecked == true)
            {
                string pwd = this.PassWordBoxIsTextBox ? tbRegPassword.Text : RegPassword.Password;

                ARegisterShop pm = new ARegisterShop
                {
                    contact = RegLinkman.Text,
                    description = "",
                    status = "normal",
                    email = RegEmail.Text,
                    password = PassWordBoxIsTextBox ? tbRegPassword.Text : RegPassword.Password,
                    name = RegShopName.Text,
                };
                // Mobile and phone are set only when typed, so empty fields leave those properties
                // at their defaults.
                if (RegMobile.Text.Length != 0)
                {
                    pm.mobile = RegMobile.Text;
                }

                if (RegPhone.Text.Length != 0)
                {
                    pm.phone = RegPhone.Text;
                }

                Mivinex.Resources.IResult<MShop> pr = this.wpfHelper.ShopDAL.Register(pm);

                if (pr.success)
                {
                    this.wpfHelper.ShowMessage("注册成功");
                    // After success the email is copied into the login box, the form is cleared
                    // and the login tab is selected, which resizes the host back to 350 high.
                    this.username.Text = this.RegEmail.Text;
                    this.clearRegFormValue();
                    this.LoginTabControle.SelectedItem = this.LoginTab;
                }
                else
                {
                    Logger.Error("客户注册失败,错误信息：" + pr.msg);
                    this.wpfHelper.ShowMessage(pr.msg);
                    this.RefreshValidateCode();
                }
            }
            else
            {
                this.wpfHelper.ShowMessage("同意服务条款后方可注册！");
            }
        }
        private void RefreshValidateCode()
        {
            UpdateVerifyCode();
            RegVerificationCode.Text = "";
        }

        private void clearRegFormValue()
        {
            // A new empty ARegisterShop as DataContext clears the bound fields; the password
            // controls are cleared directly.
            this.RegisterTab.DataContext = new ARegisterShop();
            this.RegVerificationCode.Text = "";
            if (PassWordBoxIsTextBox)
            {
                this.tbRegConfirmPassword.Text = "";
                this.tbRegPassword.Text = "";
            }
            else
            {
                this.RegConfirmPassword.Password = "";
                this.RegPassword.Password = "";
            }
        }
        #endregion

        #region 验证码获取

        private void UpdateVerifyCode()
        {
            // The code is stored before the image is drawn, so the value compared in Register
            // matches the latest image whenever drawing succeeds.
            strVerifyCode = CreateRandomCode(iVerifyCodeLength);
            CreateImage(strVerifyCode);
        }

        private string CreateRandomCode(int iLength)
        {
            int rand;
            char code;
            string randomCode = String.Empty;

            System.Random random = new Random();

            for (int i = 0; i < iLength; i++)
            {
                // One draw decides both the kind and the value: a number divisible by 3 gives a
                // letter, anything else a digit. For rand 30, 30 % 3 is 0 and 30 % 26 is 4, giving
                // 'E'; for rand 7, 7 % 3 is 1 and 7 % 10 gives '7'.
                rand = random.Next();

                if (rand % 3 == 0)
                {
                    code = (char)('A' + (char)(rand % 26));
                }
                else
                {
                    code = (char)('0' + (char)(rand % 10));
                }

                randomCode += code.ToString();
            }

            return randomCode;
        }

        private void CreateImage(string strVerifyCode)
        {
            try
            {
                int fontAngle = 45;

                // Width grows with the code at 21 pixels per character; height is fixed at 28.
                int codeW = strVerifyCode.Length * 21;

                int codeH = 28;

                Bitmap image = new Bitmap(codeW, codeH);

                Graphics g = Graphics.FromImage(image);

                g.Clear(Color.AliceBlue);

                // A zero-width pen draws a one-pixel line, framing the image just inside its edge.
                g.DrawRectangle(new Pen(Color.Black, 0), 0, 0, image.Width - 1, image.Height - 1);

                g.SmoothingMode = SmoothingMode.AntiAlias;

                System.Random random = new Random();

                Pen linePen = new Pen(Color.LightGray, 0);

                // Scatters 50 tiny light gray rectangles at random points as background noise.
                for (int i = 0; i < 50; i++)
                {
                    int x = random.Next(0, image.Width);
                    int y = random.Next(0, image.Height);

                    g.DrawRectangle(linePen, x, y, 1, 1);
                }

                char[] chars = strVerifyCode.ToCharArray();
                StringFormat format = new StringFormat(StringFormatFlags.NoClip);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                Color[] clr = { Color.Black, Color.Red, Color.DarkBlue, Color.Green, Color.Orange, Color.Brown, Color.DarkCyan, Color.Purple };

                string[] font = { "Verdana","Microsoft Sans Serif","Comic Sans MS","Arial","宋体" };

                // Each character gets a randomly chosen colour from the array, one of the five
                // fonts, and an angle from -45 to 44 degrees.
                for (int i = 0; i < chars.Length; i++)
                {
                    int cindex = random.Next(7);

                    int findex = random.Next(5);

                    Font f = new Font(font[findex], 13, System.Drawing.FontStyle.Bold);

                    Brush b = new System.Drawing.SolidBrush(clr[cindex]);

                    Point dot = new Point(16, 16);

                    float angle = random.Next(-fontAngle, fontAngle);

                    // Moves the origin 16 pixels right and down and rotates there, so each glyph
                    // turns about its own position; the rotation is undone right after drawing.
                    g.TranslateTransform(dot.X, dot.Y);

                    g.RotateTransform(angle);

                    g.DrawString(chars[i].ToString(), f, b, 1, 1, format);

                    g.RotateTransform(-angle);

                    // The net shift per character is 16 + 2 = 18 pixels right and 0 down. With
                    // four characters the centres fall at x 17, 35, 53 and 71 in an 84-pixel
                    // image, the extra 1 coming from the DrawString offset.
                    g.TranslateTransform(2, -dot.Y);
                }

                MemoryStream ms = new MemoryStream();

                // The bitmap is saved as PNG into memory and converted to a WPF ImageSource for
                // the image control.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                ImageSourceConverter converter = new ImageSourceConverter();

                this.RegVerificationCodeImage.Source = (ImageSource)converter.ConvertFrom(ms);
            }
            catch (ArgumentException)
            {
                // Only ArgumentException is caught and reported with a message; strVerifyCode has
                // already been replaced.
                this.wpfHelper.ShowMessage("创建图片错误。");
            }
        }

        private void butUpdateVerifyCode_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateVerifyCode();
        }
        #endregion

        #region 会员密码重置
        private void forget_password_Click(object sender, RoutedEventArgs e)
        {
            // The current account text is passed to the reset dialog, which is opened modally.
            WPFForgotPassword wpf = new WPFForgotPassword(username.Text);
            wpfHelper.ShowDModalWindow("重置密码", wpf);
        }
        #endregion

        #region 文本框得失焦点动作

        private void username_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty account box gets the placeholder text back when it loses focus.
            if (this.username.Text.Length <= 0)
            {
                this.username.Text = "账号";
            }
        }

        private void username_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus removes the placeholder; real text is selected instead, so typing replaces it.
            if (this.username.Text.Equals("账号"))
            {
                this.username.Text = "";
            }
            else
            {
                this.username.SelectAll();
            }
        }

        #endregion
        #region 密码框
        private void passsword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Both password controls are cleared whenever this handler runs, so re-entering always
            // starts empty.
            this.password.Password = "";
            this.tbPassword.Text = "";
        }
        #endregion

        #region 选择同意注册协议
        private void cbagree_Checked(object sender, RoutedEventArgs e)
        {
            // Ties the register button's enabled state to the checkbox.
            if (this.cbagree.IsChecked == true)
            {
                this.btnReg.IsEnabled = true;
            }
            else
            {
                this.btnReg.IsEnabled = false;
            }
        }
        #endregion

        #region 键盘登录
        private void KWPFUserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits whichever tab is selected, going through the same validation as the
            // buttons.
            if (e.Key == Key.Return)
            {
                if (this.LoginTabControle.SelectedItem == this.LoginTab)
                {
                    this.Login();
                }
                else
                {
                    this.Register();
                }
            }
        }
        #endregion
    }
}
