/*
 * Keeps one static WebSocket connection to the remote shop service open, and reopens it when a
 * network adapter reports IP enabled. StartConnect attaches the socket handlers, opens the socket,
 * starts a background thread that waits for WMI network adapter configuration events, and
 * subscribes _CheckConnection to the event that thread raises, so an adapter change calls
 * StartConnect again while the socket is not open. The socket's open, close and error handlers
 * each raise ConnectedChanged with the value read from IsConnected. The class also builds REST
 * requests whose cookies are held in two lazily created static containers, and turns RestSharp
 * responses into IResult objects with success and connect_error flags.
 */
using Mivinex.Net.Restful;
using Mivinex.Resources;
using System;
using System.Net;
using WebSocket4Net;
using PelraVio.SDK.Delegates;
using SuperSocket.ClientEngine;
using System.Threading;
using System.Management;
using RestSharp;
using PelraVio.SDK;
using Mivinex;

namespace PelraVio.Shop.Remote
{
    /// <summary>
    /// 小店远程访问对象
    /// </summary>
    public class PelraVioRemote
    {
        #region 保持联系

        /// <summary>
        /// The socket is created once, when the type is initialized, from SoftEnv.WebSocketURL;
        /// StartConnect, StopConnect and every reconnect reuse this same instance.
        /// </summary>
        static private WebSocket _Websocket = new WebSocket(SoftEnv.WebSocketURL);

        /// <summary>
        /// 连接状态修改事件
        /// </summary>
        public static event ConnectedChangedHandler ConnectedChanged;

        public static bool IsConnected
        {
            get
            {
                // Only the Open state counts as connected, so a socket that is connecting, closing
                // or closed reports false.
                return _Websocket.State == WebSocketState.Open;
            }
        }

        public static void StartConnect()
        {
            SoftEnv.Logger.Debug("开始远程连接");
            // When the socket is already open, the whole body is skipped, including the watcher
            // start and the handler wiring.
            if (!IsConnected)
            {
                StartNetworkCardWatch();
                _Websocket.EnableAutoSendPing = true;
                // Each handler is removed before it is added, so it stays attached once even
                // though StartConnect runs again on every reconnect from _CheckConnection.
                _Websocket.Opened -= new EventHandler(websocket_Opened);
                _Websocket.Opened += new EventHandler(websocket_Opened);
                _Websocket.AutoSendPingInterval = 6;
                _Websocket.Error -= new EventHandler<ErrorEventArgs>(websocket_Error);
                _Websocket.Error += new EventHandler<ErrorEventArgs>(websocket_Error);
                _Websocket.Closed -= new EventHandler(websocket_Closed);
                _Websocket.Closed += new EventHandler(websocket_Closed);
                _Websocket.MessageReceived -= new EventHandler<MessageReceivedEventArgs>(websocket_MessageReceived);
                _Websocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(websocket_MessageReceived);
                _Websocket.Open();
                // The same remove-then-add pattern keeps _CheckConnection subscribed once to the
                // adapter event.
                NetworkCardStateChanged -= _CheckConnection;
                NetworkCardStateChanged += _CheckConnection;
            }
        }

        public static void StopConnect()
        {
            SoftEnv.Logger.Debug("结束远程连接");
            // Close is skipped while the socket is already closing.
            if (_Websocket != null && _Websocket.State != WebSocketState.Closing)
            {
                _Websocket.Close();
            }
            if(NetworkCardWatchThread != null)
            {
                // After the abort the thread is no longer alive, so a later StartConnect passes
                // the IsAlive check and creates a new watcher thread.
                NetworkCardWatchThread.Abort();
            }
        }

        private static void _CheckConnection(bool ipEnabled)
        {
            // For example, an adapter event with IPEnabled true while the socket is closed leads
            // to StartConnect; an event with IPEnabled false, or any event while the socket is
            // open, does nothing.
            if (ipEnabled && !IsConnected)
            {
                StartConnect();
            }
        }

        static void websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            SoftEnv.Logger.Debug(e.Message);
        }

        static void websocket_Closed(object sender, EventArgs e)
        {
            SoftEnv.Logger.Debug("websocket连接关闭");
            // Subscribers get the state read through IsConnected when the event fires, not a fixed
            // value for a close.
            if (ConnectedChanged != null)
            {
                ConnectedChanged(IsConnected);
            }
        }

        static void websocket_Error(object sender, ErrorEventArgs e)
        {
            SoftEnv.Logger.Error("websocket出错");
            if (ConnectedChanged != null)
            {
                ConnectedChanged(IsConnected);
            }
        }

        static void websocket_Opened(object sender, EventArgs e)
        {
            SoftEnv.Logger.Debug("websocket打开");
            if (ConnectedChanged != null)
            {
                ConnectedChanged(IsConnected);
            }
            // The greeting is sent only after subscribers have been told that the socket opened.
            _Websocket.Send("Hi!");
        }

        #endregion

        #region 小店后台资源相关

