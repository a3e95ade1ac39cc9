/*
 * Handles shop login, sub-account login and shop registration on one tabbed control, and polls the
 * server every three seconds for a code login. Each action reads its password from a PasswordBox
 * or a TextBox as SoftEnv.PassWordBoxIsTextBox decides, runs the request on a thread-pool worker
 * through wpfHelper.ShopDAL, and goes back to the UI thread through Dispatcher.Invoke. A
 * successful login fills SoftEnv.Shop and the wpfHelper passports, writes the login type and names
 * to the config, saves the remember and auto-login flags, stops the timer and closes the owner
 * window. On Loaded, isLogin with a stored shop selects the last login tab, prefills it and may
 * log in by itself.
 */
using PelraVio.Chat.HelperClass;
using PelraVio.SDK;
using PelraVio.SDK.Arguments;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Validate;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls._Lib;
using Microsoft.Windows.Controls;
using Mivinex.Threading;
using Mivinex.Resources;
using Mivinex.Security;
using Mivinex.Net.Restful;
using Mivinex.Serializable;
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using wpfHelper = PelraVio.WPFControls._Lib.WPFHelper;

namespace PelraVio.Main.Passports
{
    /// <summary>
    /// WPFLogin.xaml 的交互逻辑
    /// </summary>
    public partial class WPFLogin : KWPFUserControl
    {
        /// <summary>
        /// Length of the registration captcha. CreateImage also reuses it as the drawing offset: 4
        /// + 12 gives the 16-pixel step for each character, so changing it moves the glyphs as well
        /// as changing how many are made.
        /// </summary>
        private const int iVerifyCodeLength = 4;

        /// <summary>
        /// When true and mShop is set, WPFLogin_Loaded restores the last login type and may start
        /// an automatic login.
        /// </summary>
        public bool isLogin = false;

        /// <summary>
        /// Current captcha text, set by UpdateVerifyCode and compared case-insensitively in
        /// Register. It stays empty until the register tab is first shown or the refresh button is
        /// pressed.
        /// </summary>
        private string strVerifyCode = "";

        /// <summary>
        /// Stored shop that supplies the remembered email, the DES-encrypted password and the
        /// remember and autoLogin flags for prefill and automatic login. It is only assigned when a
        /// non-null shop is passed to the constructor.
        /// </summary>
        public MShop mShop;

        public override string Title
        {
            get
            {
                return "登录";
            }
        }

        /// <summary>
        /// A WinForms timer raises Tick on the thread that started it, here the UI thread, so the
        /// tick handler only queues the network call and never blocks the UI with it.
        /// </summary>
        public System.Windows.Forms.Timer QRCodeLoginTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// The shop must be stored before InitializeComponent, and the tab chosen after it, because
        /// ChangeSelectedTabItem touches controls that InitializeComponent creates.
        /// </summary>
        public WPFLogin(bool isLogin=false, MShop shop = null)
        {
            this.isLogin = isLogin;
            if (shop != null)
            {
                this.mShop = shop;
            }

            InitializeComponent();

            // With no argument this falls to the last branch and only selects the shop login tab.
            // The prefill for a stored shop happens later, in WPFLogin_Loaded.
            this.ChangeSelectedTabItem();
            this.Loaded += new RoutedEventHandler(WPFLogin_Loaded);
        }

        /// <summary>
        /// Polls every 3000 ms until a login path calls Stop. Each call adds the Tick handler
        /// again, so it should run once per control lifetime.
        /// </summary>
        private void _initQRCodeLoginTimer()
        {
            QRCodeLoginTimer.Tick += QRCodeLoginTimer_Tick;
            QRCodeLoginTimer.Interval = 3000;
            QRCodeLoginTimer.Start();
        }

        private void QRCodeLoginTimer_Tick(object sender, EventArgs e)
        {
            // The GET runs on a pool thread. Its result is only read inside Dispatcher.Invoke, so
            // every change to passports and controls happens on the UI thread.
            ThreadPoolHelper.QueueUserWorkItem<WPFLogin>((ts) =>
            {
                SRestRequest restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                var result = restRequest.GET<MCodeLogin>("/codelogin/check");


                ts.Dispatcher.Invoke(new Action(delegate
                {
                    // A tick whose check has no success or no shop does nothing, and the timer
                    // keeps polling, so a pending code login is retried every three seconds.
                    if (result.success == true && result.data.shop != null)
                    {
                        SoftEnv.Logger.Debug("客户登录成功");
                        SoftEnv.Shop = result.data.shop;

                        ts.wpfHelper.Passport = result.data.shop;
                        ts.wpfHelper.Passport.password = result.data.shop.password;
                        if (result.data.account != null)
                        {
                            ts.wpfHelper.AccountPassport = result.data.account;
                            ts.wpfHelper.AccountPassport.password = result.data.account.password;
                        }
                        //記錄用戶登錄狀態; a shop of another package is not let in
                        var logined = wpfHelper.ShopDAL.SetLoginedConfig(result.data);
                        // SetLoginedConfig can refuse the result. The timer is then stopped so the
                        // refusal is shown once and not again every three seconds, but the window
                        // stays open.
                        if (!logined.success)
                        {
                            QRCodeLoginTimer.Stop();
                            ts.wpfHelper.ShowMessage(logined.msg, "");
                            return;
                        }
                        //停止计时器
                        QRCodeLoginTimer.Stop();
                        //关闭登录窗口
                        ts.Dispatcher.Invoke(new Action(() => { ts.wpfHelper.CloseOwnerForm(true); }));
                    }
                }));
            }, this);
        }

