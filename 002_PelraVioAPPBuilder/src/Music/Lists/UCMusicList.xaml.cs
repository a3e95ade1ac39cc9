/*
 * Shows music records in a list, or an empty message in its place, and plays a clicked record
 * through a media element. Clicks reach one handler on a Grid whose Tag holds the record, and the
 * clicked element's Name picks the action. Selection mode and selected items pass straight through
 * to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.SDK.Models;
using System.Windows;
using System.Windows.Controls;

namespace PelraVio.APPBuilder.Music.Lists
{
    /// <summary>
    /// UCMusicList.xaml 的交互逻辑
    /// </summary>
    public partial class UCMusicList : KWPFUserControl
    {


        public System.Collections.IList SelectedItems
        {
            get
            {

                return this.lsDataList.SelectedItems;
            }
        }


        /// <summary>
        /// Write-only: it decides how many rows SelectedItems can hold.
        /// </summary>
        public System.Windows.Controls.SelectionMode lvSelectionMode
        {
            set
            {
                this.lsDataList.SelectionMode = value;
            }
        }

        public MMusic[] ItemSource
        {
            get
            {

                // Reading makes the list visible as a side effect and leaves the empty message as
                // it was.
                this.lsDataList.Visibility = System.Windows.Visibility.Visible;
                return (MMusic[])this.lsDataList.ItemsSource;
            }
            set
            {
                this.lsDataList.Visibility = System.Windows.Visibility.Visible;
                this.lsDataList.ItemsSource = value;


                // For null or zero-length input, e.g. new MMusic[0], the list collapses and only
                // tbEmptyMsg shows.
                if (value != null && value.Count() > 0)
                {
                    this.lsDataList.Visibility = System.Windows.Visibility.Visible;
                    this.tbEmptyMsg.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.lsDataList.Visibility = System.Windows.Visibility.Collapsed;
                    this.tbEmptyMsg.Visibility = System.Windows.Visibility.Visible;
                }
            }

        }


        public UCMusicList()
        {
            InitializeComponent();
        }


        public event Action RefreshAction;



        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            try
            {
                // Playback stops before the action is checked, so any click ends the current
                // track.
                mPlayer.Stop();

                var bd = sender as Grid;
                var fe = e.Source as System.Windows.FrameworkContentElement;

                // A sender that isn't a Grid or a source that isn't a FrameworkContentElement
                // throws here, and the empty catch leaves playback stopped.
                var org = (MMusic)bd.Tag;
                var action = fe.Name;


                switch (action)
                {
                    // This is the only name that starts playback.
                    case "hlGoToGetPass":
                        {
                            if (org != null && !string.IsNullOrEmpty(org.file_path))
                            {
                                PlayMusic(org);
                            }
                        }
                        break;
                }

            }
            catch (Exception)
            {

            }

        }


        private void PlayMusic(MMusic MShopMusic)
        {
            if (!string.IsNullOrEmpty(MShopMusic.file_path))
            {
                // A relative path makes the Uri constructor throw, and from Button_Click that is
                // swallowed.
                mPlayer.Source = new Uri(MShopMusic.file_path);
                mPlayer.Play();
            }
        }

        public void StopMusic()
        {
            mPlayer.Stop();
        }


    }




}
