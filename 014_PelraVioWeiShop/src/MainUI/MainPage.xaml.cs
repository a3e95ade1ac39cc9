/*
 * Hosts the shop's main page as a tab control whose tabs (Series, Photos, Activity, Advice, Link)
 * each own a panel and a stack of user controls. On load it removes tabs the account may not use,
 * builds the stacks, and shows a starting page chosen from the login and access flags and the
 * static ShowAdvice request. ShowPage creates a tab's root list control the first time it is shown
 * and selects the tab. AddPageControl and BackPageControl push and pop further controls on a tab's
 * stack, so only the top control of each tab is visible. All of these need the stacks, which exist
 * only after the Loaded handler has run.
 */
namespace PelraVio.WeiShop.MainUI
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using PelraVio.SDK;
    using PelraVio.WPFControls;
    using PelraVio.WPFControls._Lib;
    using PelraVio.WPFControls._Lib.Controls;
    using PelraVio.WPFControls._Lib.WPFCommon;
    using PelraVio.WeiShop.Activities;
    using PelraVio.WeiShop.Album;
    using PelraVio.WeiShop.Series;
    using PelraVio.Chat;

    public partial class MainPage : KWPFUserControl, IWPFUserControl
    {
        /// <summary>
        /// Shared by every MainPage; when set, the next navigation setup tries to open the Advice
        /// page first, then clears it, so the request applies to one page load only.
        /// </summary>
        public static bool ShowAdvice;
        /// <summary>
        /// One stack per page: the bottom item is the root list created by ShowPage, the top item
        /// is the control currently visible. It stays null until _InitNavPanel runs from the Loaded
        /// handler, so calling the page methods before then throws.
        /// </summary>
        private System.Collections.Generic.Dictionary<ShopFormPage, System.Collections.Generic.Stack<KWPFUserControl>> PageControls;

        public MainPage()
        {
            this.InitializeComponent();
            this.InitThemes();
            WPFHelper.RegisterWeiShopMainUserControl(this);
            this.Loaded += new RoutedEventHandler(this.MainPage_Loaded);
        }

        /// <summary>
        /// Pushes a control over the current top of a page: every control already on that stack is
        /// hidden, the new one is added to the tab's panel and becomes the new top.
        /// </summary>
        public void AddPageControl(ShopFormPage shopFormPage, KWPFUserControl t)
        {
            System.Collections.Generic.Stack<KWPFUserControl> stack = this.PageControls[shopFormPage];
            foreach (KWPFUserControl control in stack)
            {
                control.Visibility = Visibility.Hidden;
            }
            Panel pagePanel = this.GetPagePanel(shopFormPage);
            pagePanel.Children.Add(t);
            stack.Push(t);
        }

        public bool AdviceIsSeleted()
        {
            return (this.ContentTabControl.SelectedItem == this.tab_advice);
        }

        /// <summary>
        /// Undoes AddPageControl: pops the top control, makes the one below it visible again and
        /// removes the popped one from the panel. With one item or none it does nothing, so the
        /// root list is never removed.
        /// </summary>
        public void BackPageControl(ShopFormPage formPage)
        {
            System.Collections.Generic.Stack<KWPFUserControl> stack = this.PageControls[formPage];
            if (stack.Count > 1)
            {
                KWPFUserControl item = stack.Pop();
                stack.Peek().Visibility = Visibility.Visible;
                Panel pagePanel = this.GetPagePanel(formPage);
                pagePanel.Children.Remove(item);
            }
        }

        /// <summary>
        /// Runs only after the first page is set up, since it is attached later in the Loaded
        /// handler. The ShowPage call it makes finds the stack already filled and only selects the
        /// same tab again.
        /// </summary>
        private void ContentTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ContentTabControl.SelectedItem == this.tab_series)
            {
                this.ShowPage(ShopFormPage.Series);
            }
            else if (this.ContentTabControl.SelectedItem == this.tab_photos)
            {
                this.ShowPage(ShopFormPage.Photos);
            }
            else if (this.ContentTabControl.SelectedItem == this.tab_activity)
            {
                this.ShowPage(ShopFormPage.Activity);
            }
            else if (this.ContentTabControl.SelectedItem == this.tab_advice)
            {
                this.ShowPage(ShopFormPage.Advice);
            }
            else if (this.ContentTabControl.SelectedItem == this.tab_visiteLink)
            {
                this.ShowPage(ShopFormPage.Link);
            }
            // The flag is set whenever a tab other than Advice becomes selected; this handler
            // never clears it.
            if (this.ContentTabControl.SelectedItem != this.tab_advice)
            {
                PelraVio.Chat.AdviceUserList.MainViewIsLoadingIMData = true;
            }
        }

        /// <summary>
        /// Maps each page to its panel in the layout; any other value throws, so a new page value
        /// needs a case here as well as in ShowPage.
        /// </summary>
        private System.Windows.Controls.Panel GetPagePanel(ShopFormPage shopFormPage)
        {
            switch (shopFormPage)
            {
                case ShopFormPage.Series:
                    return this.SeriesPanel;

                case ShopFormPage.Photos:
                    return this.PhotosPanel;

                case ShopFormPage.Activity:
                    return this.ActivityPanel;

                case ShopFormPage.Advice:
                    return this.AdvicePanel;

                case ShopFormPage.Link:
                    return this.visiteLinkPanel;
            }
            throw new Exception();
        }

        private void InitThemes()
        {
        }

        public void ShowIMItem()
        {
            this.ContentTabControl.SelectedItem = this.tab_advice;
        }

        /// <summary>
        /// Creates the root control only when the stack is empty, so showing the same page again
        /// keeps whatever controls were pushed onto it. Example: Photos first shown creates a
        /// UCAlbumList; pushing a detail control and then calling ShowPage(Photos) selects the tab
        /// and the detail stays on top.
        /// </summary>
        public void ShowPage(ShopFormPage shopFormPage)
        {
            KWPFUserControl control;
            System.Collections.Generic.Stack<KWPFUserControl> stack = this.PageControls[shopFormPage];
            if (stack.Count == 0)
            {
                switch (shopFormPage)
                {
                    case ShopFormPage.Series:
                        control = new UCSeriesList();
                        break;

                    case ShopFormPage.Photos:
                        control = new UCAlbumList();
                        break;

                    case ShopFormPage.Activity:
                        control = new UCActivitiesList();
                        break;

                    case ShopFormPage.Advice:
                        control = new PelraVio.Chat.AdviceUserList();
                        break;

                    case ShopFormPage.Link:
                        control = new UCLinkPanel();
                        break;

                    default:
                        throw new Exception();
                }
                this.AddPageControl(shopFormPage, control);
            }
            // Selecting the tab is what makes the page visible; if the tab was removed in the
            // Loaded handler the control is still created but its tab cannot be shown.
            switch (shopFormPage)
            {
                case ShopFormPage.Series:
                    this.ContentTabControl.SelectedItem = this.tab_series;
                    return;

                case ShopFormPage.Photos:
                    this.ContentTabControl.SelectedItem = this.tab_photos;
                    return;

                case ShopFormPage.Activity:
                    this.ContentTabControl.SelectedItem = this.tab_activity;
                    return;

                case ShopFormPage.Advice:
                    this.ContentTabControl.SelectedItem = this.tab_advice;
                    return;

                case ShopFormPage.Link:
                    this.ContentTabControl.SelectedItem = this.tab_visiteLink;
                    return;
            }
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Once: the host loads the page again each time it shows it, and the stacks must stay.
            this.Loaded -= new RoutedEventHandler(this.MainPage_Loaded);
            // Tabs are removed before the stacks are set up, and only for a logged-in account;
            // without a login every tab stays.
            if (SoftEnv.IsAccountLogin)
            {
                if (!SoftEnv.HasShopAccess)
                {
                    this.ContentTabControl.Items.Remove(this.tab_photos);
                    this.ContentTabControl.Items.Remove(this.tab_series);
                    this.ContentTabControl.Items.Remove(this.tab_activity);
                    this.ContentTabControl.Items.Remove(this.tab_visiteLink);
                }
                if (!SoftEnv.HasAdviceAccess)
                {
                    this.ContentTabControl.Items.Remove(this.tab_advice);
                }
            }
            this._InitNavPanel();
            // The handler is attached after the first page is set up, so that does not trigger it,
            // but before Advice is removed: when IM is off and Advice was the starting page, the
            // tab that takes its place gets its page through the handler.
            this.ContentTabControl.SelectionChanged += new SelectionChangedEventHandler(this.ContentTabControl_SelectionChanged);
            if (!SoftEnv.OpenIM)
            {
                this.ContentTabControl.Items.Remove(this.tab_advice);
            }
        }

        /// <summary>
        /// The stacks are rebuilt from scratch here, which is why the Loaded handler detaches
        /// itself. Example: ShowAdvice set, logged in, no Advice access but Shop access opens
        /// Photos; logged in with neither access shows no page at all.
        /// </summary>
        private void _InitNavPanel()
        {
            this.PageControls = new System.Collections.Generic.Dictionary<ShopFormPage, System.Collections.Generic.Stack<KWPFUserControl>>();
            this.PageControls.Add(ShopFormPage.Photos, new System.Collections.Generic.Stack<KWPFUserControl>());
            this.PageControls.Add(ShopFormPage.Series, new System.Collections.Generic.Stack<KWPFUserControl>());
            this.PageControls.Add(ShopFormPage.Activity, new System.Collections.Generic.Stack<KWPFUserControl>());
            this.PageControls.Add(ShopFormPage.Advice, new System.Collections.Generic.Stack<KWPFUserControl>());
            this.PageControls.Add(ShopFormPage.Link, new System.Collections.Generic.Stack<KWPFUserControl>());
            if (ShowAdvice)
            {
                if (SoftEnv.IsAccountLogin)
                {
                    if (SoftEnv.HasAdviceAccess)
                    {
                        this.ShowPage(ShopFormPage.Advice);
                    }
                    else if (SoftEnv.HasShopAccess)
                    {
                        this.ShowPage(ShopFormPage.Photos);
                    }
                }
                else
                {
                    // Without a login, a pending Advice request opens Advice; otherwise Photos is
                    // the default.
                    this.ShowPage(ShopFormPage.Advice);
                }
                ShowAdvice = false;
            }
            else if (SoftEnv.IsAccountLogin)
            {
                if (SoftEnv.HasShopAccess)
                {
                    this.ShowPage(ShopFormPage.Photos);
                }
                else if (SoftEnv.HasAdviceAccess)
                {
                    this.ShowPage(ShopFormPage.Advice);
                }
            }
            else
            {
                this.ShowPage(ShopFormPage.Photos);
            }
        }
    }
}