        /// <summary>
        /// "p" prefills the shop login tab and "c" the sub-account tab from mShop. Any other value,
        /// including the empty default, only selects the shop tab. The values match what Login and
        /// AccountLogin write to the "login_type" config key.
        /// </summary>
        private void ChangeSelectedTabItem(string s = "")
        {
            if (s.Equals("p"))
            {
                LoginTabControle.SelectedItem = LoginTab;
                if (mShop != null && mShop.remember)
                {
                    cbRemeberMe.IsChecked = true;
                }
                if (mShop != null && mShop.autoLogin)
                {
                    cbAutoLogin.IsChecked = true;
                }
                // The new data context replaces the blank one set in WPFLogin_Loaded, so the email
                // from the stored shop shows in the bound fields.
                ALoginShop aLoginShop = new ALoginShop
                {
                    email = mShop.email,
                };
                // The password is only decrypted and shown when remember is set. Without it the
                // user has to type the password even though the email is filled in.
                if (mShop.remember)
                {
                    aLoginShop.password = DESEncrypt.Decrypt(mShop.password);
                    // A PasswordBox cannot be bound, so the remembered password is put in by hand.
                    password.Password = aLoginShop.password;
                }

                LoginTab.DataContext = aLoginShop;
            }
            else if (s.Equals("c"))
            {
                LoginTabControle.SelectedItem = AccountLoginTab;
                // The sub-account name is not part of mShop. It comes from the config key that
                // AccountLogin writes after a successful sub-account login.
                string accountName = SoftEnv.ReadConfigXML("last_login_account_name");
                ALoginShop aLoginShop = new PelraVio.SDK.Arguments.ALoginShop
                {
                    email = mShop.email,
                    name = accountName,
                };
                if (mShop != null && mShop.remember)
                {
                    cbAccountRemeberMe.IsChecked = true;
                }
                if (mShop != null && mShop.autoLogin)
                {
                    cbAccountAutoLogin.IsChecked = true;
                }
                if (mShop.remember)
                {
                    aLoginShop.password = DESEncrypt.Decrypt(mShop.password);
                    AccountPwd.Password = aLoginShop.password;
                }

                AccountLoginTab.DataContext = aLoginShop;
            }
            else
            {
                //charge Tab
                LoginTabControle.SelectedItem = LoginTab;
            }
        }

