/*
 * Shows an array of users in a list box, or an empty-state text block when there are none; the
 * setter switches which of the two is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.SDK.Models;

namespace PelraVio.Coupon.View
{
    public partial class VIPListModule : KWPFUserControl
    {
        public VIPListModule()
        {
            InitializeComponent();
        }
        #region 用户数据源

        public MUser[] ItemsSource
        {
            get { return (MUser[])this.lsDataList.ItemsSource; }
            set
            {
                // For a null or empty array only visibility changes, and the list keeps its
                // earlier ItemsSource, so the getter can still return the previous array.
                if (value == null || value.Length == 0)
                {
                    //隐藏列表框并显示空态文本。
                    this.lsDataList.Visibility = Visibility.Collapsed;
                    this.tbEmptyMsg.Visibility = Visibility.Visible;
                }
                else
                {
                    this.lsDataList.ItemsSource = value;
                    //显示列表框并隐藏空态文本。
                    this.tbEmptyMsg.Visibility = Visibility.Collapsed;
                    this.lsDataList.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
    }
}