        /// <summary>
        /// The management requests share PelraVioCookieContainer, so a login made through one is
        /// sent with the others.
        /// </summary>
        public static SRestRequest GetWeiShopManageRestRequest()
        {
            return new SRestRequest(SoftEnv.WeiShopManageResourceURL) { CookieContainer = PelraVioCookieContainer};
        }
        public static SRestRequest GetShopClientRestRequest()
        {
            return new SRestRequest(SoftEnv.ShopClientResourceURL) { CookieContainer = PelraVioCookieContainer };
        }
        public static SRestRequest GetPelraVioManageRestRequest()
        {
            return new SRestRequest(SoftEnv.PelraVioManageResourceURL) { CookieContainer = PelraVioCookieContainer };
        }
        private static readonly object _pelraVioCookieContainerLocker = new object();        //！！！同步锁，防止重复实例化导致数据丢失
        static private volatile CookieContainer _pelraVioCookieContainer;  //！！！小店后台CookieContainer（永久有效Cookies包含登录信息，同时对于任何登录用户总是一致）
        public static CookieContainer PelraVioCookieContainer     //！！！小店后台CookieContainer（永久有效Cookies包含登录信息，同时对于任何登录用户总是一致）
        {
            get
            {
                // The field is volatile, so a thread doing the unlocked first check sees a
                // container that another thread has already stored. The second check inside the
                // lock stops two threads that both saw null from each storing their own container.
                if (_pelraVioCookieContainer == null)  //！！！双重锁
                {
                    lock (_pelraVioCookieContainerLocker)
                    {
                        if (_pelraVioCookieContainer == null) //！！！双重锁
                        {
                            _pelraVioCookieContainer = new CookieContainer();
                        }
                    }
                }
                return _pelraVioCookieContainer;
            }
        }

        #endregion

        #region IM相关

        public static SRestRequest GetShopNewsRestRequest()
        {
            // News requests carry no cookie container, unlike every other request built here.
            return new SRestRequest(SoftEnv.NewsResourceURL);
        }

        public static SRestRequest GetShopIMRestRequest()
        {
            // IM requests use their own container, so their cookies are kept apart from the
            // management container's cookies.
            return new SRestRequest(SoftEnv.IMResourceURL) { CookieContainer = PelraVioCookieIMContainer };
        }
        private static readonly object _pelraVioIMCookieContainerLocker = new object();        //！！！同步锁，防止重复实例化导致数据丢失
        static private volatile CookieContainer _pelraVioIMCookieContainer;
        public static CookieContainer PelraVioCookieIMContainer
        {
            get
            {
                if (_pelraVioIMCookieContainer == null)  //！！！双重锁
                {
                    lock (_pelraVioIMCookieContainerLocker)
                    {
                        if (_pelraVioIMCookieContainer == null) //！！！双重锁
                        {
                            _pelraVioIMCookieContainer = new CookieContainer();
                        }
                    }
                }
                return _pelraVioIMCookieContainer;
            }
        }

        #endregion

        #region 公共回复服务

        public static T ExecuteResponse<T>(IRestResponse<T> res) where T : IResult, new()
        {
            // Passing null means the result is returned without any post-processing step.
            return ExecuteResponse(res, null);
        }

        public static T ExecuteResponse<T>(IRestResponse<T> res, Func<T, T> func) where T : IResult, new()
        {
            T rs;
            // Three outcomes: a completed response with data returns that data; a completed
            // response whose Data is null yields a new T with success false and connect_error
            // false; any other status is logged and yields a new T with success false and
            // connect_error true.
            if (res.ResponseStatus == ResponseStatus.Completed)
            {
                if (res.Data == null)
                {
                    rs = new T();
                    rs.success = false;
                    rs.connect_error = false;
                }
                else
                {
                    rs = res.Data;
                }
            }
            else
            {
                SoftEnv.Logger.Error(string.Format("远程访问错误,状态：{0},信息：{1},远程获取内容：{2}", res.ResponseStatus, res.ErrorMessage, res.Content));
                rs = new T();
                rs.success = false;
                rs.connect_error = true;
            }
            if (func != null)
            {
                // The callback also runs on the failure placeholders built above, so it has to
                // handle results where success is false.
                rs = func(rs);
            }
            return rs;
        }

        #endregion

        #region 连接监视

        public delegate void NetworkCardStateChangedHandler(bool ipEnabled);

        public static event NetworkCardStateChangedHandler NetworkCardStateChanged;

        static Thread NetworkCardWatchThread;

        private static void StartNetworkCardWatch()
        {
            if (NetworkCardWatchThread != null && NetworkCardWatchThread.IsAlive)
            {
                return;
            }
            // Only one watcher thread runs at a time; a live thread makes repeat calls to
            // StartConnect a no-op here. The thread is a background thread, so it does not keep
            // the process alive.
            NetworkCardWatchThread = new Thread(new ThreadStart(() =>
            {
                while (true)
                {
                    // The query matches creation, deletion and modification events for
                    // Win32_NetworkAdapterConfiguration instances, checked at a one-second
                    // interval. A new query and watcher are built on each pass of the loop.
                    WqlEventQuery query = new WqlEventQuery();
                    query.EventClassName = "__InstanceOperationEvent";
                    query.WithinInterval = new TimeSpan(0, 0, 1);
                    query.Condition = "TargetInstance isa \"Win32_NetworkAdapterConfiguration\"";

                    using (ManagementEventWatcher watcher = new ManagementEventWatcher())
                    {
                        watcher.Query = query;
                        // With a maximum timeout, WaitForNextEvent blocks the thread until an
                        // adapter event arrives.
                        watcher.Options.Timeout = TimeSpan.MaxValue;
                        using (ManagementBaseObject o = watcher.WaitForNextEvent())
                        {
                            using (ManagementBaseObject targetInstance = (ManagementBaseObject)o["TargetInstance"])
                            {
                                // IPEnabled is read from the adapter instance that changed, so any
                                // single adapter gaining IP can lead to a reconnect attempt.
                                bool ipEnabled = (bool)targetInstance["IPEnabled"];
                                if (NetworkCardStateChanged != null)
                                {
                                    NetworkCardStateChanged(ipEnabled);
                                }
                            }
                        }
                    }
                    // The thread waits one second before building the next watcher.
                    Thread.Sleep(1000);
                }
            }));
            NetworkCardWatchThread.IsBackground = true;
            NetworkCardWatchThread.Start();
        }


        #endregion
    }
}