        /// <summary>
        /// Order matters: the password inputs are switched first so later prefill writes to the
        /// visible control, and the blank data contexts are set before ChangeSelectedTabItem so its
        /// prefilled contexts win.
        /// </summary>
        private void WPFLogin_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化密碼栏状态
            _initPasswordBoxOrTextBox();
            // The code login is polled while the login is open; a login stops it.
            _initQRCodeLoginTimer();
            LoginTab.DataContext = new ALoginShop();
            RegisterTab.DataContext = new ARegisterShop();
            // The timer was started above, so a code login can still finish while an automatic
            // login runs.
            if (isLogin && mShop != null)
            {
                string s = SoftEnv.ReadConfigXML("login_type");
                this.ChangeSelectedTabItem(s);//改变登录类型
                // Auto-login only fires for "p" or "c". Any other stored login type leaves the
                // form prefilled and waiting for input.
                if (mShop.autoLogin)
                {
                    //必须自动登录，因为启动登录的地方已经检测过因此，此处可以放心就行自动登录
                    if (s.Equals("p"))
                    {
                        this.Login(true);
                    }
                    else if (s.Equals("c"))
                    {
                        this.AccountLogin(true);
                    }
                }
            }
        }
        /// <summary>
        /// 初始化用户名和密码输入框的状态
        /// </summary>
        private void _initPasswordBoxOrTextBox()
        {
            // Every reader of a password (the validators, Login, AccountLogin, Register and
            // clearRegFormValue) branches on this same flag. The visible control must match it, or
            // an empty hidden control gets read.
            if (SoftEnv.PassWordBoxIsTextBox)
            {
                //显示文本框
                tbPassword.Visibility = Visibility.Visible;
                tbRegConfirmPassword.Visibility = Visibility.Visible;
                tbRegPassword.Visibility = Visibility.Visible;
                tbAccountPassword.Visibility = Visibility.Visible;
                //隐藏密码框
                AccountPwd.Visibility = Visibility.Collapsed;
                password.Visibility = Visibility.Collapsed;
                RegPassword.Visibility = Visibility.Collapsed;
                RegConfirmPassword.Visibility = Visibility.Collapsed;
            }
            else
            {
                //显示密码框
                tbPassword.Visibility = Visibility.Collapsed;
                tbRegConfirmPassword.Visibility = Visibility.Collapsed;
                tbRegPassword.Visibility = Visibility.Collapsed;
                tbAccountPassword.Visibility = Visibility.Collapsed;
                //隐藏文本框
                AccountPwd.Visibility = Visibility.Visible;
                password.Visibility = Visibility.Visible;
                RegPassword.Visibility = Visibility.Visible;
                RegConfirmPassword.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 当TabItem改变时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both login tabs use the short 320 height. Any other tab, which is the register tab,
            // gets 585 and a fresh captcha each time it is selected, so a captcha shown before is
            // not reused.
            if (LoginTabControle.SelectedItem == LoginTab)
            {
                this.Height = 320;
            }
            else if (LoginTabControle.SelectedItem == AccountLoginTab)
            {
                this.Height = 320;
            }
            else
            {
                this.Height = 585;
                //刷新一下验证码
                UpdateVerifyCode();
            }
        }

        /// <summary>
        /// The free-space check runs before any input is checked. If too little space is free, the
        /// login does not start and the event is marked handled.
        /// </summary>
        private void account_sblogin_Click(object sender, RoutedEventArgs e)
        {
            //检查磁盘空间
            if (DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace) == false)
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作", "");
                e.Handled = true;
                return;
            }

