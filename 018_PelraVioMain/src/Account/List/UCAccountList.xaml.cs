/*
 * Shows an array of MAccount items in a list box, or a placeholder canvas when the array is null
 * or empty. It also exposes the list box's selection to callers and has a check box that selects
 * or clears every row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.WPFControls;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.Main.Account.List
{
    /// <summary>
    /// UCAccountList.xaml 的交互逻辑
    /// </summary>
    public partial class UCAccountList : KWPFUserControl
    {
        public UCAccountList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the list box's live selection collection, so callers also see selections made by
        /// the select-all check box.
        /// </summary>
        public IList SelectedItems
        {
            get { return lbAccountList.SelectedItems; }
        }

        public MAccount[] ItemsSource
        {
            get
            {
                // The cast assumes ItemsSource was assigned through this property; any other
                // collection type set directly on the list box would make this getter throw.
                return (MAccount[])lbAccountList.ItemsSource;
            }
            set
            {
                lbAccountList.ItemsSource = value;

                try
                {
                    // A null or zero-length array shows the placeholder, while an array of 3
                    // accounts shows the list and collapses the placeholder.
                    if ((lbAccountList.ItemsSource != null) && ((MAccount[])lbAccountList.ItemsSource).Count() > 0)
                    {
                        lbAccountList.Visibility = Visibility.Visible;
                        nullCanvas.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        lbAccountList.Visibility = Visibility.Collapsed;
                        nullCanvas.Visibility = Visibility.Visible;
                    }
                }
                catch (System.Exception exp)
                {
                    // On any exception the message is logged and the list is shown instead of the
                    // placeholder.
                    SoftEnv.Logger.Fatal(exp.Message);
                    lbAccountList.Visibility = Visibility.Visible;
                    nullCanvas.Visibility = Visibility.Collapsed;
                }

            }
        }

        private void OnUncheckItem(object sender, RoutedEventArgs e)
        {
        }

        private void checkAll_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so both false and the indeterminate null state clear
            // the selection.
            if (checkAll.IsChecked == true)
                lbAccountList.SelectAll();
            else lbAccountList.UnselectAll();
        }
    }
}
