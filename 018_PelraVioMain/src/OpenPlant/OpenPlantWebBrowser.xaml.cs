/*
 * Hosts an OAuth sign-in page in a WebBrowser and watches its navigations for the registered Weibo
 * or QQ callback URL. When the browser is about to load a callback, it reads the code query value
 * and stores it in a static property. It then cancels the navigation and closes the owner dialog
 * with true, and callers read SinaCode or QQCode afterwards. Because these properties are static,
 * the value is shared across instances and is still there after the dialog closes. Script errors
 * are silenced after each navigation through the browser's inner COM object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.SDK;

namespace PelraVio.Main.OpenPlant
{
    /// <summary>
    /// 设置
    /// </summary>
    public partial class OpenPlantWebBrowser : KWPFUserControl
    {
        /// <summary>
        /// 访问的URL
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// 新浪授权的返回值
        /// </summary>
        public static string SinaCode { get; set; }

        /// <summary>
        /// 腾讯授权的返回值
        /// </summary>
        public static string QQCode { get; set; }

        /// <summary>
        /// QQ用户的OpenID
        /// </summary>
        public static string QQOpenID { get; set; }

        public OpenPlantWebBrowser(string url)
        {
            this.InitializeComponent();
            this.URL = url;
            this.Loaded += new RoutedEventHandler(WPFSetting_Loaded);
        }

        void WPFSetting_Loaded(object sender, RoutedEventArgs e)
        {
            // Navigation starts on Loaded, once the browser control is ready.
            this.wbOauth.Navigate(URL);
            // Clears any Weibo code left by an earlier dialog, so a stale value is not read as
            // this sign-in's result.
            SinaCode = "";

            this.wbOauth.Navigated +=new NavigatedEventHandler(wbOauth_Navigated);
        }

        void wbOauth_Navigated(object sender, NavigationEventArgs e)
        {

            SuppressScriptErrors(this.wbOauth, true);
        }

        public void SuppressScriptErrors(WebBrowser wb, bool Hide)
        {
            // WPF's WebBrowser keeps its underlying ActiveX browser in this non-public field, and
            // reflection reaches it to set Silent, which hides script error dialogs. If the field
            // or its value is missing, the method simply returns.
            FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null) return;
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null) return;
            // Silent is set through late-bound InvokeMember because the COM interface type is not
            // referenced. The return value is not used.
            object objComWebBrowser1 = objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });

        }

        private void wbOauth_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            WebBrowser wb = sender as WebBrowser;

            #region 新浪处理
            // Only a fresh navigation whose URL begins with the registered callback counts; back
            // and forward navigations are ignored. A callback config.xml does not give is skipped.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New &&
                !string.IsNullOrEmpty(SoftEnv.SinaCallback) && e.Uri.ToString().StartsWith(SoftEnv.SinaCallback))
            {
                // The browser is hidden so the callback page is not shown while the code is read.
                wb.Visibility = System.Windows.Visibility.Hidden;

                // Item2 holds the query pairs and is cast to a List so Find can be used. For
                // example, ...?code=abc yields abc. With no code pair, Find returns a default pair
                // whose Value is null, which leads to the retry branch.
                Tuple<string, IEnumerable<KeyValuePair<string, string>>> res = URLHelper.UrlToData(e.Uri.ToString());

                List<KeyValuePair<string, string>> ress = res.Item2 as List<KeyValuePair<string, string>>;
                string sinaCode = ress.Find(p => p.Key == "code").Value;

                if (!string.IsNullOrEmpty(sinaCode))
                {
                    SinaCode = sinaCode;
                    wpfHelper.CloseOwnerForm(true);
                    // Cancelling stops the browser from loading the callback address itself.
                    e.Cancel = true;
                }
                else
                {
                    // Without a code, the sign-in page is loaded again and shown, along with a
                    // message asking the user to retry.
                    wb.Navigate(URL);
                    wb.Visibility = System.Windows.Visibility.Visible;
                    wpfHelper.ShowMessage("授权失败，请重试！");
                }
                // Returning here stops a URL that also matches the QQ callback from being handled
                // twice.
                return;
            }
            #endregion

            #region 腾讯
            // Same handling for QQ, with the code stored in QQCode.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New &&
                !string.IsNullOrEmpty(SoftEnv.QQCallback) && e.Uri.ToString().StartsWith(SoftEnv.QQCallback))
            {
                wb.Visibility = System.Windows.Visibility.Hidden;

                Tuple<string, IEnumerable<KeyValuePair<string, string>>> res = URLHelper.UrlToData(e.Uri.ToString());
                List<KeyValuePair<string, string>> ress = res.Item2 as List<KeyValuePair<string, string>>;

                string qqCode = ress.Find(p => p.Key == "code").Value;

                if (!string.IsNullOrEmpty(qqCode))
                {
                    QQCode = qqCode;
                    wpfHelper.CloseOwnerForm(true);
                    e.Cancel = true;
                }
                else
                {
                    wb.Visibility = System.Windows.Visibility.Visible;
                    wb.Navigate(URL);
                    wpfHelper.ShowMessage("授权失败，请重试！");
                }
            }
            #endregion

        }
    }
}
