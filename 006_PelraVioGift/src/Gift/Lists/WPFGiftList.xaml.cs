using PelraVio.WPFControls._Lib.WPFCommon;
using System;
using System.Windows;

namespace PelraVio.Gift.Gift.Lists
{
    /// <summary>
    /// WPFGiftList.xaml 的交互逻辑: the gift invites of one page (the same list as
    /// PeltaVik.Bespeak's WPFBespeakListView).
    /// </summary>
    public partial class WPFGiftList : KWPFUserControl
    {
        public WPFGiftList()
        {
            InitializeComponent();
        }

        public event Action RefeshListAction;

        /// <summary>
        /// Null or empty shows only the empty message.
        /// </summary>
        public PelraVio.SDK.Models.MInvite[] ItemsSource
        {
            get { return (PelraVio.SDK.Models.MInvite[])lbInviteList.ItemsSource; }
            set
            {
                if (value == null || value.Length == 0)
                {
                    lbInviteList.Visibility = Visibility.Hidden;
                    tbEmptyMsg.Visibility = Visibility.Visible;
                    return;
                }
                lbInviteList.ItemsSource = value;
                tbEmptyMsg.Visibility = Visibility.Hidden;
                lbInviteList.Visibility = Visibility.Visible;
            }
        }
    }
}
