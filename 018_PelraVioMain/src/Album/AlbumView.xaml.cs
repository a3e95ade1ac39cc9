/*
 * Shows one album. It starts with the title passed in, then on load fetches the album record on a
 * thread-pool thread. Back on the UI thread it stores the record and replaces the title with the
 * server's. The back button returns the main window to the album list, and the add button widens
 * the photo strip by one blank 100-wide cell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mivinex.Net;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.WPFControls;
using PelraVio.SDK;
using PelraVio.SDK.Models;

namespace PelraVio.Main.Album
{
    /// <summary>
    /// 专辑查看页面
    /// </summary>
    public partial class AlbumView : KWPFUserControl
    {
        private string AlbumID;
        private MAlbum mAlbum;
        /// <summary>
        /// Backed directly by the heading text block, so setting it updates the view at once.
        /// </summary>
        private string AlbumTitle
        {
            get { return this.tbCurrentTitle.Text; }
            set { this.tbCurrentTitle.Text = value; }
        }

        public AlbumView(string album_id, string album_title)
        {
            this.InitializeComponent();

            this.AlbumID = album_id;
            this.AlbumTitle = album_title;

            this.Loaded += new RoutedEventHandler(AlbumView_Loaded);
        }

        void AlbumView_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAlbumBasicInfo();
        }

        private void ShowBusy(string title)
        {
            busyIndicator.IsBusy = true;
            busyIndicator.BusyContent = title;
        }

        private void HideBusy()
        {
            busyIndicator.IsBusy = false;
        }


        /// <summary>
        /// 加载专辑中的图片
        /// </summary>
        private void LoadAlbumPhoto()
        {

        }

        /// <summary>
        /// 加载专辑基本信息
        /// </summary>
        private void LoadAlbumBasicInfo()
        {
            // The album id is passed as state, so the worker does not read the field.
            ThreadPoolHelper.QueueUserWorkItem<AlbumView, string>((ts, aid) =>
                {
                    SRestRequest request = PelraVioRemote.GetPelraVioManageRestRequest();

                    request.AddUrlSegment("album_id", aid);
                    IResult<MAlbum> result = request.GET<MAlbum>("/album/{album_id}");


                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        // HideBusy clears the indicator whether or not the request succeeded.
                        HideBusy();
                        if (result.success)
                        {
                            mAlbum = result.data;
                            this.AlbumTitle = result.data.title;
                        }
                        else
                        {
                            if (result == null)
                            {
                                wpfHelper.ShowMessage("查询相册信息出差请稍后重试");
                            }
                            else
                            {
                                // On failure the server's message is shown to the user.
                                wpfHelper.ShowMessage(result.msg);
                            }
                        }
                    }));
                }, this, AlbumID);
        }

        private void btnGotoMain_Click(object sender, RoutedEventArgs e)
        {
            // Navigation goes through the registered main window, not through a parent of this
            // control.
            PelraVio.WPFControls._Lib.WPFHelper._RegisteredMainWindow.BackPageControl(FormPage.PHOTOALBUM_LIST);
        }

        private void ibtnAddPhoto_Click(object sender, RoutedEventArgs e)
        {
            // Adds a transparent cell as tall as the strip. The strip is widened by the same 100
            // so the new child fits; for example, a 300-wide strip becomes 400.
            Grid ng = new Grid();
            ng.Width = 100;
            ng.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            ng.Height = this.photoList.Height;
            this.photoList.Width = this.photoList.Width + 100;

            this.photoList.Children.Add(ng);
        }

    }
}
