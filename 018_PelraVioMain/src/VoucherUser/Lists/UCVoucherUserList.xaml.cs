/*
 * Shows a list of voucher users with a header row, or an empty-state message when there are none.
 * Assigning ItemSource does four things: it sets each entry's image path, starts background
 * lookups for each album owner's phone and avatar, marks each entry as new or existing by looking
 * up its mobile, and switches which elements are visible. One click handler on each row serves
 * three buttons: it marks the user online, opens the inline name editor, or saves the name through
 * a REST PUT. Background work goes through ThreadPoolHelper with the control passed in, and UI
 * updates return via Dispatcher.Invoke. busyIndicator is raised before work is queued and lowered
 * in both the success and failure branches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.WPFControls._Lib.WPFCommon;
using Mivinex.Net.Restful;
using Mivinex.Threading;
using PelraVio.Shop.Remote;

namespace PelraVio.Main.VoucherUser.Lists
{
    public partial class UCVoucherUserList : KWPFUserControl
    {
        public UCVoucherUserList()
        {
            InitializeComponent();
        }

        public MVoucherUser[] ItemSource
        {
            get
            {
                this.lsDataList.Visibility = Visibility.Visible;
                return (MVoucherUser[])lsDataList.ItemsSource;
            }
            set
            {
                this.lsDataList.Visibility = Visibility.Visible;
                // InitImageForData changes the entries in place and returns the same array. The
                // later steps and the cast in the emptiness check therefore all work on the one
                // object that is bound to the list.
                lsDataList.ItemsSource = InitImageForData(value);
                //3、在获取客户信息的时候，一并根据 album_id 查出父级客户的手机号。
                GetCustomerByAlbumID(value);
                //12、对现有的数据中，处理服务器跟本地对比的状态问题：
                SetUserIsNew(value);
                // A null assignment and a zero-length array both hide the header and list and show
                // tbEmptyMsg. For example, three users show the list, and new MVoucherUser[0]
                // shows the message.
                if (this.lsDataList.ItemsSource != null && ((MVoucherUser[])this.lsDataList.ItemsSource).Count() > 0)
                {
                    this.gvHeader.Visibility = Visibility.Visible;
                    this.lsDataList.Visibility = Visibility.Visible;
                    this.tbEmptyMsg.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.gvHeader.Visibility = Visibility.Hidden;
                    this.lsDataList.Visibility = Visibility.Hidden;
                    this.tbEmptyMsg.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// 设置客户端是新用户
        /// </summary>
        /// <param name="value">客户端用户信息</param>
        private void SetUserIsNew(MVoucherUser[] value)
        {
            if(value!=null)
            {
                for (int i = 0; i < value.Count(); i++)
                {
                    // Filters by the current passport's _id. An entry counts as new only when this
                    // lookup returns no customers for its mobile.
                    var customer = wpfHelper.ShopDAL.GetCustomersByMobile(value[i].mobile, wpfHelper.Passport._id, null, "");
                    if (customer.data.Length == 0)
                    {
                        //新用户
                        value[i].isNew = true;
                    }
                    else
                    {
                        //已经有用户了
                        value[i].isNew = false;
                    }
                }
            }
        }

        /// <summary>
        /// 为数据初始化图片地址
        /// </summary>
        private IEnumerable InitImageForData(MVoucherUser[] value)
        {
            string defaultPath = "/Resources/customer_header.png";
            if (value != null)
            {
                for (int i = 0; i < value.Count(); i++)
                {
                    if (value[i] != null && string.IsNullOrEmpty(value[i].file_path))
                    {
                        value[i].file_path = defaultPath;
                    }
                    else
                    {
                        value[i].file_path = defaultPath;
                    }
                }
            }
            // Returns the input array unchanged in identity, or null when null was passed in.
            return value;
        }

        /// <summary>
        /// 根据服务端作品主键值查询相册信息，并修改对应的手机号
        /// </summary>
        /// <param name="value">服务端客户信息</param>
        private void GetCustomerByAlbumID(MVoucherUser[] value)
        {
            if (value == null)
            {
                return;
            }
            // Each entry with an album shows this "querying" text until its worker replaces it. If
            // the album request fails, or the album has no customer, the text stays.
            string  albumMobile = "正在查询...";
            for (int i = 0; i < value.Count(); i++)
            {
                if (value[i].album != null && !string.IsNullOrEmpty(value[i].album._id))
                {
                    value[i].album_mobile = albumMobile;
                    // Passing this and value[i] as arguments gives each worker its own entry as v,
                    // rather than a lambda that reads the loop index.
                    ThreadPoolHelper.QueueUserWorkItem<UCVoucherUserList, MVoucherUser>((ts, v) =>
                    {
                        string mobile;
                        var srest = PelraVioRemote.GetShopClientRestRequest();
                        srest.AddUrlSegment("id", v.album._id);
                        // The album response replaces v.album wholesale, so the customer filled in
                        // below is attached to the fetched album, not to the original one.
                        var aResult = srest.GET<MAlbum>("/album/{id}");
                        if (aResult.success)
                        {
                            v.album = aResult.data;
                            if (aResult.data != null && aResult.data.customer != null)
                            {
                                // Reuses the same request object for the customer lookup. Clear
                                // drops the album's id segment before the customer's id is added.
                                srest.Clear();
                                srest.AddUrlSegment("id", aResult.data.customer._id);
                                var cResult = srest.GET<MCustomer>("/customer/{id}");
                                if (cResult.success)
                                {
                                    if (cResult.data.avatar != null && string.IsNullOrEmpty(cResult.data.file_path))
                                    {
                                        // A customer who has an avatar but no local path gets a
                                        // computed icon path. This path is later the download
                                        // target and the file-existence check.
                                        cResult.data.file_path = SoftEnv.GetIconPathByCID(cResult.data._id, "voucher");
                                    }
                                    v.album.customer = cResult.data;
                                    // Picks the phone text by customer type. Wedding shows both
                                    // partners' numbers on two lines, baby shows parent_mobile,
                                    // and art shows mobile. Any other type, including null, gets a
                                    // "no phone set" message.
                                    switch (v.album.customer.type)
                                    {
                                        case "wedding":
                                            {
                                                mobile = cResult.data.boy_mobile +"\n"+ cResult.data.girl_mobile;
                                                break;
                                            }
                                        case "baby":
                                            {
                                                mobile = cResult.data.parent_mobile;
                                                break;
                                            }
                                        case "art":
                                            {
                                                mobile = cResult.data.mobile;
                                                break;
                                            }
                                        default:
                                            {
                                                mobile = "未设置手机号";
                                                break;
                                            }
                                    }
                                    v.album_mobile = mobile;
                                    if (v.album.customer.avatar != null)
                                    {
                                        var url = v.album.customer.avatar;
                                        var savePath = v.album.customer.file_path;
                                        // Downloads only when no file exists at the path, so an
                                        // avatar cached by an earlier load is reused without a
                                        // request.
                                        if (!File.Exists(savePath))
                                        {
                                            var http = new SRestRequest(SoftEnv.ShopClientResourceURL);
                                            try
                                            {
                                                // Tries the 60-pixel variant first by appending
                                                // "/60" to the avatar URL. The catch falls back to
                                                // the full image.
                                                http.Download(url + "/60", savePath);
                                                // file_path is assigned on the UI thread after a
                                                // download, because the list is bound to these
                                                // entries.
                                                ts.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    v.file_path = savePath;
                                                }));
                                            }
                                            catch (Exception ex)
                                            {
                                                SoftEnv.Logger.Fatal("下载缩略图失败", ex);
                                                SoftEnv.Logger.Fatal("开始下载原图");
                                                // This second download is outside any try. If it
                                                // throws, the exception escapes the worker, and
                                                // v.file_path keeps the value set earlier.
                                                http.Download(url, savePath);
                                                ts.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    v.file_path = savePath;
                                                }));
                                            }
                                        }
                                        else
                                        {
                                            // The cached-file branch sets file_path directly on
                                            // the worker thread, with no Dispatcher call.
                                            v.file_path = savePath;
                                        }
                                    }
                                }
                            }
                        }

                    }, this, value[i]);
                }
            }
        }

        /// <summary>
        /// Attached to each row's Grid, so sender is the row and e.Source is the button that raised
        /// the routed click. The row's Tag carries its MVoucherUser. The action is chosen by the
        /// button's Name, and other names do nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var gvUser = (sender as Grid);
            var btn = e.Source as FrameworkElement;
            var muser = (MVoucherUser)gvUser.Tag;
            switch (btn.Name)
            {
                case "btn_search":
                    {
                        _GetUserInfo(muser, gvUser);
                        break;
                    }
                case "btn_setting":
                    {
                        showEditPanel(muser, gvUser);
                        break;
                    }
                case "btn_save":
                    {
                        EditUserName(muser, gvUser);
                        break;
                    }
            }
            // Marks the click handled even for unmatched buttons, so it bubbles no further.
            e.Handled = true;
        }

        private void tbMobile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var sdr = (sender as TextBlock);
                if(sdr.Name =="tbMobile")
                {
                    // Only the TextBlock named tbMobile is copied. Any exception from the cast or
                    // the clipboard is swallowed, so the click never shows an error.
                    Clipboard.SetText(sdr.Text);
                    wpfHelper.ShowMessage("手机号复制成功!(你可以直接粘贴到QQ中发给好友.)","");
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// 在修改客户的备注名称
        /// </summary>
        /// <param name="muser"></param>
        /// <param name="grid"></param>
        private void EditUserName(MVoucherUser muser, Grid grid)
        {
            var spShow = (grid.FindName("showPanel") as StackPanel);
            var tbUserName = (spShow.FindName("tbUserName") as TextBlock);
            var spEdit = (grid.FindName("editPanel") as StackPanel);
            var tbEditUserName = (spEdit.FindName("tbVoucherUserName") as TextBox);
            // Compares trimmed texts, so edits that only add or remove surrounding spaces close
            // the editor without a request.
            if (tbUserName.Text.Trim().Equals(tbEditUserName.Text.Trim()))
            {
                hideEditPanel(muser,grid);
                return;
            }
            // The busy overlay covers the control until the worker's callback clears it on the UI
            // thread.
            busyIndicator.BusyContent = "正在提交数据，请稍后...";
            busyIndicator.IsBusy = true;
            // The name sent is the untrimmed editor text, read now on the UI thread before
            // queueing.
            ThreadPoolHelper.QueueUserWorkItem<UCVoucherUserList, Grid, MVoucherUser, string>((ts, gv, user, name) =>
            {
                var req = PelraVioRemote.GetShopClientRestRequest();
                req.Clear();
                req.AddParameter("name", name);
                req.AddUrlSegment("user_id", user._id);
                var result = req.PUT("/v1/user/{user_id}");
                if (result.success)
                {
                    // user_name is updated only after the server confirms. On failure the editor
                    // stays open with the typed text, and a message is shown.
                    user.user_name = name;
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        hideEditPanel(user, gv);
                    }));
                }
                else
                {
                    ts.Dispatcher.Invoke(new Action(() =>
                    {
                        ts.busyIndicator.IsBusy = false;
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                    }));
                }
            }, this, grid, muser, tbEditUserName.Text);
        }

        /// <summary>
        /// Hides the display panel, pre-fills the editor from muser.name, and shows the editor.
        /// showPanel, editPanel, tbUserName and tbVoucherUserName are looked up by name within the
        /// row's Grid.
        /// </summary>
        private void showEditPanel(MVoucherUser muser, Grid grid)
        {
            var spShow = (grid.FindName("showPanel") as StackPanel);
            spShow.Visibility = System.Windows.Visibility.Collapsed;
            var spEdit = (grid.FindName("editPanel") as StackPanel);
            var tbEditUserName = (spEdit.FindName("tbVoucherUserName") as TextBox);
            tbEditUserName.Text = muser.name;
            spEdit.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Copies the editor text into the display label before swapping the panels back. This
        /// happens on both the save path and the unchanged-name path.
        /// </summary>
        private void hideEditPanel(MVoucherUser muser, Grid grid)
        {
            var spShow = (grid.FindName("showPanel") as FrameworkElement);
            var tbUserName = (spShow.FindName("tbUserName") as TextBlock);
            var spEdit = (grid.FindName("editPanel") as FrameworkElement);
            var tbEditUserName = (spEdit.FindName("tbVoucherUserName") as TextBox);
            tbUserName.Text = tbEditUserName.Text;
            spShow.Visibility = System.Windows.Visibility.Visible;
            spEdit.Visibility = System.Windows.Visibility.Collapsed;
        }

        public event Action RefreshAction;

        /// <summary>
        /// Does nothing, and raises no busy overlay, when muser is null or has an empty _id.
        /// </summary>
        private void _GetUserInfo(MVoucherUser muser,Grid grid )
        {
            if (muser!=null&&!string.IsNullOrEmpty(muser._id))
            {
                busyIndicator.BusyContent = "正在获取，请稍后...";
                busyIndicator.IsBusy = true;
                ThreadPoolHelper.QueueUserWorkItem<UCVoucherUserList>((ts) =>
                {
                    var req = PelraVioRemote.GetShopClientRestRequest();
                    req.AddUrlSegment("user_id", muser._id);
                    // bool.ToString gives "True", so ToLower sends the parameter as "true".
                    req.AddParameter("online",true.ToString().ToLower());
                    var result = req.PUT("/v1/user/{user_id}");
                    if (result.success)
                    {
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.IsBusy = false;
                            wpfHelper.ShowMessage("获取客户信息成功。", "");
                            // The handler is never invoked in this file; only whether it has a
                            // subscriber is checked. online is set to true only when some handler
                            // is attached.
                            if (RefreshAction != null)
                            {
                                muser.online = true;
                            }
                        }));
                    }
                    else
                    {
                        // Every failure is logged. The message shown is the server's msg when
                        // present, otherwise a generic retry text.
                        SoftEnv.Logger.Error("获取客户信息失败,错误信息！" + result.msg);
                        
                        if (result.msg != null)
                        {
                            ts.Dispatcher.Invoke(new Action(() =>
                            {
                                ts.busyIndicator.IsBusy = false;
                                wpfHelper.ShowMessage(result.msg, "");
                            }));
                        }
                        else
                        {
                            ts.Dispatcher.Invoke(new Action(() =>
                            {
                                ts.busyIndicator.IsBusy = false;
                                wpfHelper.ShowMessage("获取客户信息失败,请稍后重试！", "");
                            }));
                        }
                    }
                }, this);
            }
        }
    }
}
