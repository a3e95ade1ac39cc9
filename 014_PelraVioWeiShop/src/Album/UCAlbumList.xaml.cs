/*
 * Lists the shop's albums page by page with a DataPager and lets the user add, edit, delete and
 * open them. Each load runs on a thread-pool thread. It first fetches every album to find the
 * highest index, which it keeps in lastIndex for the next new album. It then fetches one page and
 * passes the result back to the UI thread, which sets the pager and the list. A successful add,
 * edit or delete reloads the list. Opening an album shows its photos on the main control's Photos
 * page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WeiShop.Album.Edit;
using PelraVio.WeiShop.Album.Photos;
using PelraVio.WPFControls._Lib;
using PelraVio.WPFControls._Lib.Controls.Paging;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;

namespace PelraVio.WeiShop.Album
{
    /// <summary>
    /// 微相本相册列表：分页显示、添加、编辑、删除相册，打开相册的照片（UCPhotoList）
    /// </summary>
    public partial class UCAlbumList : KWPFUserControl
    {
        /// <summary>
        /// Highest album index of the last load; AlbumEdit creates the next album after it.
        /// </summary>
        public int lastIndex { get; set; }

        public UCAlbumList()
        {
            InitializeComponent();
            this.Loaded += UCAlbumList_Loaded;
        }

        /// <summary>
        /// Runs once: the control is loaded again each time its tab is shown.
        /// </summary>
        private void UCAlbumList_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= UCAlbumList_Loaded;
            // The page size is set before the first load, so the pager's page count and the offset
            // sent in _initData use the same size.
            this.listPager.PageSize = SoftEnv.PageSize;
            // The pager raises PageChanged only when the user moves, so setting PageIndex after a
            // load does not start another load.
            this.listPager.PageChanged += new DataPager.PageChangedRouteEventHandler(listPager_PageChanged);
            _initData(1);
        }

        private void listPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            _initData(this.listPager.PageIndex);
        }

        private void _initData(int pageIndex)
        {
            this.busyIndicator.IsBusy = true;
            // The control and the page index go in as arguments. Inside the callback, every UI
            // access goes through ts.Dispatcher, because this code runs off the UI thread.
            ThreadPoolHelper.QueueUserWorkItem<UCAlbumList, int>((ts, pi) =>
            {
                // All albums, for the highest index a new album is placed after.
                SRestRequest all = PelraVioRemote.GetWeiShopManageRestRequest();
                all.AddParameter("offset", 0);
                // The limit is large enough to return every album in one request. If this request
                // fails, lastIndex keeps its value from the previous load.
                all.AddParameter("limit", 1000000);
                IResult<MAlbum[]> allResult = all.GET<MAlbum[]>("/album");
                if (allResult.success && allResult.data != null)
                {
                    // DefaultIfEmpty(0) makes Max give 0 when there are no albums instead of
                    // throwing. For example, indexes 3, 7 and 5 give 7.
                    ts.lastIndex = allResult.data.Select(a => a.index).DefaultIfEmpty(0).Max();
                }

                SRestRequest restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
                // The 1-based page becomes a record offset: page 3 with a page size of 20 gives
                // offset 40.
                restRequest.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                restRequest.AddParameter("limit", SoftEnv.PageSize);
                IResult<MAlbum[]> result = restRequest.GET<MAlbum[]>("/album");
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    if (result.success && result.data != null)
                    {
                        // result.total counts all albums, not only this page. For example, 45
                        // albums at 20 a page show as 3 pages.
                        ts.listPager.TotalCount = result.total;
                        ts.listPager.PageIndex = pi;
                        ts._initListData(result.data);
                    }
                    else
                    {
                        SoftEnv.Logger.Error(result.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！");
                        // On failure the pager is reset to page 1 of an empty list, and the empty
                        // message is shown.
                        ts.listPager.TotalCount = 0;
                        ts.listPager.PageIndex = 1;
                        ts._initListData(null);
                    }
                }));
            }, this, pageIndex);
        }

        private void _initListData(MAlbum[] albums)
        {
            // Null and a zero-length array are both treated as an empty list.
            bool empty = albums == null || albums.Length == 0;
            this.lsDataList.ItemsSource = albums;
            this.lsDataList.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
            this.tbEmptyMsg.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new album is given lastIndex from the last load. After it is saved, the list
            // goes back to page 1.
            AlbumEdit edit = new AlbumEdit(null, lastIndex);
            // Only a true result reloads the list; false or null leave it as it is.
            if (this.wpfHelper.ShowDModalWindow("添加相册", edit, Application.Current.Windows[0]) == true)
            {
                _initData(1);
            }
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            _initData(this.listPager.PageIndex);
        }

        /// <summary>
        /// The buttons of a row: the row's Grid carries its album in Tag, e.Source is the button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MAlbum album = (sender as Grid).Tag as MAlbum;
            switch ((e.Source as FrameworkElement).Name)
            {
                case "btPhotos":
                    _ShowPhotos(album);
                    break;
                case "btEdit":
                    // The editor edits a copy, so a cancelled edit leaves the row as it was.
                    AlbumEdit edit = new AlbumEdit(new MAlbum { _id = album._id, name = album.name, description = album.description });
                    if (this.wpfHelper.ShowDModalWindow("编辑相册", edit, Application.Current.Windows[0]) == true)
                    {
                        _initData(this.listPager.PageIndex);
                    }
                    break;
                case "btDelete":
                    _DeleteAlbum(album);
                    break;
            }
            // Marking the click handled stops it from bubbling further up from the row.
            e.Handled = true;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click opens the photos; other clicks pass on to the list.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                _ShowPhotos((sender as Grid).Tag as MAlbum);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The photos open over the list on the Photos tab; their 返回 goes back to the list.
        /// </summary>
        private void _ShowPhotos(MAlbum album)
        {
            WPFHelper._RegisteredWeiShopMainUserControl.AddPageControl(ShopFormPage.Photos, new UCPhotoList(album));
        }

        private void _DeleteAlbum(MAlbum album)
        {
            if (!this.wpfHelper.ShowConfirm("此操作不可逆,确定删除相册“" + album.name + "”吗？"))
            {
                return;
            }
            SRestRequest restRequest = PelraVioRemote.GetWeiShopManageRestRequest();
            restRequest.AddUrlSegment("album_id", album._id);
            // The delete request runs on the UI thread, and the reload starts only after the
            // delete has succeeded.
            IResult result = restRequest.DELETE("/album/{album_id}");
            if (result.success)
            {
                SoftEnv.Logger.Info("删除相册" + album._id + "成功");
                _initData(this.listPager.PageIndex);
            }
            else
            {
                SoftEnv.Logger.Info("删除相册" + album._id + "失败" + result.msg);
                this.wpfHelper.ShowMessage("删除相册失败" + result.msg);
            }
        }
    }
}