            AccountLogin(false);
        }
        /// <summary>
        /// 账户登录
        /// </summary>
        /// <param name="autoLogin"></param>
        private void AccountLogin(bool autoLogin = false)
        {
            //登录验证，包括参数类型验证,是否必填等
            string username = tbAccountUsername.Text.Trim().ToLower();
            string accountName = tbAccountName.Text.Trim();
            string pwd = SoftEnv.PassWordBoxIsTextBox ? tbAccountPassword.Text.Trim() : AccountPwd.Password.Trim();
            // An automatic login ignores the text boxes and skips validation. It uses the stored
            // email, the decrypted stored password and the last sub-account name from the config.
            if (autoLogin)
            {
                username = this.mShop.email;
                pwd = DESEncrypt.Decrypt(this.mShop.password);
                accountName = SoftEnv.ReadConfigXML("last_login_account_name");
            }
            else
            {
                string loginValidMsg = AccountLoginValidate();
                if (!string.IsNullOrEmpty(loginValidMsg))
                {
                    SoftEnv.Logger.Warn("登录信息验证失败,提示信息：" + loginValidMsg + ".");
                    wpfHelper.ShowMessage(loginValidMsg, "");
                    return;
                }
            }

            // The busy indicator stays on until the worker's dispatched callback clears it, on
            // both success and failure.
            busyAccountLogin.IsBusy = true;

            var aLoginShop = new ALoginShop
            {
                email = username,
                name = accountName,
                password = pwd,
            };

            // The checkbox values are read here on the UI thread and handed to the worker as
            // arguments, so the flags saved later are the ones in place when the login started.
            ThreadPoolHelper.QueueUserWorkItem<WPFLogin, ALoginShop, bool, bool>((ts, ar, remember, auto) =>
            {
                var result = wpfHelper.ShopDAL.AccountLogin(ar);

                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyAccountLogin.IsBusy = false;
                    if (result.success)
                    {
                        // Login type "c" makes the next startup reopen the sub-account tab. The
                        // names saved here are the raw text box values, not the trimmed and
                        // lower-cased ones sent to the server.
                        SoftEnv.WriteConfigXML("login_type", "c");
                        SoftEnv.WriteConfigXML("last_login_name", tbAccountUsername.Text);
                        SoftEnv.WriteConfigXML("last_login_account_name", tbAccountName.Text);

                        ts.wpfHelper.Passport = result.data.shop;

                        SoftEnv.Shop = result.data.shop;
                        // The password is saved encrypted together with the flags through
                        // UpdateShop. These are the same fields that ChangeSelectedTabItem and the
                        // auto-login branch later read back from mShop with DESEncrypt.Decrypt.
                        SoftEnv.Shop.password = DESEncrypt.Encrypt(pwd);
                        SoftEnv.Shop.remember = remember;
                        SoftEnv.Shop.autoLogin = auto;
                        wpfHelper.ShopDAL.UpdateShop(SoftEnv.Shop);

                        // The sub-account passport keeps the plain password, and LoginIM later
                        // passes both passports to the chat server.
                        ts.wpfHelper.AccountPassport = result.data;
                        ts.wpfHelper.AccountPassport.password = pwd;

                        //登录及时聊天工具
                        if (SoftEnv.HasAdviceAccess && SoftEnv.OpenIM)
                        {
                            LoginIM();
                        }

                        //停止计时器
                        QRCodeLoginTimer.Stop();

                        //关闭登录窗口
                        ts.wpfHelper.CloseOwnerForm(true);
                    }
                    else
                    {

                        SoftEnv.Logger.Error("客户登录失败,错误信息：" + result.msg);

                        ts.wpfHelper.ShowMessage(result.msg, "");

                    }
                }));
            }, this, aLoginShop, cbAccountRemeberMe.IsChecked.Value, cbAccountAutoLogin.IsChecked.Value);

        }

        private void sblogin_Click(object sender, RoutedEventArgs e)
        {
            //检查磁盘空间
            if (DriveHelper.CheckDriveFreeSpace(SoftEnv.MinDriveFreeSpace) == false)
            {
                wpfHelper.ShowMessage("磁盘空间不足无法继续操作", "");
                e.Handled = true;
                return;
            }
            // Unlike a click, an Enter key press reaches Login through KWPFUserControl_KeyDown
            // without this free-space check.
            Login(false);
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void Login(bool isAutoLogin = false)
        {
            string pwd = "";//密碼
            // The email is trimmed and lower-cased for a typed login. For an automatic login both
            // email and password come from mShop and validation is skipped.
            string email = username.Text.Trim().ToLower();
            if (isAutoLogin)
            {
                email = this.mShop.email;
                pwd = DESEncrypt.Decrypt(this.mShop.password);
            }
            else
            {
                //登录验证，包括参数类型验证,是否必填等
                pwd = SoftEnv.PassWordBoxIsTextBox ? tbPassword.Text.Trim() : password.Password.Trim();
                string loginValidMsg = this.LoginValidate();
                if (!string.IsNullOrEmpty(loginValidMsg))
                {
                    SoftEnv.Logger.Warn("用户名或密码输入验证失败,提示信息：" + loginValidMsg + ".");
                    wpfHelper.ShowMessage(loginValidMsg, "");
                    return;
                }
            }
            ALoginShop aLoginShop = new ALoginShop
            {
                email = email,
                password = pwd,
            };

            // Set before the worker is queued. Each path of the worker clears it inside
            // Dispatcher.Invoke.
            busyLogin.IsBusy = true;

            ThreadPoolHelper.QueueUserWorkItem<WPFLogin, ALoginShop, bool, bool>(((ts, ls, remember, auto) =>
            {
                var result = wpfHelper.ShopDAL.Login(ls);

                // Here the config writes, the SoftEnv updates, UpdateShop and LoginIM all run on
                // the worker thread. Only the busy flag, the window close and the failure message
                // are sent to the UI thread.
                if (result.success)
                {
                    // Login type "p" makes the next startup restore the shop login tab.
                    SoftEnv.WriteConfigXML("login_type", "p");
                    SoftEnv.WriteConfigXML("last_login_name", email);
                    SoftEnv.Logger.Debug("客户登录成功");

                    ts.wpfHelper.Passport = result.data;
                    SoftEnv.Shop = result.data;

                    // The encrypted password and the remember and auto-login flags from the
                    // checkboxes are saved, so the next start can prefill or log in from mShop.
                    SoftEnv.Shop.password = DESEncrypt.Encrypt(pwd);
                    SoftEnv.Shop.remember = remember;
                    SoftEnv.Shop.autoLogin = auto;
                    wpfHelper.ShopDAL.UpdateShop(SoftEnv.Shop);

                    //登录及时聊天工具
                    if (SoftEnv.OpenIM)
                    {
                        LoginIM();
                    }

                    //停止计时器
                    QRCodeLoginTimer.Stop();

                    //关闭登录窗口
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        // The busy flag is cleared just before the owner form closes.
                        ts.busyLogin.IsBusy = false;
                        ts.wpfHelper.CloseOwnerForm(true);
                    }));
                }
                else
                {
                    // On failure the error is logged and shown, the busy flag is cleared, and the
                    // timer keeps polling.
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        SoftEnv.Logger.Error("客户登录失败,错误信息：" + result.msg);

                        ts.wpfHelper.ShowMessage(result.msg, "");
                        ts.busyLogin.IsBusy = false;
                    }));
                }
            }), this, aLoginShop, cbRemeberMe.IsChecked.Value, cbAutoLogin.IsChecked.Value);
        }

        /// <summary>
        /// 登录及时聊天工具
        /// </summary>
        private void LoginIM()
        {
            // Runs on its own pool thread, so the chat connection does not hold up the closing of
            // the login window.
            ThreadPoolHelper.QueueUserWorkItem<wpfHelper>((wh) =>
            {
                //默认登录服务器
                ChatHelper.LoginIMServer(wh.Passport, wh.AccountPassport);
            }, wpfHelper);
        }

        /// <summary>
        /// 验证登录信息
        /// </summary>
        /// <returns>返回错误信息</returns>
        private string LoginValidate()
        {
            // Each check runs only while msg is still empty, so the first failing rule's message
            // is the one returned. An empty result means every check passed.
            string msg = "";
            // This reads the untrimmed value, while Login sends the trimmed one.
            string pwd = SoftEnv.PassWordBoxIsTextBox ? tbPassword.Text : password.Password;
            //用户名
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(username.Text, "用户名") : msg;
            // The username must pass the email check, so a shop login name is an email address.
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckEmail(username.Text, "用户名") : msg;
            //密码
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(pwd, "密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckPwd(pwd, "密码") : msg;
            // The password is checked against the bounds 12 and 6 after the required and format
            // checks.
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckLength(pwd, "密码", 12, 6) : msg;
            return msg;
        }

        /// <summary>
        /// 验证子账户登录信息
        /// </summary>
        /// <returns>返回错误信息</returns>
        private string AccountLoginValidate()
        {
            // Same first-failure-wins chain as LoginValidate, with a required sub-account name
            // added between the username and password checks.
            string msg = "";
            string pwd = SoftEnv.PassWordBoxIsTextBox ? tbAccountPassword.Text : AccountPwd.Password;
            //用户名
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(tbAccountUsername.Text, "用户名") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckEmail(tbAccountUsername.Text, "用户名") : msg;
            //子账户名
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(tbAccountName.Text, "子账户名称") : msg;
            //密码
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(pwd, "密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckPwd(pwd, "密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckLength(pwd, "密码", 12, 6) : msg;
            return msg;
        }

        /// <summary>
        /// 验证注册填写
        /// </summary>
        /// <returns>返回错误信息</returns>
        private string RegisterValidate()
        {
            // Rules run in field order and stop at the first failure, so the user sees one message
            // at a time, top of the form first.
            string msg = "";
            string pwd = SoftEnv.PassWordBoxIsTextBox ? tbRegPassword.Text : RegPassword.Password;
            string confirmPwd = SoftEnv.PassWordBoxIsTextBox ? tbRegConfirmPassword.Text : RegConfirmPassword.Password;

            //邮箱
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(RegEmail.Text, "邮箱") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckEmail(RegEmail.Text, "邮箱") : msg;
            //密码
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(pwd, "密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckPwd(pwd, "密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckLength(pwd, "密码", 12, 6) : msg;
            //确认密码
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(confirmPwd, "确认密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckPwd(confirmPwd, "确认密码") : msg;
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckLength(confirmPwd, "确认密码", 12, 6) : msg;
            // The two passwords are compared only after each one has passed its own checks.
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckConfirmValue(pwd, confirmPwd, "密码", "确认密码") : msg;
            //手機
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckMobile(RegMobile.Text, "手机") : msg;
            // 手机和座机至少有一个不为空
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckAlternative(RegMobile.Text, RegPhone.Text, "手机", "座机") : msg;
            //联系人
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(RegLinkman.Text, "联系人") : msg;
            //店名
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(RegShopName.Text, "店名") : msg;
            //验证码
            msg = string.IsNullOrEmpty(msg) ? KKWPFControlsValidator.CheckRequire(RegVerificationCode.Text, "验证码") : msg;
            return msg;
        }

        /// <summary>
        /// 判断是否存在错误提示 暂时没用到
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool IsValid(DependencyObject node)
        {
            // Check if dependency object was passed
            if (node != null)
            {
                // Check if dependency object is valid.
                // NOTE: Validation.GetHasError works for controls that have validation rules attached 
                bool isvalid = !Validation.GetHasError(node);
                // The first invalid element that can take input gets keyboard focus, and the
                // search stops there.
                if (!isvalid)
                {
                    // If the dependency object is invalid, and it can receive the focus,
                    // set the focus
                    if (node is IInputElement)
                    {
                        Keyboard.Focus((IInputElement)node);
                    }
                    return false;
                }
            }

            // If this dependency object is valid, check all child dependency objects
            foreach (object subnode in LogicalTreeHelper.GetChildren(node))
            {
                // Children are checked depth-first through the logical tree. Non-DependencyObject
                // children, such as plain strings, are skipped.
                if (subnode is DependencyObject)
                {
                    // If a child dependency object is invalid, return false immediately,
                    // otherwise keep checking
                    if (IsValid((DependencyObject)subnode) == false) return false;
                }
            }

            // All dependency objects are valid 
            return true;
        }

        /// <summary>
        /// 去注册界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sbreg_Click(object sender, RoutedEventArgs e)
        {
            // Selecting the register tab fires TabControl_SelectionChanged, which resizes the
            // control and draws a new captcha.
            LoginTabControle.SelectedItem = RegisterTab;

        }

        private void btnReg_Click(object sender, RoutedEventArgs e)
        {
            Register();
        }

        /// <summary>
        /// 注册
        /// </summary>
        private void Register()
        {
            //填写信息验证
            string regValidMsg = RegisterValidate();
            // A failed field check also replaces the captcha and clears its box, so every retry
            // needs the newly drawn code.
            if (!string.IsNullOrEmpty(regValidMsg))
            {
                SoftEnv.Logger.Debug("注册时信息输入验证失败,提示信息：" + regValidMsg + ".");

                this.RefreshValidateCode();
                wpfHelper.ShowMessage(regValidMsg, "");
                return;
            }
            // Both sides are lower-cased. Generated letters are uppercase A to Z, so typing "a7k2"
            // matches a code "A7K2".
            if (!RegVerificationCode.Text.ToLower().Equals(strVerifyCode.ToLower()))
            {
                SoftEnv.Logger.Warn("客户验证码输入错误.");
                wpfHelper.ShowMessage("验证码输入错误", "");
                this.RefreshValidateCode();
                return;
            }

            // The terms checkbox is tested last, so field and captcha errors are reported even
            // when it is unchecked.
            if (cbagree.IsChecked == true)
            {
                busyRegisterLogin.IsBusy = true;

                // The email is trimmed and lower-cased as in Login, so the address put into
                // username after success matches the later login input. The status is always
                // "normal" and the package comes from SoftEnv.Package.
                ARegisterShop aRegisterShop = new ARegisterShop
                {
                    contact = RegLinkman.Text.Trim(),
                    description = "",
                    status = "normal",
                    email = RegEmail.Text.Trim().ToLower(),
                    password = SoftEnv.PassWordBoxIsTextBox ? tbRegPassword.Text.Trim() : RegPassword.Password.Trim(),
                    name = RegShopName.Text.Trim(),
                    package = SoftEnv.Package.ToString(),
                };
                // Mobile, area and phone are only set when non-empty, so blank ones are left at
                // the object's defaults and not sent as empty strings.
                if (RegMobile.Text.Length > 0)
                {
                    aRegisterShop.mobile = RegMobile.Text;
                }
                if (RegArea.Text.Length > 0)
                {
                    aRegisterShop.area = RegArea.Text;
                }
                if (RegPhone.Text.Length > 0)
                {
                    aRegisterShop.phone = RegPhone.Text;
                }
                //渠道
                if (SoftEnv.ShopAgent != null)
                {
                    // The agent object is sent as JSON in the channel field, and only when one
                    // exists.
                    aRegisterShop.channel = JsonHelper.Serialize(SoftEnv.ShopAgent);
                }

                ThreadPoolHelper.QueueUserWorkItem<WPFLogin, ARegisterShop>((ts, ar) =>
                {

                    var result = wpfHelper.ShopDAL.Register(ar);

                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyRegisterLogin.IsBusy = false;
                        if (result.success)
                        {
                            // On success the registered email is copied to the shop login tab, the
                            // form is cleared, and the view switches to login, which shrinks the
                            // control back to 320.
                            ts.username.Text = RegEmail.Text.Trim().ToLower();
                            //清空F表单数据
                            this.clearRegFormValue();
                            ts.LoginTabControle.SelectedItem = LoginTab;
                        }
                        else
                        {
                            SoftEnv.Logger.Error("客户注册失败,错误信息：" + result.msg);

                            ts.wpfHelper.ShowMessage(result.msg, "");
                            // A failed server registration also consumes the captcha.
                            this.RefreshValidateCode();
                        }
                    }));
                }, this, aRegisterShop);
            }
            else
            {
                wpfHelper.ShowMessage("同意服务条款后方可注册！", "");
            }
        }

        /// <summary>
        /// 刷新验证码
        /// </summary>
        private void RefreshValidateCode()
        {
            // Draws a new code and empties the user's input, so the old entry cannot match the new
            // code.
            this.UpdateVerifyCode();
            RegVerificationCode.Text = "";
        }

        /// <summary>
        /// 清空注册信息
        /// </summary>
        private void clearRegFormValue()
        {
            // A new ARegisterShop resets the bound fields. Password inputs cannot be cleared
            // through binding, so both kinds are cleared by hand as the flag decides.
            RegisterTab.DataContext = new ARegisterShop();
            this.RegVerificationCode.Text = "";
            if (SoftEnv.PassWordBoxIsTextBox)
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

        /// <summary>
        /// 更新过期验证码
        /// </summary>
        private void UpdateVerifyCode()
        {
            // The stored code and the drawn image are always replaced together, so the check in
            // Register compares against what is shown.
            strVerifyCode = CreateRandomCode(iVerifyCodeLength);
            CreateImage(strVerifyCode);
        }

        /// <summary>
        /// 产生随机验证码
        /// </summary>
        /// <param name="iLength">验证码长度</param>
        /// <returns>返回随机验证码</returns>
        private string CreateRandomCode(int iLength)
        {
            //验证码范围
            int ir;
            // Each character is a digit or an uppercase letter. One in three random values gives a
            // letter.
            char ichar;
            string strRandomResult = string.Empty;
            // A new Random is built for each call. The captcha's randomness depends on its seed,
            // not on any stored state.
            Random rdRandom = new Random();
            for (int iIndex = 0; iIndex < iLength; iIndex++)
            {
                // Next() is never negative, so both remainders below stay in range.
                ir = rdRandom.Next();

                //根据随机数决定验证码位置，如果是3的倍数则为字母，大写
                if (ir % 3 == 0)
                {
                    // Multiples of 3 map to 'A' + (ir % 26). For example ir = 30 gives 30 % 26 =
                    // 4, so the character is 'E'.
                    ichar = (char)(65 + (ir % 26));
                }
                else
                {
                    // Other values map to '0' + (ir % 10). For example ir = 31 gives '1'.
                    ichar = (char)(48 + (ir % 10));
                }
                strRandomResult += ichar.ToString();
            }
            return strRandomResult;
        }

        /// <summary>
        /// 生成验证码图片
        /// </summary>
        /// <param name="strVerifyCode">验证码</param>
        private void CreateImage(string strVerifyCode)
        {
            // Only ArgumentException is caught, and then a message is shown while the previous
            // image stays in place.
            try
            {
                //字符旋转角度
                int iAngle = 45;
                //图片宽度取决于验证码长度
                int iImageWidth = strVerifyCode.Length * 21;

                // The width is 21 pixels per character, so four characters make an 84 × 28 image.
                Bitmap bmpImage = new Bitmap(iImageWidth, 28);

                Graphics grph = Graphics.FromImage(bmpImage);

                grph.Clear(System.Drawing.Color.AliceBlue);
                //定义样式
                System.Drawing.Pen rectanglePen = new System.Drawing.Pen(System.Drawing.Color.Black, 0);

                // The border is drawn one pixel inside each edge so it stays within the bitmap.
                grph.DrawRectangle(rectanglePen, 0, 0, bmpImage.Width - 1
                                   , bmpImage.Height - 1);

                grph.SmoothingMode = SmoothingMode.AntiAlias;

                Random random = new Random();
                System.Drawing.Pen hPen = new System.Drawing.Pen(System.Drawing.Color.LightGray, 0);

                //绘制背景噪线
                for (int i = 0; i < 50; i++)
                {
                    // Fifty tiny light-gray squares at random spots are drawn as background noise.
                    int x = random.Next(0, bmpImage.Width);
                    int y = random.Next(0, bmpImage.Height);
                    grph.DrawRectangle(hPen, x, y, 1, 1);
                }

                char[] chars = strVerifyCode.ToCharArray();

                StringFormat stringFormat = new System.Drawing.StringFormat(StringFormatFlags.NoClip);
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;
                //验证码颜色
                System.Drawing.Color[] colors = { System.Drawing.Color.Black, System.Drawing.Color.Red, System.Drawing.Color.DarkBlue, System.Drawing.Color.Green,
                          System.Drawing.Color.Orange, System.Drawing.Color.Brown, System.Drawing.Color.DarkCyan, System.Drawing.Color.Purple };
                //验证码字体，这里允许整个样式为粗体
                string[] fonts = { "Verdana", "Microsoft Sans Serif", "Comic Sans MS", "Arial", "宋体" };

                //绘制验证码字符串
                for (int i = 0; i < chars.Length; i++)
                {
                    // Color and font are picked at random for each character from the arrays
                    // above.
                    int cindex = random.Next(7);
                    int findex = random.Next(5);

                    Font drawFont = new Font(fonts[findex], 13f, System.Drawing.FontStyle.Bold);
                    System.Drawing.Brush drawBrush = new System.Drawing.SolidBrush(colors[cindex]);

                    // The point is (16, 16), from the code length 4 plus 12.
                    var drawPoint = new System.Drawing.Point(iVerifyCodeLength + 12, iVerifyCodeLength + 12);
                    float angle = random.Next(-iAngle, iAngle);

                    // The origin is moved to the glyph center and rotated by a random angle in the
                    // range -45 to 44 degrees, and each character is drawn centered at (1, 1) in
                    // that frame.
                    grph.TranslateTransform(drawPoint.X, drawPoint.Y);
                    grph.RotateTransform(angle);

                    // Rotating back and then translating by (2, -16) leaves the origin 18 pixels
                    // right of where it started. Characters land at x = 17, 35, 53 and 71 in the
                    // 84-pixel image, each at y = 17.
                    grph.DrawString(chars[i].ToString(), drawFont, drawBrush, 1, 1, stringFormat);
                    //恢复角度
                    grph.RotateTransform(-angle);
                    //恢复位置
                    grph.TranslateTransform(2, -drawPoint.Y);
                }

                //将该图片保存至IO对象，这里如果你需要保存至项目中某个路径，需要特权
                MemoryStream ms = new MemoryStream();
                // The bitmap is encoded as PNG into memory and handed to ImageSourceConverter,
                // which turns the stream into the WPF image source.
                bmpImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                //设置图片
                ImageSourceConverter imageSourceConverter = new ImageSourceConverter();
                RegVerificationCodeImage.Source = (ImageSource)imageSourceConverter.ConvertFrom(ms);

            }
            catch (ArgumentException)
            {
                // The method returns after the message.
                wpfHelper.ShowMessage("创建图片错误。", "");
                return;
            }
        }

        /// <summary>
        /// 更新验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butUpdateVerifyCode_Click(object sender, RoutedEventArgs e)
        {
            // The refresh button replaces the code but leaves the user's typed entry in its box.
            UpdateVerifyCode();
        }

        private void forget_password_Click(object sender, RoutedEventArgs e)
        {
            // The current username text, possibly the "账号" placeholder, is passed on to prefill
            // the reset dialog.
            WPFForgotPassword forgotPasswordUCtrl = new WPFForgotPassword(username.Text);
            wpfHelper.ShowDModalWindow("重置密码", forgotPasswordUCtrl);
        }

        private void username_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box shows the "账号" placeholder again when focus leaves.
            if (username.Text.Length <= 0)
            {
                username.Text = "账号";
            }
        }
        private void username_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box removes the placeholder. A real entry is selected whole, so typing
            // replaces it.
            if (username.Text.Equals("账号"))
            {
                username.Text = "";
            }
            else
            {
                username.SelectAll();
            }
        }

        private void passsword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the password clears both the PasswordBox and the TextBox, so a remembered
            // password shown by ChangeSelectedTabItem is wiped once the user enters the field.
            password.Password = "";
            tbPassword.Text = "";
        }

        private void cbagree_Checked(object sender, RoutedEventArgs e)
        {
            // The register button follows the checkbox state, and Register also checks it.
            if (cbagree.IsChecked == true)
            {
                btnReg.IsEnabled = true;
            }
            else
            {
                btnReg.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enter runs the action of the current tab. The login calls use their defaults, so they
        /// are manual logins with validation.
        /// </summary>
        private void KWPFUserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (LoginTabControle.SelectedItem == LoginTab)
                {
                    Login();
                }
                else if (LoginTabControle.SelectedItem == AccountLoginTab)
                {
                    AccountLogin();
                }
                else
                {
                    Register();
                }
            }
        }

        private void hlShowWeiManagerQRCode_Click(object sender, RoutedEventArgs e)
        {
            // Opens the QR code view in a modal window.
            WPFWeiManagerQRCode oForgotPasswordUCtrl = new WPFWeiManagerQRCode();
            wpfHelper.ShowDModalWindow("下载手机影楼宝", oForgotPasswordUCtrl);
        }

        private void cbAccountAutoLogin_Checked(object sender, RoutedEventArgs e)
        {
            // Turning auto-login on also ticks remember, so a shop saved for auto-login also gets
            // its password refilled by ChangeSelectedTabItem. Unticking auto-login leaves remember
            // as it is.
            if (cbAccountAutoLogin.IsChecked.Value)
            {
                this.cbAccountRemeberMe.IsChecked = true;
            }
        }

        private void cbAutoLogin_Checked(object sender, RoutedEventArgs e)
        {
            // Same coupling as the sub-account tab: auto-login forces remember on for the shop
            // login.
            if (cbAutoLogin.IsChecked.Value)
            {
                this.cbRemeberMe.IsChecked = true;
            }
        }
    }
}
