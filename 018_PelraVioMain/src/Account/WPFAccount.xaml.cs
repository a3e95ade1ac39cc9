/*
 * Shows the account's bound e-mail, mobile, Weibo and QQ details and lets the user bind each of
 * them. On load it fetches the shop record and the two social lists on the UI thread. Where a
 * value exists it fills the text box and hides that row's setting link. Each bind handler first
 * gathers input in a modal window, either the edit form or the OAuth browser, then shows the busy
 * indicator and sends the request on a thread-pool thread. It then returns through the Dispatcher
 * to hide the indicator and update the same box-and-link pair. Failures are logged, and failed
 * binds are also shown to the user.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Serializable;
using Mivinex.Threading;
using PelraVio.OpenPlantForm;
using PelraVio.Main.OpenPlant;

namespace PelraVio.Main.Account
{
    /// <summary>
    /// 账号设置
    /// </summary>
    public partial class WPFAccount : KWPFUserControl
    {

        public WPFAccount()
        {
            this.InitializeComponent();
            // Account data is fetched on every Loaded event, so adding the control to the visual
            // tree again fetches it again.
            this.Loaded += new RoutedEventHandler(WPFFeedBack_Loaded);
        }

        void WPFFeedBack_Loaded(object sender, RoutedEventArgs e)
        {
            InitAccount();
        }


        #region 初始化账号信息

        private void InitAccount()
        {
            // The three lookups run in turn on the UI thread. Each one logs its own failure and
            // does not stop the next.
            _initMemberInfo();

            _initSinaInfo();
            _initQQInfo();
        }

        private void _initQQInfo()
        {
            // Social bindings are read from the manage service, not the shop service used for
            // e-mail and mobile.
            SRestRequest request = PelraVioRemote.GetPelraVioManageRestRequest();

            IResult<MQQUser[]> result = request.GET<MQQUser[]>("/social/qq");
            if (result.success)
            {
                // Only the first bound QQ account is shown. An empty array leaves the default text
                // and keeps the setting link visible so the user can bind one.
                if (result.data.Length > 0)
                {
                    this.tbQQ.Text = result.data[0].nickname;
                    // Hidden rather than Collapsed keeps the link's layout space, so the row does
                    // not shift once the account is bound.
                    this.tbSettingQQ.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                SoftEnv.Logger.Error(result.msg);
            }
        }

        private void _initSinaInfo()
        {
            SRestRequest request = PelraVioRemote.GetPelraVioManageRestRequest();

            IResult<MSinaUser[]> result = request.GET<MSinaUser[]>("/social/weibo");
            if (result.success)
            {
                // As with QQ, only the first entry's name is shown, and an empty list leaves the
                // link visible.
                if (result.data.Length > 0)
                {
                    this.tbSina.Text = result.data[0].name;
                    this.tbSettingSina.Visibility = System.Windows.Visibility.Hidden;
                }

            }
            else
            {
                SoftEnv.Logger.Error(result.msg);
            }

        }

        private void _initMemberInfo()
        {

            // The login is the shop (Passport), so its e-mail and mobile are the shop's.
            SRestRequest request = PelraVioRemote.GetWeiShopManageRestRequest();
            // The {shop_id} segment in the path below is filled from the logged-in Passport's _id.
            request.AddUrlSegment("shop_id", wpfHelper.Passport._id);
            IResult<MShop> result = request.GET<MShop>("/shop/{shop_id}");

            if (result.success)
            {


                // Each field is handled on its own. A shop with an e-mail but no mobile shows the
                // e-mail and leaves only the mobile link visible.
                if (!string.IsNullOrEmpty(result.data.email))
                {
                    this.tbEmail.Text = result.data.email;
                    this.tbSettingEmail.Visibility = System.Windows.Visibility.Hidden;
                }
                if (!string.IsNullOrEmpty(result.data.mobile))
                {
                    this.tbMobile.Text = result.data.mobile;
                    this.tbSettingMobile.Visibility = System.Windows.Visibility.Hidden;
                }

            }
            else
            {
                SoftEnv.Logger.Error(result.msg);
            }

        }

        #endregion


        #region 绑定邮箱

        private void hlSettingEmail_Click(object sender, RoutedEventArgs e)
        {
            WPFAccountEdit edit = new WPFAccountEdit("邮箱");
            // The edit form's OK button closes its owner with true, and its cancel button closes
            // without it. The bind goes ahead only on a true result, so cancelling changes
            // nothing.
            Nullable<bool> res = wpfHelper.ShowDModalWindow("绑定邮箱", edit);

            if (res.HasValue && res.Value)
            {
                // The text is read here and passed to the worker as em, so the worker never
                // touches the edit control.
                string email = edit.EditContent;

                ShowBusy("正在绑定邮箱，请稍后...");
               
                // The control and the e-mail are passed as state. The PUT runs off the UI thread,
                // so any control access has to go back through the Dispatcher.
                ThreadPoolHelper.QueueUserWorkItem<WPFAccount, string>((ts, em) =>
                {
                    SRestRequest tSearch = PelraVioRemote.GetWeiShopManageRestRequest();
                    tSearch.AddParameter("email", em);
                    tSearch.AddUrlSegment("shop_id", wpfHelper.Passport._id);

                    IResult<MShop> result = tSearch.PUT<MShop>("/shop/{shop_id}");


                    // Invoke runs this block synchronously on the UI thread. HideBusy comes first
                    // so the indicator clears on both success and failure.
                    ts.Dispatcher.Invoke(new Action(() =>
                    {

                        HideBusy();

                        if (result.success)
                        {
                            // The box shows the submitted value, not data taken from the response.
                            this.tbEmail.Text = em;
                            this.tbSettingEmail.Visibility = System.Windows.Visibility.Hidden;

                            return;
                        }
                        SoftEnv.Logger.Error(result.msg);

                        // The server's message is both logged and shown to the user.
                        wpfHelper.ShowMessage(result.msg);
                    }));
                }, this, email);
            }
        }

        /// <summary>
        /// Shared by the three bind flows. The parameter is the text shown in the busy indicator.
        /// </summary>
        private void ShowBusy(string p)
        {
            busyLogin.IsBusy = true;
            busyLogin.BusyContent = p;
        }

        private void HideBusy()
        {
            busyLogin.IsBusy = false;
        }
        #endregion



        #region 绑定新浪微博

        private void hlSettingSina_Click(object sender, RoutedEventArgs e)
        {
            // The sign-in keys come from config.xml; without them there is no page to sign in on.
            if (string.IsNullOrEmpty(SoftEnv.SinaAppKey) || string.IsNullOrEmpty(SoftEnv.SinaCallback))
            {
                wpfHelper.ShowMessage("未设置新浪微博的应用密钥，无法绑定");
                return;
            }
            // The client holds the key, secret and callback, and later the uid and access token
            // that the code exchange fills in.
            SinaClient sina = new SinaClient(SoftEnv.SinaAppKey, SoftEnv.SinaAppSecret, SoftEnv.SinaCallback);

            // The browser dialog closes with true only after it has captured a code from the
            // callback URL into the static SinaCode.
            Nullable<bool> res = wpfHelper.ShowDModalWindow("新浪授权", new OpenPlantWebBrowser(sina.GetAuthorizeUrl(ResponseType.Code)));

            if (res.HasValue && res.Value)
            {
                if (!string.IsNullOrEmpty(OpenPlantWebBrowser.SinaCode))
                {
                    // The code exchange runs on the UI thread before the busy indicator appears.
                    // It has to finish first because the worker reads uid and AccessToken from
                    // this client.
                    sina.GetAccessTokenByAuthorizationCode(OpenPlantWebBrowser.SinaCode);

                    ShowBusy("正在绑定,请稍后...");

                    // Only the server bind call is moved to the thread pool.
                    ThreadPoolHelper.QueueUserWorkItem<WPFAccount, SinaClient>((ts, s) =>
                    {

                        SRestRequest request = PelraVioRemote.GetPelraVioManageRestRequest();
                        request.AddUrlSegment("uid", sina.uid);
                        request.AddParameter("access_token", sina.AccessToken);

                        // The POST binds this Weibo uid and token to the current account. The
                        // returned user's name fills the box.
                        IResult<MSinaUser> result = request.POST<MSinaUser>("/social/weibo/{uid}/bind");

                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            HideBusy();

                            if (result.success)
                            {
                                this.tbSina.Text = result.data.name;
                                this.tbSettingSina.Visibility = System.Windows.Visibility.Hidden;

                                return;
                            }
                            SoftEnv.Logger.Error(result.msg);

                            wpfHelper.ShowMessage(result.msg);
                        }));

                    }, this, sina);
                }

            }
        }
        #endregion

        #region 绑定QQ

        private void hlSettingQQ_Click(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(SoftEnv.QQAppKey) || string.IsNullOrEmpty(SoftEnv.QQCallback))
            {
                wpfHelper.ShowMessage("未设置QQ的应用密钥，无法绑定");
                return;
            }
            // As with Weibo, the client is built from the QQ settings and later gets its access
            // token and OpenID.
            TencentClient tencent = new TencentClient(SoftEnv.QQAppKey, SoftEnv.QQAppSecret, SoftEnv.QQCallback);

            Nullable<bool> res = wpfHelper.ShowDModalWindow("腾讯授权", new OpenPlantWebBrowser(tencent.GetAuthorizeUrl(ResponseType.Code)));
            if (res.HasValue && res.Value)
            {
                if (!string.IsNullOrEmpty(OpenPlantWebBrowser.QQCode))
                {
                    tencent.GetAccessTokenByAuthorizationCode(OpenPlantWebBrowser.QQCode);

                    // This reply is used only to get the openid that the bind URL needs.
                    string tencentRes = tencent.SendCommand("oauth2.0/me");

                    #region  去右边

                    // The reply may arrive wrapped as callback( ... ); and stripping the wrapper
                    // leaves a plain JSON object for the deserializer. A reply without the prefix
                    // is parsed as it is.
                    if (tencentRes.StartsWith("callback("))
                    {
                        tencentRes = tencentRes.Replace("callback(", "");
                        tencentRes = tencentRes.Replace(");", "");
                    }
                    #endregion
                    try
                    {
                        // A reply that is not valid JSON throws here and goes to the catch, which
                        // logs the raw reply.
                        MQQResult result = JsonHelper.Deserialize<MQQResult>(tencentRes);
                        // OpenID is set before queuing because the worker reads it from the client
                        // passed in as q.
                        tencent.OpenID = result.openid;//初始化

                        ShowBusy("正在登录,请稍后...");

                        ThreadPoolHelper.QueueUserWorkItem<WPFAccount, TencentClient>((ts, q) =>
                        {

                            SRestRequest request = PelraVioRemote.GetPelraVioManageRestRequest();
                            request.AddUrlSegment("openid", q.OpenID);
                            request.AddParameter("access_token", q.AccessToken);
                            IResult<MQQUser> bindResult = request.POST<MQQUser>("/social/qq/{openid}/bind");

                            ts.Dispatcher.Invoke(new Action(() =>
                            {
                                HideBusy();

                                if (bindResult.success)
                                {

                                    this.tbQQ.Text = bindResult.data.nickname;
                                    this.tbSettingQQ.Visibility = System.Windows.Visibility.Hidden;

                                    return;
                                }
                                SoftEnv.Logger.Error(bindResult.msg);

                                wpfHelper.ShowMessage(bindResult.msg);

                            }));

                        }, this, tencent);
                    }
                    catch (Exception)
                    {
                        // The catch covers only parsing and the setup before queuing. Failures of
                        // the bind request are handled in the Dispatcher block.
                        SoftEnv.Logger.Error(tencentRes);
                        wpfHelper.ShowMessage("QQ登录失败，请稍后重试");
                    }
                }
            }
        }
        #endregion

        private void hlSettingMobile_Click(object sender, RoutedEventArgs e)
        {
            // Follows the e-mail flow, but sends mobile instead of email to the same PUT
            // /shop/{shop_id}.
            WPFAccountEdit edit = new WPFAccountEdit("手机");
            Nullable<bool> res = wpfHelper.ShowDModalWindow("绑定手机", edit);

            if (res.HasValue && res.Value)
            {
                string mobile = edit.EditContent;

                ShowBusy("正在绑定手机，请稍后...");

                ThreadPoolHelper.QueueUserWorkItem<WPFAccount, string>((ts, m) =>
                    {
                        SRestRequest tSearch = PelraVioRemote.GetWeiShopManageRestRequest();
                        tSearch.AddParameter("mobile", m);
                        tSearch.AddUrlSegment("shop_id", wpfHelper.Passport._id);

                        IResult<MShop> result = tSearch.PUT<MShop>("/shop/{shop_id}");

                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            HideBusy();

                            if (result.success)
                            {
                                this.tbMobile.Text = m;
                                this.tbSettingMobile.Visibility = System.Windows.Visibility.Hidden;

                                return;
                            }
                            SoftEnv.Logger.Error(result.msg);

                            wpfHelper.ShowMessage(result.msg);
                        }));
                    }, this, mobile);
            }
        }
    }
}
