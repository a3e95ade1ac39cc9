using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelraVio.Main.News;
using PelraVio.Main.Passports;
using PelraVio.Main.Portal;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.Main
{
    /// <summary>
    /// The program's window (App's StartupUri). It logs in first, then shows one tab for each
    /// page of FormPage it hosts, each page a stack of controls (the page's own control at the
    /// bottom) in its panel, and keeps the tray icon. The pages reach it as WPFHelper._RegisteredMainWindow.
    /// </summary>
    public partial class MainWindow : KWPFWindow, IWPFMainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            tabStudio.Tag = StudioPanel;
            tabMovie.Tag = MoviePanel;
            tabWeiShop.Tag = WeiShopPanel;
            tabWeiLink.Tag = WeiLinkPanel;
            tabNews.Tag = NewsPanel;
            tabMobile.Tag = MobilePanel;
            tabSetting.Tag = SettingPanel;
            PageTabControl.SelectionChanged += PageTabControl_SelectionChanged;
            PageTabControl.PreviewMouseLeftButtonDown += PageTabControl_PreviewMouseLeftButtonDown;
            WPFHelper.RegisterMainWindow(this);
            taskbarIcon.Icon = Properties.Resources.ico;
            taskbarIcon.DataContext = this;
            taskbarIcon.DoubleClickCommand = new DobileClickCommand(this);
            this.Icon = PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(Properties.Resources.ico);
            this.Loaded += MainWindow_Loaded;
            this.Closed += (sender, e) => taskbarIcon.Dispose();
        }

        /// <summary>
        /// Shows the login with the shop that logged in last on this machine (ShopGetAll orders by
        /// login time), so its remembered password and auto-login apply. Closing the login ends the
        /// program.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Once: showing the window again from the tray must not log in again.
            this.Loaded -= MainWindow_Loaded;
            this.Hide();
            var shops = wpfHelper.ShopDAL.ShopGetAll();
            MShop lastShop = shops.success && shops.data != null && shops.data.Length > 0 ? shops.data[0] : null;
            if (wpfHelper.ShowDModalWindow("登录", new WPFLogin(true, lastShop), this) != true)
            {
                this.Close();
                return;
            }
            // Keeps the websocket to the server up for the rest of the run; App_Exit stops it.
            wpfHelper.ShopDAL.RemoteConnect();
            InitPages();
            Open();
        }

        /// <summary>
        /// Built after login, because the pages read the rights the login set. A tab whose feature
        /// the shop's level or the sub-account's rights do not open is removed.
        /// </summary>
        private void InitPages()
        {
            this.Title = SoftEnv.Version.name + " - " + wpfHelper.Passport.name;
            SetPage(tabStudio, true, () => new MainNavigate());
            SetPage(tabMovie, SoftEnv.OpenWeiMovie && SoftEnv.HasMovieAccess, () => new MainMovieNavigate());
            SetPage(tabWeiShop, SoftEnv.OpenWeiShop && SoftEnv.HasWeiShopAccess, () => new PelraVio.WeiShop.MainUI.MainPage());
            SetPage(tabWeiLink, SoftEnv.OpenWeiLink, () => new WeiLinkNavigate());
            SetPage(tabNews, SoftEnv.OpenNews, () => new WPFNewsList());
            SetPage(tabMobile, true, () => new MobileMainPage());
            SetPage(tabSetting, true, () => new SettingMainPage());
            ShowPage(FormPage.StartPage);
        }

        private void SetPage(TabItem tab, bool open, Func<KWPFUserControl> page)
        {
            if (open)
            {
                ((Grid)tab.Tag).Children.Add(page());
            }
            else
            {
                PageTabControl.Items.Remove(tab);
            }
        }

        /// <summary>
        /// Shows the panel of the chosen tab only.
        /// </summary>
        private void PageTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (TabItem tab in PageTabControl.Items)
            {
                ((Grid)tab.Tag).Visibility = tab.IsSelected ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A click on the tab already shown takes its page back to the page's own control, the way
        /// back from a control that has no return of its own (such as the customer list).
        /// </summary>
        private void PageTabControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TabItem tab = ItemsControl.ContainerFromElement(PageTabControl, e.OriginalSource as DependencyObject) as TabItem;
            if (tab != null && tab.IsSelected)
            {
                BackPageControl(FormPage.StartPage);
            }
        }

        /// <summary>
        /// The tab of a page this window hosts; any other page (Main, NULL, PreviousPage, StartPage
        /// and the inner pages the builders name) is the tab on screen.
        /// </summary>
        private TabItem PageTab(FormPage formPage)
        {
            switch (formPage)
            {
                case FormPage.StudioPage:
                    return tabStudio;
                case FormPage.FormMovie:
                    return tabMovie;
                case FormPage.MoblePage:
                    return tabMobile;
                case FormPage.SettingPage:
                    return tabSetting;
                default:
                    return (TabItem)PageTabControl.SelectedItem ?? tabStudio;
            }
        }

        public void AddPageControl(FormPage formPage, KWPFUserControl control)
        {
            TabItem tab = PageTab(formPage);
            Grid panel = (Grid)tab.Tag;
            foreach (UIElement child in panel.Children)
            {
                child.Visibility = Visibility.Collapsed;
            }
            panel.Children.Add(control);
            PageTabControl.SelectedItem = tab;
        }

        /// <summary>
        /// Removes the top control of the page's stack; StartPage goes back to the page's own
        /// control. The page's own control is never removed.
        /// </summary>
        public void BackPageControl(FormPage formPage)
        {
            Grid panel = (Grid)PageTab(formPage).Tag;
            while (panel.Children.Count > 1)
            {
                panel.Children.RemoveAt(panel.Children.Count - 1);
                if (formPage != FormPage.StartPage)
                {
                    break;
                }
            }
            if (panel.Children.Count > 0)
            {
                panel.Children[panel.Children.Count - 1].Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// StartPage is the first tab, the studio page.
        /// </summary>
        public void ShowPage(FormPage formPage)
        {
            PageTabControl.SelectedItem = formPage == FormPage.StartPage ? tabStudio : PageTab(formPage);
        }

        public void CloseALL()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Brings the window back from the tray or the taskbar.
        /// </summary>
        public void Open()
        {
            this.Show();
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            this.Activate();
        }
    }
}
