/*
 * Shows a chat panel for one friend relation. On load it shows the friend's name and fetches the
 * newest page of messages, rendering them as plain text in tbChatMessage. It then polls every
 * three seconds while the window is visible, and stores the last-read time per friend in
 * AdviceUserList.LASTREADMESSAGE. A toggled history panel pages through all messages oldest-first,
 * opening on the last page. Sending posts the input box text and then reloads the current view.
 * Closing the host window stops the polling timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows;
using PelraVio.WPFControls._Lib.WPFCommon;
using PelraVio.SDK.Models.IM;
using Mivinex.Net.Restful;
using PelraVio.Shop.Remote;
using PelraVio.SDK;

namespace PelraVio.Chat.Chat
{
    /// <summary>
    /// ChatForm.xaml 的交互逻辑
    /// </summary>
    public partial class ChatForm : KWPFUserControl
    {
        public DateTime ChatEndTime;
        public MIMRelation relation { get; set; }
        public List<MIMMessage> currentMessages { get; set; }
        /// <summary>
        /// A Windows Forms timer raises Tick on the thread that started it, here the UI thread, so
        /// timer_Tick can touch WPF controls directly.
        /// </summary>
        public System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// The relation may be omitted; the Loaded handler then closes the owner form instead of
        /// loading messages.
        /// </summary>
        public ChatForm(MIMRelation relation = null)
        {
            InitializeComponent();
            this.relation = relation;
            this.Loaded += ChatForm_Loaded;
        }

        private void ChatForm_Loaded(object sender, RoutedEventArgs e)
        {
            // The pager is wired before the relation check, so its PageChanged handler exists on
            // both paths.
            _initDataPagerConfig();
            if (relation == null)
            {
                this.wpfHelper.CloseOwnerForm();                
            }
            else
            {
                // A non-empty remark takes priority over the friend's own name.
                this.tbFriendName.Text = String.IsNullOrEmpty(relation.friend.remark) ? relation.friend.name : relation.friend.remark;
                _initCurrentData();
                _scrollTextToEnd();
                // Polling starts only after the first synchronous load has filled the text box.
                _startTimeToLoadData();
                SetUserLastReadTime();
            }
            // Runs whether or not a relation was given, so the Closing hook is attached in both
            // cases.
            SetParentCloseAction();
        }

        private void SetParentCloseAction()
        {
            Window window = Window.GetWindow(this);
            // Stopping the timer on Closing ends the three-second requests once the window goes
            // away.
            window.Closing += new System.ComponentModel.CancelEventHandler(w_Closing);
        }

        void w_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.timer.Stop();
        }

        /// <summary>
        /// 记录上次预读的时间
        /// </summary>
        private void SetUserLastReadTime()
        {
            // Keyed by the friend's id, so each call overwrites the previous time for that friend.
            // It is called on load, on every visible tick and after each successful send.
            AdviceUserList.LASTREADMESSAGE[relation.friend._id] = DateTime.Now;
        }

        private void _scrollTextToEnd()
        {
            this.tbChatMessage.ScrollToEnd();
        }

        private void _startTimeToLoadData()
        {
            timer.Tick += new EventHandler(timer_Tick);
            // Interval in milliseconds: one refresh every three seconds.
            timer.Interval = 3000;
            timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            var current_window = Window.GetWindow(this);
            // Ticks are skipped while the window is missing or hidden, but the timer itself keeps
            // running.
            if (current_window != null && System.Windows.Visibility.Visible == current_window.Visibility)
            {
                _initCurrentData();
                this.SetUserLastReadTime();
            }
        }

        /// <summary>
        /// 初始化聊天记录
        /// </summary>
        private void _initCurrentData()
        {
            // Asks for the newest PageSize messages by sorting on created descending from offset
            // 0. With PageSize 20 and 50 messages it gets messages 31 to 50, newest first.
            var request = PelraVioRemote.GetShopIMRestRequest();
            request.AddUrlSegment("user_id", relation.friend._id);
            request.AddParameter("offset", 0);
            request.AddParameter("limit", SoftEnv.PageSize);
            request.AddParameter("sort", "[{\"property\":\"created\", \"direction\":\"DESC\"}]");
            var result = request.GET<MIMMessage[]>("/user/{user_id}/message");
            if (result.success)
            {
                if (result.data != null && result.data.Length > 0)
                {
                    // Puts the newest page back into oldest-first order for display.
                    currentMessages = result.data.OrderBy(m => m.created).ToList();
                    lbChat.ItemsSource = currentMessages;
                    String messageBody = String.Empty;
                    for (int i = 0; i < currentMessages.Count(); i++)
                    {
                        // Each message becomes a blank line, a header of "name   date", then the
                        // body.
                        messageBody += "\r\n";
                        // Messages from the friend are labelled with friend.nickname, and all
                        // others with the sender's name.
                        if (currentMessages[i].from._id.Equals(relation.friend._id))
                        {
                            messageBody += relation.friend.nickname + "   " + currentMessages[i].date + "\r\n";
                        }
                        else
                        {
                            messageBody += currentMessages[i].from.name + "   " + currentMessages[i].date + "\r\n";
                        }
                        messageBody += currentMessages[i].body + "\r\n";
                    }
                    // The text box is rewritten only when the rendered text differs. An unchanged
                    // poll therefore leaves the box and its scroll position alone. A changed poll
                    // does not scroll to the end; only load and send call _scrollTextToEnd.
                    if (!messageBody.Equals(tbChatMessage.Text)) {
                        tbChatMessage.Clear();
                        tbChatMessage.Text = messageBody;
                    }
                }
                else
                {
                    // An empty or failed fetch clears only the list binding; tbChatMessage keeps
                    // its previous text.
                    lbChat.ItemsSource = null;
                }
            }
            else
            {
                lbChat.ItemsSource = null;
            }
        }

        #region 每次翻页就进行数据的请求

        private void _initDataPagerConfig()
        {
            // The pager's page size matches the request limit, so a page index maps directly to an
            // offset.
            this.listPager.PageSize = SoftEnv.PageSize;
            this.listPager.PageChanged += new WPFControls._Lib.Controls.Paging.SimpleDataPager.PageChangedRouteEventHandler(listPager_PageChanged);
        }
        void listPager_PageChanged(object sender, WPFControls._Lib.Controls.Paging.PageChangedEventArgs e)
        {
            // Every page change re-fetches that page from the server.
            _initData(listPager.PageIndex);
        }

        void _initData()
        {
            _initData(1);
        }
        /// <summary>
        /// p is 1-based. It fetches PageSize messages in ascending order from offset (p - 1) *
        /// PageSize. With PageSize 20, p = 3 gives offset 40, which is messages 41 to 60, oldest
        /// first.
        /// </summary>
        void _initData(int p)
        {
            var request = PelraVioRemote.GetShopIMRestRequest();
            request.AddUrlSegment("user_id", relation.friend._id);
            request.AddParameter("offset", (p - 1) * SoftEnv.PageSize);
            request.AddParameter("limit", SoftEnv.PageSize);
            request.AddParameter("sort", "[{\"property\":\"created\", \"direction\":\"ASC\"}]");
            var result = request.GET<MIMMessage[]>("/user/{user_id}/message");
            if (result.success)
            {
                if (result.data != null && result.data.Length > 0)
                {
                    String messageBody = String.Empty;
                    for (int i = 0; i < result.data.Count(); i++)
                    {
                        messageBody += "\r\n";
                        if (result.data[i].from._id.Equals(relation.friend._id))
                        {
                            messageBody += relation.friend.nickname + "   " + result.data[i].date + "\r\n";
                        }
                        else
                        {
                            messageBody += result.data[i].from.name + "   " + result.data[i].date + "\r\n";
                        }
                        messageBody += result.data[i].body + "\r\n";
                    }
                    // The history text is replaced as a whole rather than appended, then scrolled
                    // to its end.
                    this.tbHistoryList.Text = messageBody;
                    this.tbHistoryList.ScrollToEnd();
                    // The total reported by the server drives the pager's page count, and the
                    // index is moved to the page just shown.
                    this.listPager.TotalCount = result.total;
                    this.listPager.PageIndex = p;
                }
                else
                {
                    // An empty page resets the pager to zero items and page 1.
                    lbHistoryList.ItemsSource = null;
                    this.listPager.TotalCount = 0;
                    this.listPager.PageIndex = 1;
                }
            }
            else
            {
                lbHistoryList.ItemsSource = null;
            }
        }
        #endregion 

        private void chatHistory_Click(object sender, RoutedEventArgs e)
        {
            if (this.chatHistoryGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.chatHistoryGrid.Visibility = System.Windows.Visibility.Visible;
                // Opening the panel always reloads and jumps to the last page; closing it only
                // hides the panel.
                _initLastData();
            }
            else
            {
                this.chatHistoryGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 初始化历史记录
        /// </summary>
        private void _initLastData()
        {
            // A one-message request is made only to learn result.total. That total is given to the
            // pager so PageCount can pick the page to load.
            var request = PelraVioRemote.GetShopIMRestRequest();
            request.AddUrlSegment("user_id", relation.friend._id);
            request.AddParameter("offset", 0);
            request.AddParameter("limit", 1);
            var result = request.GET<MIMMessage[]>("/user/{user_id}/message");
            if (result.success)
            {
                // Data that is present but empty still sets TotalCount from the reported total.
                if (result.data != null)
                {
                    this.listPager.TotalCount = result.total;
                    _initData(this.listPager.PageCount);//请求最后一页的数据
                }
                else
                {
                    this.listPager.TotalCount = 0;
                }
            }
            else
            {
                wpfHelper.ShowMessage("读取交谈历史错误，请稍后重试。","");
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until SendMessage's finally block re-enables it, on every
            // path including an empty body or an exception.
            btnSend.IsEnabled = false;
            SendMessage();
        }

        private void SendMessage()
        {
            String bodyText = rtbMessageBody.Text;
            try
            {
                // Only an empty string is rejected; whitespace-only text is still posted.
                if (!String.IsNullOrEmpty(bodyText))
                {
                    var request = PelraVioRemote.GetShopIMRestRequest();
                    request.AddUrlSegment("user_id", relation.friend._id);
                    request.AddParameter("body", bodyText);
                    var result = request.POST<MIMMessage>("/user/{user_id}/message");
                    if (result.success)
                    {
                        // Errors while refreshing after a successful post are logged rather than
                        // shown. This keeps them out of the outer catch, which would display them
                        // as a send error.
                        try
                        {
                            // The input is cleared only after the server accepted the message, so
                            // a failed send keeps the typed text.
                            rtbMessageBody.Clear();
                            _initCurrentData();
                            _scrollTextToEnd();
                            SetUserLastReadTime();
                        }
                        catch (Exception exc)
                        {
                            PelraVio.SDK.SoftEnv.Logger.Fatal("聊天界面出现错误：",exc);
                        }
                    }
                    else
                    {
                        wpfHelper.ShowMessage("发送失败，请稍后重试", "");
                    }
                }
                else
                {
                    wpfHelper.ShowMessage("发送内容不能为空，请重新输入。", "");
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or sending the request is shown to the user as its
                // raw message.
                wpfHelper.ShowMessage(ex.Message, "");
            }
            finally
            {
                btnSend.IsEnabled = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            wpfHelper.CloseWindow();
        }

        private void btnCloseHistory_Click(object sender, RoutedEventArgs e)
        {
            this.chatHistoryGrid.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// 修改标识昵称
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void editLabel_Click(object sender, RoutedEventArgs e)
        {
            // The edit box starts with the name currently displayed, whether that is a remark or
            // the friend's name.
            this.txtFriendName.Text = this.tbFriendName.Text;
            this.showNamePanel.Visibility = System.Windows.Visibility.Collapsed;
            this.EditNamePanel.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 保存昵称
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveLabel_Click(object sender, RoutedEventArgs e)
        {
            // Disabled until the finally block runs, which also covers the early return on an
            // empty name.
            this.saveLabel.IsEnabled = false;
            // The name is trimmed first, so a whitespace-only name counts as empty and is
            // rejected.
            String temp_name = this.txtFriendName.Text.Trim();
            try
            {
                if (String.IsNullOrEmpty(temp_name))
                {
                    wpfHelper.ShowMessage("昵称必须填写！", "");
                    return;
                }
                var request = PelraVioRemote.GetShopIMRestRequest();
                request.AddParameter("friend.remark", temp_name);
                request.AddUrlSegment("relation_id", relation._id);
                // Stores the trimmed name as friend.remark on the relation. The label is updated
                // only after the server reports success.
                var result = request.PUT("/relationship/{relation_id}");
                if (result.success)
                {
                    this.tbFriendName.Text = temp_name;
                    this.EditNamePanel.Visibility = System.Windows.Visibility.Collapsed;
                    this.showNamePanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    wpfHelper.ShowMessage("修改失败！"+result.msg,"");
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged but not shown, and the edit panel stays open.
                PelraVio.SDK.SoftEnv.Logger.Fatal("修改昵称失败",exc);
            }
            finally
            {
                this.saveLabel.IsEnabled = true;
            }
        }
    }
}
