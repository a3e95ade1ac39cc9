/*
 * Displays an array of bespeak records and switches to an empty-message text when there is nothing
 * to show. The parent view subscribes to RefeshListAction to reload its current page.
 */
using PelraVio.WPFControls._Lib.WPFCommon;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PeltaVik.Bespeak.Bespeak.Lists
{
    /// <summary>
    /// WPFBespeakListView.xaml 的交互逻辑
    /// </summary>
    public partial class WPFBespeakListView : KWPFUserControl
    {
        public WPFBespeakListView()
        {
            InitializeComponent();
        }



        public event Action RefeshListAction;

        public PelraVio.SDK.Models.MBespeak[] ItemsSource
        {
            get { return (PelraVio.SDK.Models.MBespeak[])lbInviteList.ItemsSource; }
            set
            {
                // For null or empty input only visibility changes, so the getter still returns the
                // previously bound array.
                if (value == null || value.Length == 0)
                {
                    lbInviteList.Visibility = System.Windows.Visibility.Hidden;
                    tbEmptyMsg.Visibility = Visibility.Visible;
                    return;
                }
                lbInviteList.ItemsSource = value;
                tbEmptyMsg.Visibility = System.Windows.Visibility.Hidden;
                lbInviteList.Visibility = Visibility.Visible;
            }
        }
    }
}
