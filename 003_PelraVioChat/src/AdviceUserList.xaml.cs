using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using Mivinex.DateTimes;
using Mivinex.Serializable;
using Mivinex.Threading;
using PelraVio.Chat.Chat;
using PelraVio.Chat.HelperClass;
using PelraVio.Chat.User.Edit;
using PelraVio.SDK;
using PelraVio.SDK.Models.IM;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.WPFCommon;

namespace PelraVio.Chat
{
    /// <summary>
    /// 在线咨询: the contacts (relations) of the signed-in IM user, each with the number of its
    /// messages not yet read. 咨询 opens ChatForm, 备注 opens EditUserInfo; the list is reloaded
    /// when either closes, and every 10 seconds while it is the page shown.
    /// </summary>
    public partial class AdviceUserList : KWPFUserControl
    {
        /// <summary>
        /// True while the main page shows another tab (set by MainPage); the list polls only
        /// while it is false, and sets it false when it is shown.
        /// </summary>
        public static bool MainViewIsLoadingIMData { get; set; }

        private static SerializableDictionary<string, DateTime> _LastReadMessage;

        /// <summary>
        /// When the messages of each friend (by the friend's _id) were last read; ChatForm sets
        /// the entry of the chat it shows. Kept in lastreadmessage.xml in BaseDirectory.
        /// </summary>
        public static SerializableDictionary<string, DateTime> LASTREADMESSAGE
        {
            get
            {
                if (_LastReadMessage == null)
                {
                    _LastReadMessage = _LoadLastReadMessage();
                }
                return _LastReadMessage;
            }
        }

        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
        private bool isLoading;

        public AdviceUserList()
        {
            InitializeComponent();
            this.Loaded += AdviceUserList_Loaded;
            this.Unloaded += (sender, e) => timer.Stop();
            timer.Tick += (sender, e) =>
            {
                if (!MainViewIsLoadingIMData)
                {
                    _initData();
                }
            };
        }

        private void AdviceUserList_Loaded(object sender, RoutedEventArgs e)
        {
            MainViewIsLoadingIMData = false;
            _initData();
            timer.Start();
        }

        /// <summary>
        /// Loads the relations and each friend's unread count on a worker thread. A failed load
        /// is logged and leaves the list as it was.
        /// </summary>
        private void _initData()
        {
            if (isLoading)
            {
                return;
            }
            isLoading = true;
            // Read here on the UI thread, where ChatForm writes it.
            var lastRead = new Dictionary<string, DateTime>(LASTREADMESSAGE);
            ThreadPoolHelper.QueueUserWorkItem<AdviceUserList>((ts) =>
            {
                var request = PelraVioRemote.GetShopIMRestRequest();
                request.AddParameter("offset", 0);
                request.AddParameter("limit", 1000000);
                var result = request.GET<MIMRelation[]>("/relationship");
                List<AdviceUser> users = null;
                if (result.success && result.data != null)
                {
                    users = result.data.Where(r => r.friend != null)
                        .Select(r => new AdviceUser { relation = r, unread = _GetUnreadCount(r.friend, lastRead) }).ToList();
                }
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.isLoading = false;
                    if (users == null)
                    {
                        SoftEnv.Logger.Error("读取咨询列表出错：" + result.msg);
                        return;
                    }
                    ts.lbUsers.ItemsSource = users;
                    ts.tbEmptyMsg.Visibility = users.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                }));
            }, this);
        }

        /// <summary>
        /// The number of the friend's messages sent after they were last read; all of them when
        /// the chat was never opened.
        /// </summary>
        private static int _GetUnreadCount(MIMUser friend, Dictionary<string, DateTime> lastRead)
        {
            DateTime time;
            long since = lastRead.TryGetValue(friend._id, out time) ? DateTimeHelper.GetUnixTimeMilliseconds(time) : 0;
            var request = PelraVioRemote.GetShopIMRestRequest();
            request.AddUrlSegment("user_id", friend._id);
            request.AddParameter("offset", 0);
            request.AddParameter("limit", 1);
            request.AddParameter("query", "{\"from._id\":" + JsonHelper.Serialize(friend._id) + ",\"created\":{\"$gt\":" + since + "}}");
            var result = request.GET<MIMMessage[]>("/user/{user_id}/message");
            return result.success ? result.total : 0;
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            _initData();
        }

        private void chat_Click(object sender, RoutedEventArgs e)
        {
            AdviceUser user = (AdviceUser)((FrameworkElement)sender).DataContext;
            wpfHelper.ShowDModalWindow(user.name, new ChatForm(user.relation) { Width = 640, Height = 480 });
            _SaveLastReadMessage();
            _initData();
        }

        private void edit_Click(object sender, RoutedEventArgs e)
        {
            AdviceUser user = (AdviceUser)((FrameworkElement)sender).DataContext;
            if (wpfHelper.ShowDModalWindow("修改备注", new EditUserInfo(user.relation)) == true)
            {
                _initData();
            }
        }

        #region 已读时间的保存

        private static string LastReadMessageFile
        {
            get { return Path.Combine(SoftEnv.BaseDirectory ?? "", "lastreadmessage.xml"); }
        }

        private static SerializableDictionary<string, DateTime> _LoadLastReadMessage()
        {
            try
            {
                if (File.Exists(LastReadMessageFile))
                {
                    using (var stream = File.OpenRead(LastReadMessageFile))
                    {
                        return (SerializableDictionary<string, DateTime>)new XmlSerializer(typeof(SerializableDictionary<string, DateTime>)).Deserialize(stream);
                    }
                }
            }
            catch (Exception e)
            {
                SoftEnv.Logger.Error("读取咨询已读时间出错", e);
            }
            return new SerializableDictionary<string, DateTime>();
        }

        /// <summary>
        /// Called after a chat closed, so the dictionary holds at least that chat's entry.
        /// </summary>
        private static void _SaveLastReadMessage()
        {
            try
            {
                using (var stream = File.Create(LastReadMessageFile))
                {
                    new XmlSerializer(typeof(SerializableDictionary<string, DateTime>)).Serialize(stream, LASTREADMESSAGE);
                }
            }
            catch (Exception e)
            {
                SoftEnv.Logger.Error("保存咨询已读时间出错", e);
            }
        }

        #endregion

        /// <summary>
        /// A row of the list: the relation, the name shown (the remark when set, as in ChatForm)
        /// and the unread count.
        /// </summary>
        public class AdviceUser
        {
            public MIMRelation relation { get; set; }
            public int unread { get; set; }
            public string name
            {
                get { return String.IsNullOrEmpty(relation.friend.remark) ? relation.friend.name : relation.friend.remark; }
            }
        }
    }
}
