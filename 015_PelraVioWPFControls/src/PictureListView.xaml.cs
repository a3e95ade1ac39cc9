/*
 * Shows picture thumbnails in a WPF ListView, with an optional count title, an add button, a
 * delete button on each item, drag reordering inside the list and file drops from the operating
 * system. Each entry is a PictureItem kept in a PictureItemCollection, which links every added
 * item back to this control. Through that link the item gets PictureResourceUrl and the Dispatcher
 * it needs when its icon loads on a worker thread. Reading IconImage first returns a shared
 * placeholder and queues that load. Add, delete, select, double click, reorder and OS drop actions
 * are passed to the host as events, and the host decides the outcome.
 */
using PelraVio.SDK;
using PelraVio.WPFControls._Lib.Helper;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex;
using Mivinex.Drawing;
using Mivinex.Net.Restful;
using Mivinex.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace PelraVio.WPFControls
{
    /// <summary>
    /// _PictureListView.xaml 的交互逻辑
    /// </summary>
    public partial class PictureListView : KWPFUserControl
    {
        public static string[] PhotoExtensions = new[] { "jpg", "png", "jpeg" };
        //
        public string ItemTitle { get; set; }
        /// <summary>
        /// InitializeComponent builds the XAML parts that the properties below use, such as
        /// ListView and tbTitle. After that, _InitSet turns on file dropping for the whole control.
        /// </summary>
        public PictureListView()
        {
            InitializeComponent();

            _InitSet();
        }

        /// <summary>
        /// Base address handed to SRestRequest when an item's file is not on disk; items reach it
        /// through their _Parent link.
        /// </summary>
        public string PictureResourceUrl { get; set; }

        private void _InitSet()
        {
            this._InitDragFromOS();
        }

        /// <summary>
        /// This is the ListView's live selection list. ListView_MouseMove packs the same list into
        /// the drag data.
        /// </summary>
        public System.Collections.IList SelectedItems
        {
            get
            {
                return this.ListView.SelectedItems;
            }
        }

        System.Windows.Size _ImageSize = new System.Windows.Size(50, 50);
        public System.Windows.Size ImageSize
        {
            get
            {
                return _ImageSize;
            }
            set
            {
                _ImageSize = value;
            }
        }

        /// <summary>
        /// The getter casts whatever the setter put into ItemsSource. Until PictureItems has been
        /// assigned it returns null, so SetStatus needs an assignment first.
        /// </summary>
        public PictureItemCollection PictureItems
        {
            get
            {
                return (PictureItemCollection)this.ListView.ItemsSource;
            }
            set
            {
 
                // The count shown is taken before the add button is inserted, so it counts only
                // the caller's items. With a single item, an empty collection or no ItemTitle the
                // collection is shown without title or add button; only a null collection is
                // replaced by one holding just the add button.
                if (value != null && value.Count > 1 && !string.IsNullOrEmpty(ItemTitle))
                {
                    // For example, three caller items and ItemTitle "Photo" give the title
                    // "3个Photo".
                    tbTitle.Text = value.Count + "个" + ItemTitle;
                    tbTitle.Visibility = Visibility.Visible;
                    if (AllowAdd)
                    {
                        // The add button is an ordinary PictureItem with key "addButton" and IsAdd
                        // true, which hides both close buttons through the template triggers.
                        // Inserting it raises CollectionChanged, so it gets its _Parent from the
                        // collection.
                        value.Insert(0, new PictureItem("addButton", "", "", "", true, true));
                    }
                    // When AllowAdd is true, the caller's own collection now holds the add button
                    // at index 0. PictureItems, SetStatus and the indexes sent to SortAction all
                    // include it. Assigning the same collection again inserts another add button.
                    this.ListView.ItemsSource = value;
                }
                else
                {
                    tbTitle.Visibility = System.Windows.Visibility.Collapsed;
                    var temCollection = new PictureItem("addButton", "", "", "", true, true);
                    // CreatePictureItemCollection sets _Parent itself, because items passed to the
                    // collection constructor raise no CollectionChanged.
                    this.ListView.ItemsSource = value ?? CreatePictureItemCollection(temCollection);
                }
               
            }
        }

        /// <summary>
        /// True enables drops on the ListView and subscribes the drag-sort handlers; false
        /// unsubscribes them. Each true assignment adds one more subscription.
        /// </summary>
        public bool AllowDropList
        {
            get
            {
               return this.ListView.AllowDrop;
            }
            set
            {
                this.ListView.AllowDrop = value;
                if (value == true)
                {
                    this.ListView.SelectionMode = SelectionMode.Extended;
                    this.ListView.MouseMove += ListView_MouseMove;
                    this.ListView.Drop += ListView_Drop;
                }
                else
                {
                    this.ListView.SelectionMode = SelectionMode.Extended;
                    this.ListView.MouseMove -= ListView_MouseMove;
                    this.ListView.Drop -= ListView_Drop;
                }
            }
        }

        /// <summary>
        /// Read only while PictureItems is being assigned, so it must be set before that assignment
        /// to take effect.
        /// </summary>
        public bool AllowAdd;

        bool allowSort = false;
        /// <summary>
        /// Only ListView_Drop reads allowSort, and that handler is attached by AllowDropList.
        /// Sorting therefore needs both properties true. Setting this to any value also turns
        /// ListView.AllowDrop on.
        /// </summary>
        public bool AllowSort
        {
            get
            {
                return allowSort;
            }
            set
            {
                this.ListView.AllowDrop = true;
                allowSort = value;
            }
        }

        #region 从操作系统拖动图片

        /// <summary>
        /// Backing delegate for the custom PictureDragingFromOS accessors below; it is null while
        /// no handler is attached.
        /// </summary>
        PictureDragingFromOSHandler _ImageDragingFromOSHandler;
        /// <summary>
        /// 允许从操作系统中拖动文件到控件来进行上传
        /// </summary>
        public event PictureDragingFromOSHandler PictureDragingFromOS
        {
            add
            {
                _ImageDragingFromOSHandler += value;
            }
            remove
            {
                _ImageDragingFromOSHandler -= value;
            }
        }


        void _InitDragFromOS()
        {
            // Drop is enabled on the whole user control, not only on the list. Drops that land on
            // the ListView bubble up to the handlers below.
            this.AllowDrop = true;

            // Only file drops get the Copy effect. Any other data keeps the default effects.
            this.DragEnter += new DragEventHandler((sender, e) =>
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effects = DragDropEffects.Copy;
                }
            });
            this.Drop += new DragEventHandler((sender, e) =>
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        // If the dropped data is not a string array, the as-cast gives null and
                        // handlers receive Files as null.
                        var files = e.Data.GetData(DataFormats.FileDrop, false) as string[];
                        PictureDragingFromOSEventArgs eventArgs = new PictureDragingFromOSEventArgs()
                        {
                            Files = files,
                            Cancel = false,
                        };

                        // The handlers get this control as sender, because the lambda is attached
                        // to the control itself.
                        if (_ImageDragingFromOSHandler != null)
                        {
                            _ImageDragingFromOSHandler(sender, eventArgs);
                        }
                    }
                });
        }

        #endregion
        /// <summary>
        /// One list entry. Key, Path, UrlPath and Name are set only by the constructor or Clone.
        /// Changes to IconImage, Image, Status, Enabled and Selected raise PropertyChanged so
        /// bindings update.
        /// </summary>
        public class PictureItem : ICloneable, INotifyPropertyChanged
        {
            /// <summary>
            /// These placeholders are shared by every item and built once, when PictureItem is first
            /// used. Reading IconImage before loading finishes returns this bitmap.
            /// </summary>
            private static ImageSource _TempIconImage = CreateBitmapSource(Properties.Resources.nophoto, 120, 120);
            /// <summary>
            /// Placeholder returned by Image until a real bitmap is assigned.
            /// </summary>
            private static BitmapSource _TempImage = CreateBitmapSource(Properties.Resources.nophoto, 120, 120);
            #region Public Constructors

            /// <summary>
            /// An empty or null key throws a plain Exception. A null urlPath means a missing local
            /// file can never be downloaded.
            /// </summary>
            public PictureItem(string key, string path, string urlPath = null, string name = "", bool isImageFile = true, bool IsAdd = false)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    Key = key;
                }
                else
                {
                    throw new Exception("错误：图片列表的Key不能为空");
                }
                Name = name;
                Path = path;
                IsImageFile = isImageFile;
                UrlPath = urlPath;
                this.IsAdd = IsAdd;

            }

            #endregion

            #region Public Properties

            public string Key { get; private set; }
            public string Path { get; private set; }
            public string UrlPath { get; private set; }
            public string Name { get; private set; }
            public bool IsImageFile { get; set; }
            public object Tag { get; set; }
            /// <summary>
            /// 是否添加
            /// </summary>
            public bool IsAdd { get; set; }
            private ImageSource _IconImage;
            /// <summary>
            /// Reading this starts work: the first read queues a background load. Setting null
            /// makes the next read start a new load.
            /// </summary>
            public ImageSource IconImage
            {
                get
                {
                    return BeginLoadIconImage();
                }
                set
                {
                    _IconImage = value;
                    RaisePropertyChanged("IconImage");
                }
            }

            /// <summary>
            /// Example: Path points to a file that does not exist, UrlPath is "u/7" and IsImageFile
            /// is true. The worker downloads "u/7/120" to Path; if that throws, it downloads "u/7".
            /// It then builds an ImageSource from the file and assigns it on the UI thread. If the
            /// second download fails too, the outer catch logs the error and the placeholder stays.
            /// </summary>
            private ImageSource BeginLoadIconImage()
            {

                if (_IconImage == null)
                {
                    // The placeholder is set before the work is queued. Reads during loading then
                    // find a non-null value, return it at once and queue nothing more.
                    _IconImage = _TempIconImage;

                    // The item goes in as the state argument ts, so the worker reads ts; this
                    // refers to the same item.
                    ThreadPoolHelper.QueueUserWorkItem(ts =>
                    {
                        try
                        {
                            // A null or empty Path skips the download and goes to the local
                            // thumbnail branch below. _Parent must already be set here, from the
                            // collection or from CreatePictureItemCollection, or reading
                            // PictureResourceUrl throws and the error is only logged.
                            if (!string.IsNullOrEmpty(ts.Path) && !File.Exists(ts.Path))//如果本地没有该文件，则从网络上下载
                            {
                                SRestRequest sr = new SRestRequest(ts._Parent.PictureResourceUrl);
                                if (!string.IsNullOrEmpty(ts.UrlPath))
                                {
                                    if (this.IsImageFile)
                                    {
                                        try
                                        {
                                            sr.Download(ts.UrlPath + "/120", ts.Path);
                                        }
                                        catch (Exception ex)
                                        {

                                            sr.Download(ts.UrlPath, ts.Path);
                                        }
                                        // The Invoke arguments are evaluated first, so the image
                                        // is built on the worker thread. Only the assignment runs
                                        // on the UI thread, and Invoke blocks the worker until it
                                        // completes.
                                        ts._Parent.Dispatcher.Invoke(new Action<PictureItem, ImageSource>((ts1, is1) =>
                                        {
                                            ts1.IconImage = is1;
                                        }),
                                       ts,
                                       PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(ts.Path));

                                    }
                                    else
                                    {
                                        SoftEnv._logger.Info("该文件不是图片文件，则为动态影像文件!");
                                       
                                        //===============调用新的API获取录像文件的任意帧=============
                                        try
                                        {
                                            // A file that is not an image is fetched through the
                                            // "/cover" path into Path. A 120 by 120 thumbnail is
                                            // then made from it. A failure is logged and the
                                            // placeholder stays.
                                            sr.Download(ts.UrlPath + "/cover", ts.Path);   //下载文件至本地
                                            ts._Parent.Dispatcher.Invoke(new Action<PictureItem, ImageSource>((ts1, is1) =>
                                            {
                                                ts1.IconImage = is1;
                                            }),
                                       ts,
                                       PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(Mivinex.Drawing.ImageHelper.GetThumbnailImage(ts.Path,120,120,false)));//ImageSource
                                        }
                                        catch (Exception ex)
                                        {

                                            SoftEnv._logger.Fatal("下载文件出错",ex);
                                        }

                                    
                                    //===============调用新的API获取录像文件的任意帧=============
                                    }
                                }
                                else
                                {
                                    // Without UrlPath nothing can be fetched. _IconImage keeps the
                                    // placeholder, so later reads do not try again.
                                    SoftEnv.Logger.Info(string.Format("本地图片路径{0}未找到,服务器文件地址为null无法下载文件。",ts.Path));
                                }
                            }
                            else
                            {
                                // This branch runs when Path exists locally, and also when Path is
                                // empty. An empty Path is passed to GetThumbnailImage unchanged.
                                ts._Parent.Dispatcher.Invoke(new Action<PictureItem, ImageSource>((ts1, is1) =>
                                {
                                    try
                                    {
                                        ts1.IconImage = is1;
                                    }
                                    catch (Exception ex)
                                    {

                                        SoftEnv._logger.Fatal("获取照片缩略图错误", ex);
                                    }

                                }),
                               ts,
                               PelraVio.WPFControls._Lib.Helper.ImageHelper.GetImageSource(Mivinex.Drawing.ImageHelper.GetThumbnailImage(ts.Path, 120, 120, false)));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure leaves the placeholder in _IconImage. Because it is not
                            // null, no later read retries the load.
                            SoftEnv.Logger.Fatal("异常记录："+ex .Message);
                        }
                       
                    }, this);

                }
                return _IconImage;
            }

            private string _Status;
            /// <summary>
            /// StatusConverter turns this text into an icon: "syncing" and "notsync" get one, any
            /// other value gets none.
            /// </summary>
            public string Status
            {
                get
                {
                    return _Status;
                }
                set
                {
                    _Status = value;
                    RaisePropertyChanged("Status");
                }
            }

            BitmapSource _Image;
            /// <summary>
            /// Unlike IconImage, reading Image never starts a load; it only substitutes the
            /// placeholder.
            /// </summary>
            public BitmapSource Image
            {
                get
                {
                    if (_Image == null)
                    {
                        _Image = _TempImage;
                    }
                    return _Image;
                }
                set
                {
                    _Image = value;
                    RaisePropertyChanged("Image");
                }
            }

            bool _Enabled;

            /// <summary>
            /// Any assignment, true or false, also clears Selected. The Enabled notification is
            /// raised before the Selected one.
            /// </summary>
            public bool Enabled
            {
                get
                {
                    return _Enabled;
                }
                set
                {
                    _Enabled = value;
                    RaisePropertyChanged("Enabled");
                    if (Selected)
                    {
                        Selected = false;
                    }
                }
            }

            bool _Selected = false;

            public bool Selected
            {
                get
                {
                    return _Selected;
                }
                set
                {
                    _Selected = value;
                    RaisePropertyChanged("Selected");
                }
            }

            #endregion

            #region Internal properties
            /// <summary>
            /// Set when the item is added or inserted into a PictureItemCollection, or by
            /// CreatePictureItemCollection. The icon loader reads it without checking for null.
            /// </summary>
            internal PictureListView _Parent { get; set; }
            #endregion

            public void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            #region ICloneable members
            /// <summary>
            /// 不复制控件部分
            /// </summary>
            /// <returns></returns>
            public object Clone()
            {
                // The copy is built from Key and Path only. Name, IsImageFile, IsAdd, Status,
                // Selected and _Parent therefore take their defaults. Copying IconImage reads the
                // getter, which may start a load on the source item. It also gives the copy a
                // non-null icon, so the copy never loads one itself.
                return new PictureItem(Key, Path)
                {
                    Image = this.Image,
                    Tag = this.Tag,
                    IconImage = this.IconImage,
                    Enabled = this.Enabled,
                    UrlPath = this.UrlPath,
                };
            }
            #endregion
        }

        /// <summary>
        /// Remembers the owning control so it can link items to it as they are added.
        /// </summary>
        public class PictureItemCollection : ObservableCollection<PictureItem>
        {
            #region Internal Constructors

            internal PictureItemCollection(PictureListView imageListView)
            {
                _Init(imageListView);
            }

            internal PictureItemCollection(PictureListView imageListView, IEnumerable<PictureItem> items)
                : base(items)
            {
                _Init(imageListView);
            }

            internal PictureItemCollection(PictureListView imageListView, IList<PictureItem> items)
                : base(items)
            {
                _Init(imageListView);
            }

            #endregion

            #region Internal Properties

            internal PictureListView PictureListView { get; private set; }

            /// <summary>
            /// Updates every item whose key matches; keys are not required to be unique. No match
            /// changes nothing. The add button's key is "addButton".
            /// </summary>
            internal void SetStatus(string key, string status)
            {
                foreach (var item in this.Where(p => p.Key == key))
                {
                    item.Status = status;
                }
            }

            #endregion

            #region Private methods

            void _Init(PictureListView imageListView)
            {
                this.PictureListView = imageListView;
                this.CollectionChanged += PictureItemCollection_CollectionChanged;
            }

            /// <summary>
            /// Only NewItems are handled, so removed items keep their _Parent. A Clear gives no
            /// NewItems. A Move lists the moved item again, and the same parent is assigned once
            /// more.
            /// </summary>
            void PictureItemCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                if (e.NewItems != null)
                {
                    foreach (PictureItem item in e.NewItems)
                    {
                        // The parent is attached on Add and Insert so that the icon loader can
                        // reach PictureResourceUrl and the Dispatcher. Items given to the
                        // constructor are not covered here.
                        item._Parent = this.PictureListView;
                    }
                }
            }

            #endregion
        }

        #region EventListenner
        public event Action action;

        /// <summary>
        /// The action event has no arguments, so handlers read SelectedItems themselves. Marking
        /// the event handled stops it bubbling to parent elements.
        /// </summary>
        private void ListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (action != null)
            {
                action();
            }
            e.Handled = true;
        }

        public event Action<object, MouseButtonEventArgs> ItemDoubleClick;

        /// <summary>
        /// The sender and mouse arguments are passed on unchanged; the event is then marked
        /// handled.
        /// </summary>
        private void ListViewItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ItemDoubleClick != null)
            {
                ItemDoubleClick(sender, e);
            }
            e.Handled = true;
        }

        public event Action<string, Action> ItemDeleteClick;

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is expected to hold its PictureItem. A Tag of another type skips
            // deletion without a message.
            Button bn = sender as Button;
            PictureItem img = bn.Tag as PictureItem;
            if(ItemDeleteClick ==null)
            {
                MessageBox.Show("删除效果未实现！");
            }
            else
            {
                if (img != null)
                {
                    try
                    {
                        // Nothing is removed unless the host calls the callback, for example after
                        // confirming the delete. The callback removes the item by reference from
                        // the current PictureItems. Exceptions from the handler, or from a
                        // callback it calls directly, are logged and not rethrown.
                        ItemDeleteClick(img.Key, () => { PictureItems.Remove(img); });
                    }
                    catch (Exception ex)
                    {
                        SoftEnv.Logger.Fatal(ex);
                    }

                }
               

            }

            e.Handled = true;
        }

        public event Action AddItemClick;

        /// <summary>
        /// The host is expected to add the new item itself; adding to the collection links the item
        /// to this control.
        /// </summary>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            if (AddItemClick != null)
            {
                AddItemClick();
            }
            e.Handled = true;
        }

        #region 在列表中排序
        /// <summary>
        /// Starts a move drag of every selected item while the left button is pressed. Presses on a
        /// Thumb, such as a scroll bar thumb, are skipped so scrolling still works.
        /// </summary>
        private void ListView_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ListView lstMain = sender as ListView;
            if (lstMain != null)
            {
                // Check to see if the left mouse button is being pressed
                if (e.LeftButton == MouseButtonState.Pressed && e.OriginalSource.GetType() != typeof(System.Windows.Controls.Primitives.Thumb))
                {
                    //选择的列表
                    var items = lstMain.SelectedItems;

                    //拖动对象
                    DataObject dataObject = new DataObject(typeof(System.Collections.IList), items);
                    if (items.Count > 0)
                    {
                        // DoDragDrop does not return until the drop ends, so ListView_Drop runs
                        // inside this call. It reads back the same IList stored under the IList
                        // type key.
                        DragDrop.DoDragDrop(lstMain, dataObject, DragDropEffects.Move);
                    }

                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;
        }

        public event Action<int, int> SortAction;

        /// <summary>
        /// Nothing moves unless three things hold: the data carries the IList format, allowSort is
        /// true and SortAction has a subscriber. OS file drops lack that format and reach the
        /// control's own Drop handler.
        /// </summary>
        private void ListView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(System.Collections.IList)))
                if (allowSort)
                    if (SortAction != null)
                    {
                        //获取拖动列表
                        var listOfFiles = e.Data.GetData(typeof(System.Collections.IList)) as System.Collections.IList;

                        // Gives the index of the item under the pointer, or the last index when
                        // the pointer is over no item.
                        int index = GetCurrentIndex(e.GetPosition);

                        // Example with [A,B,C,D]. Dragging B onto D: indx 1 < index 3, so B moves
                        // 1→3 and the list becomes [A,C,D,B]. Dragging C then D onto A: indx 2 >
                        // index 0, so C moves 2→0 giving [C,A,B,D], then D moves 3→min(1,3)=1
                        // giving [C,D,A,B].
                        if (index > -1 && listOfFiles != null && listOfFiles.Count > 0)
                        {

                            //获取拖动列表的第一个实体
                            var firstImageItem = listOfFiles[0] as PictureItem;
                            // The first dragged item's position sets the direction of the move. It
                            // comes from PictureItems, which may include the add button at index 0.
                            int indx = PictureItems.IndexOf(firstImageItem); //被拖动item所在的索引
                            // Dropping onto the first dragged item's own position changes nothing
                            // and keeps the selection.
                            if (indx == index)
                            {
                                e.Handled = true;
                                return;
                            }
                            // Each dragged item is moved from where it sits now, and that pair is
                            // reported to SortAction. Dragged down, each lands at index and the
                            // earlier ones move up before it; dragged up, they fill index onwards.
                            for (int i = 0; i < listOfFiles.Count; i++)
                            {
                                int from = PictureItems.IndexOf(listOfFiles[i] as PictureItem);
                                int to = indx < index ? index : Math.Min(index + i, PictureItems.Count - 1);
                                PictureItems.Move(from, to);
                                // Moves are reported one at a time in order. A host that repeats
                                // them on its own list in the same order ends with the same
                                // arrangement.
                                SortAction(from, to);
                            }
                            //清空选择列表
                            this.ListView.SelectedItems.Clear();
                        }

                    }
        }

        /// <summary>
        /// Returns -1 for an empty list, and ListView_Drop then does nothing. Items without a
        /// container are skipped. If no container is under the pointer, the last index is returned,
        /// so a drop on empty space moves items to the end.
        /// </summary>
        int GetCurrentIndex(GetPositionDelegate getPosition)
        {
            int index = this.ListView.Items.Count - 1;
            for (int i = 0; i < this.ListView.Items.Count; i++)
            {
                ListViewItem itm = GetListViewItem(i);
                if (itm == null)
                {
                    continue;
                }

                if (IsMouseOverTarget(itm, getPosition))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// The bounds are in the target's own coordinates, and getPosition maps the drop point into
        /// that same space.
        /// </summary>
        bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            System.Windows.Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            System.Windows.Point mousePos = getPosition((IInputElement)target);
            return bounds.Contains(mousePos);
        }
        delegate System.Windows.Point GetPositionDelegate(IInputElement element);

        /// <summary>
        /// Returns null while the generator is still working, and also for items that currently
        /// have no container.
        /// </summary>
        ListViewItem GetListViewItem(int index)
        {
            if (this.ListView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return this.ListView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }


        /// <summary>
        /// Each wheel event scrolls exactly one line, whatever its size: a Delta of 120 and a Delta
        /// of 240 both give one line. Marking it handled keeps the ScrollViewer's own wheel
        /// scrolling from running as well.
        /// </summary>
        private void svPictrueListView_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            if (scrollViewer != null)
            {
                int scrollPosition = e.Delta;

                if (scrollPosition > 0)
                {
                    scrollViewer.LineUp();
                }
                if (scrollPosition < 0)
                {
                    scrollViewer.LineDown();
                }
            }
            e.Handled = true; //阻止默认行为
        }
        #endregion

        #endregion
        /// <summary>
        /// Select runs lazily, so each _Parent is set while the base constructor enumerates the
        /// items. Null entries stay in the collection as nulls. Calling with no arguments gives an
        /// empty collection.
        /// </summary>
        public PictureItemCollection CreatePictureItemCollection(params PictureItem[] imageItems)
        {
            var items = imageItems.Select(p =>
            {
                if (p == null)
                {
                    return null;
                }
                p._Parent = this;
                return p;
            });
            return new PictureItemCollection(this, items);
        }

        #region 创建BitmapSource
        /// <summary>
        /// GetHbitmap creates a GDI bitmap that the caller must free. The finally below frees it
        /// even when the conversion throws.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// RotateImage is applied to img before its size is read. The drawing size then comes from
        /// GetThumbnailSize for the width by height box: 120 by 120 for the placeholders and 21 by
        /// 21 for the status icons.
        /// </summary>
        internal static BitmapSource CreateBitmapSource(System.Drawing.Image img, int width, int height)
        {
            Mivinex.Drawing.ImageHelper.RotateImage(img);
            System.Drawing.Size size = Mivinex.Drawing.ImageHelper.GetThumbnailSize(img.Size, new System.Drawing.Size(width, height));
            using (Bitmap bm = new Bitmap(size.Width, size.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm))
                {
                    g.DrawImage(img, 0, 0, size.Width, size.Height);
                }
                IntPtr hBitmap = bm.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
        }


        /// <summary>
        /// Returns null both for a missing file, logged as an error, and for any exception, logged
        /// as fatal. Callers must handle null. The using releases the file as soon as the bitmap is
        /// built.
        /// </summary>
        internal static BitmapSource CreateBitmapSource(string imagePath, int width, int height)
        {
            try
            {
                if (File.Exists(imagePath))
                {
                    using (var img = System.Drawing.Image.FromFile(imagePath))
                    {
                        return CreateBitmapSource(img, width, height);
                    }
                }
                else
                {
                    SoftEnv.Logger.Error("获取图片信息错误,错误信息：图片不存在：" + imagePath);

                    return null;
                }
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Fatal("获取BitmapSource错误,错误信息：", ex);
                return null;
            }
        }

        #endregion


        /// <summary>
        /// Forwards to the collection, so PictureItems must be assigned before calling.
        /// </summary>
        public void SetStatus(string key, string status)
        {
            this.PictureItems.SetStatus(key, status);
        }


        /// <summary>
        /// The control fills Files; handlers may set Cancel.
        /// </summary>
        public class PictureDragingFromOSEventArgs : EventArgs
        {
            public bool Cancel { get; set; }
            public string[] Files { get; internal set; }
        }

        public delegate void PictureDragingFromOSHandler(object sender, PictureDragingFromOSEventArgs e);
    }

    public class StatusConverter : IValueConverter
    {

        /// <summary>
        /// A null value matches neither case and returns null. A value that is not a string makes
        /// the cast throw. Each call builds a new bitmap from the resources.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            string state = (string)value;
            switch (state)
            {
                case "syncing":
                    return PictureListView.CreateBitmapSource(Properties.Resources.syncing, 21, 21);
                case "notsync":
                    return PictureListView.CreateBitmapSource(Properties.Resources.notsync, 21, 21);
            }
            return null;
        }

        /// <summary>
        /// The conversion works only in one direction, so ConvertBack throws.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
