using System;
using System.Collections.Generic;
using System.Windows;
using Mivinex.Resources;
using PelraVio.SDK.Models;
using PelraVio.Shop.DAL;
using PelraVio.WPFControls._Lib.Controls;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.WPFControls._Lib
{
    /// <summary>
    /// The helper of one window or control (KWPFWindow, KWPFUserControl): messages, modal
    /// windows and closing the window the control sits in. The login state (Passport,
    /// AccountPassport, ShopDAL) and the registered main window and WeiShop main control are
    /// shared by every helper: login sets them on its own helper and the other controls read them
    /// from theirs.
    /// </summary>
    public class WPFHelper
    {
        private static MShop _Passport;
        private static MAccount _AccountPassport;
        private static readonly Lazy<ShopDAL> _ShopDAL = new Lazy<ShopDAL>(() => new ShopDAL());

        /// <summary>
        /// The windows ShowDModalWindow shows that are still open; CloseOwnerForm ends these with
        /// a result.
        /// </summary>
        private static readonly List<Window> _ModalWindows = new List<Window>();

        private readonly FrameworkElement _owner;

        public WPFHelper(Window window)
        {
            _owner = window;
        }

        public WPFHelper(KWPFUserControl control)
        {
            _owner = control;
        }

        #region 共享的登录状态和主窗口

        /// <summary>
        /// The shop logged in.
        /// </summary>
        public MShop Passport
        {
            get { return _Passport; }
            set { _Passport = value; }
        }

        /// <summary>
        /// The sub-account logged in, when a sub-account logged in.
        /// </summary>
        public MAccount AccountPassport
        {
            get { return _AccountPassport; }
            set { _AccountPassport = value; }
        }

        /// <summary>
        /// The data layer, one for the whole program (made on first use).
        /// </summary>
        public ShopDAL ShopDAL
        {
            get { return _ShopDAL.Value; }
        }

        /// <summary>
        /// The main window, once it has registered itself with RegisterMainWindow.
        /// </summary>
        public static IWPFMainWindow _RegisteredMainWindow { get; private set; }

        /// <summary>
        /// The WeiShop main control, once it has registered itself.
        /// </summary>
        public static IWPFUserControl _RegisteredWeiShopMainUserControl { get; private set; }

        public static void RegisterMainWindow(IWPFMainWindow mainWindow)
        {
            _RegisteredMainWindow = mainWindow;
        }

        public static void RegisterWeiShopMainUserControl(IWPFUserControl mainUserControl)
        {
            _RegisteredWeiShopMainUserControl = mainUserControl;
        }

        #endregion

        #region 消息和窗口

        public void ShowMessage(string msg)
        {
            ShowMessage(msg, "提示");
        }

        /// <summary>
        /// Shows the message in a modal window and waits until it is closed. It may be called
        /// from any thread; the window is shown on the owner's UI thread.
        /// </summary>
        public void ShowMessage(string msg, string title)
        {
            if (!_owner.Dispatcher.CheckAccess())
            {
                _owner.Dispatcher.Invoke(new Action(() => ShowMessage(msg, title)));
                return;
            }
            ShowDModalWindow(title, new Msg(msg));
        }

        /// <summary>
        /// Asks with 确定 and 取消; true when the user chose 确定.
        /// </summary>
        public bool ShowConfirm(string msg)
        {
            if (!_owner.Dispatcher.CheckAccess())
            {
                return _owner.Dispatcher.Invoke(() => ShowConfirm(msg));
            }
            return ShowDModalWindow("提示", new Msg(msg, true)) == true;
        }

        /// <summary>
        /// Shows the control in a modal LPWindow, owned by the window this helper's control sits
        /// in.
        /// </summary>
        public bool? ShowDModalWindow(string title, KWPFUserControl content)
        {
            return ShowDModalWindow(title, content, OwnerWindow);
        }

        /// <summary>
        /// Shows the control in a modal LPWindow with the title, and returns the result the
        /// control closed it with (CloseOwnerForm(bool)); closing it otherwise gives false or
        /// null. The window is closed on return.
        /// </summary>
        public bool? ShowDModalWindow(string title, KWPFUserControl content, Window owner)
        {
            LPWindow window = new LPWindow();
            window.KTitle = title;
            window.AddContent(content);
            // Only a window that is on screen can own the dialog.
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
            }
            bool closed = false;
            window.Closed += (sender, e) => closed = true;
            _ModalWindows.Add(window);
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                _ModalWindows.Remove(window);
                // The title bar's close button only hides the window, which also ends ShowDialog.
                if (!closed)
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Closes the window this helper's control sits in. A window shown by ShowDModalWindow
        /// returns dialogResult from it.
        /// </summary>
        public void CloseOwnerForm(bool dialogResult)
        {
            if (!_owner.Dispatcher.CheckAccess())
            {
                _owner.Dispatcher.Invoke(new Action(() => CloseOwnerForm(dialogResult)));
                return;
            }
            Window window = OwnerWindow;
            if (window == null)
            {
                return;
            }
            if (_ModalWindows.Contains(window))
            {
                // Setting the result of a dialog closes it.
                window.DialogResult = dialogResult;
            }
            else
            {
                window.Close();
            }
        }

        public void CloseOwnerForm()
        {
            CloseWindow();
        }

        /// <summary>
        /// Closes the window this helper's control sits in, without a result.
        /// </summary>
        public void CloseWindow()
        {
            if (!_owner.Dispatcher.CheckAccess())
            {
                _owner.Dispatcher.Invoke(new Action(CloseWindow));
                return;
            }
            Window window = OwnerWindow;
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Hands the data of a successful result on to onSuccess, or shows the result's message.
        /// </summary>
        public void ViewResult<T>(IResult<T> result, Action<T> onSuccess)
        {
            if (result.success)
            {
                onSuccess(result.data);
            }
            else
            {
                ShowMessage(result.msg, "错误提示");
            }
        }

        /// <summary>
        /// The window itself, or the window the control sits in (null while it is in none).
        /// </summary>
        private Window OwnerWindow
        {
            get { return _owner as Window ?? Window.GetWindow(_owner); }
        }

        #endregion
    }
}
