/*
 * Holds the client's process-wide settings as static properties: data directories, service
 * addresses, edition, permission and feature flags, and upload limits. Directory setters create
 * their folder as soon as a value is assigned, and they log a failure through Logger instead of
 * throwing. Path helpers build photo, icon and temp paths under BaseDirectory and create the
 * parent folder before returning, so BaseDirectory must be set before any of them runs. Settings
 * persist through ReadConfigXML and WriteConfigXML, and one lazily configured log4net logger
 * serves the whole class.
 */
using System;
using System.IO;
using Mivinex.XML;
using log4net;
using log4net.Config;
using Mivinex.Resources;
using Mivinex.DateTimes;
using PelraVio.SDK.Models;
namespace PelraVio.SDK
{
    public class SoftEnv
    {
        /// <summary>
        /// ReadConfigXML and WriteConfigXML both pass this relative file name to XMLHelper, unlike
        /// the log config, which is anchored to the application base directory.
        /// </summary>
        private static readonly string _configXMLFilePath = "config.xml";
        public SoftEnv() { }
        /// <summary>
        /// 当前软件版本信息
        /// </summary>
        public static MSoftInfo CurrentSoftInfo { get; set; }


        private static string _TEMPDirectory;
        private static string _CustomerDirectory;
        private static string _MusicDirectory;
        private static string _ICONDirectory;
        private static string _BaseDirectory;
        private static string _SoftUpdateDirectory;
        private static ELevel _level;

        /// <summary>
        /// 软件基础目录
        /// 软件的所有数据存储目录
        /// </summary>
        public static string BaseDirectory
        {
            // The setter stores the value before creating the folder. If creation fails, the error
            // is logged as Fatal and swallowed, so the property keeps a path that may not exist.
            // An existing folder is left as is.
            get { return _BaseDirectory; }
            set
            {
                _BaseDirectory = value;
                try
                {
                    System.IO.Directory.CreateDirectory(_BaseDirectory);
                }
                catch (Exception e)
                {
                    Logger.Fatal("无法创建基础目录", e);
                }
            }
        }
        /// <summary>
        /// 软件更新目录
        /// 用于保存和存储和升级软件相关内容
        /// </summary>
        public static string SoftUpdateDirectory
        {

            // Same store-then-create pattern as BaseDirectory. A null value raises inside the try
            // and is only logged.
            get { return _SoftUpdateDirectory; }
            set
            {
                _SoftUpdateDirectory = value;
                try
                {
                    System.IO.Directory.CreateDirectory(_SoftUpdateDirectory);
                }
                catch (Exception e)
                {
                    Logger.Fatal("无法创建软件更新目录", e);
                }
            }

        }

        /// <summary>
        /// 微嗨网地址
        /// </summary>
        public static string WeiShopUrl { get; set; }

        /// <summary>
        /// 推广代言地址
        /// </summary>
        public static string PromotionUrl { get; set; }

        /// <summary>
        /// 帮助发布 URL
        /// </summary>
        public static string HelpUrl { get; set; }

        /// <summary>
        /// 微嗨管家下载地址
        /// </summary>
        public static string WeiManagerDowloadURL { get; set; }

        /// <summary>
        /// 备份文件的目录
        /// </summary>
        public static string BackUpDirectory { get; set; }

        /// <summary>
        /// 照片列表显示最大数量
        /// </summary>
        public static int ListPhotoMaxCount { get; set; }

        /// <summary>
        /// 数据库文件
        /// </summary>
        public static string DBFile { get; set; }

        /// <summary>
        /// 当前账户关联的商户号
        /// </summary>
        public static string ShopNo { get; set; }

        /// <summary>
        /// 文件对话框 打开时所在目录
        /// </summary>
        public static string FileDialogDefaultPath { get; set; }

        /// <summary>
        /// 客户资料管理目录
        /// 相对于软件的基础目录而言
        /// </summary>
        public static string CustomerDirectory
        {
            // Unlike Music, ICON and TEMP, this setter creates the value as given, not joined to
            // BaseDirectory, so a relative value resolves against the process's current directory.
            get { return _CustomerDirectory; }
            set
            {
                _CustomerDirectory = value;
                try
                {
                    System.IO.Directory.CreateDirectory(_CustomerDirectory);
                }
                catch (Exception e)
                {
                    Logger.Fatal("无法创建基础目录", e);
                }
            }
        }

        /// <summary>
        /// 音乐目录
        /// 相对于软件的基础目录而言
        /// </summary>
        public static string MusicDirectory
        {
            // The getter returns the bare relative value, and the setter creates BaseDirectory +
            // value by plain concatenation. BaseDirectory must be set first and end with a
            // separator: for example, "D:\soft\" + "music\" gives "D:\soft\music\". A null
            // BaseDirectory concatenates as empty.
            get { return _MusicDirectory; }
            set
            {
                _MusicDirectory = value;
                try
                {
                    System.IO.Directory.CreateDirectory(BaseDirectory + _MusicDirectory);
                }
                catch (Exception e)
                {
                    Logger.Fatal("无法创建音乐目录", e);
                }
            }
        }

        /// <summary>
        /// 图标目录
        /// 相对于软件的基础目录而言
        /// </summary>
        public static string ICONDirectory
        {
            // Same concatenation rule as MusicDirectory. GetIconPathByCID relies on it by
            // prefixing BaseDirectory + ICONDirectory again.
            get { return _ICONDirectory; }
            set
            {
                _ICONDirectory = value;
                try
                {
                    System.IO.Directory.CreateDirectory(BaseDirectory + _ICONDirectory);
                }
                catch (Exception e)
                {
                    Logger.Fatal("无法创建图标目录", e);
                }
            }
        }

        /// <summary>
        /// 软件临时目录
        /// 相对于软件的基础目录而言
        /// </summary>
        public static string TEMPDirectory
        {
            // Same concatenation rule as MusicDirectory; the folder is created under
            // BaseDirectory.
            get { return _TEMPDirectory; }
            set
            {
                _TEMPDirectory = value;
                try
                {
                    System.IO.Directory.CreateDirectory(BaseDirectory + _TEMPDirectory);
                }
                catch (Exception e)
                {
                    Logger.Fatal("无法创建缓存目录", e);
                }
            }
        }

        public static MShop Shop { get; set; }
        public static string LogoPath { get; set; }
        public static string AppIconPath { get; set; }
        public static string APPResourceURL { get; set; }
        public static string APPDownloadURL { get; set; }
        public static string ShopClientManageResourceURL { get; set; }
        public static string ShopClientResourceURL { get; set; }
        public static string WeiShopResourceURL { get; set; }
        public static string WeiShopManageResourceURL { get; set; }
        public static string WebSocketURL { get; set; }
        public static string NetWorkUrl { get; set; }
        public static string NewsResourceURL { get; set; }
        public static string IMResourceURL { get; set; }
        public static string PelraVioManageResourceURL { get; set; }
        public static string SinaAppKey { get; set; }
        public static string SinaAppSecret { get; set; }
        public static string SinaCallback { get; set; }
        public static string QQAppKey { get; set; }
        public static string QQAppSecret { get; set; }
        public static string QQCallback { get; set; }

        /// <summary>
        /// Package choices; nothing in this class branches on them.
        /// </summary>
        public enum EPackage { A, B, C, D, E, sankuayun, Free }
        /// <summary>
        /// PelraVio, Student and CosJob are the names the customer pages use for the wedding, baby
        /// and art types; 一体化 is the edition that holds every type.
        /// </summary>
        public enum ESoftCustomerType { Wedding, Baby, Art, WeiXiangBen, ShopType, 一体化, PelraVio = Wedding, Student = Baby, CosJob = Art }
        public enum EChooseCustomer { SaveUrl }


        public static EPackage Package { get; set; }
        public static int PageSize { get; set; }

        /// <summary>
        /// 版本（默认结婚）
        /// </summary>
        public static ESoftCustomerType SoftCustomerType { get; set; }
        /// <summary>
        /// 用户选择的版本类型
        /// </summary>
        public static EChooseCustomer ChooseCustomerType { get; set; }

        public enum ELevel { FREE, V1, V2 }

        /// <summary>
        /// Debug and Runing are aliases with the same values as DEBUG and RELEASE.
        /// </summary>
        public enum EDebugModel { DEBUG, RELEASE, Debug = DEBUG, Runing = RELEASE };

        /// <summary>
        /// 初始化安装环境 DEBUG 环境，不要弹出升级信息
        /// </summary>
        public static EDebugModel DebugModel { get; set; }


        /// <summary>
        /// Plain flag; this class neither sets nor reads it.
        /// </summary>
        public static bool IsAccountLogin { get; set; }
        /// <summary>
        /// 电子子版 权限
        /// </summary>
        public static bool HasApplicationAccess { get; set; }
        /// <summary>
        /// 微电影 权限
        /// </summary>
        public static bool HasMovieAccess { get; set; }
        /// <summary>
        /// 自定义 门店权限
        /// </summary>
        public static bool HasShopAccess { get; set; }
        /// <summary>
        /// 营销管理 权限
        /// </summary>
        public static bool HasMarketingAccess { get; set; }
        /// <summary>
        /// 线上服务 权限
        /// </summary>
        public static bool HasAdviceAccess { get; set; }
        /// <summary>
        /// 微嗨网 权限
        /// </summary>
        public static bool HasWeiShopAccess { get; set; }
        /// <summary>
        /// 数据分析 权限
        /// </summary>
        public static bool HasWeiAnalysisAccess { get; set; }
        /// <summary>
        /// 优惠券 权限
        /// </summary>
        public static bool HasCuoponAccess { get; set; }
        /// <summary>
        /// 预约管理 权限
        /// </summary>
        public static bool HasBespeakAccess { get; set; }
        /// <summary>
        /// 邀请函 权限
        /// </summary>
        public static bool HasInvitationAccess { get; set; }

        /// <summary>
        /// 邀请函 功能
        /// </summary>
        public static bool OpenInvitation { get; set; }

        /// <summary>
        /// Turns on all ten Has*Access permission flags. It leaves the Open* feature flags,
        /// OpenInvitation among them, untouched, and this class has no matching method that clears
        /// the permissions.
        /// </summary>
        public static void HasAllAccess()
        {
            HasApplicationAccess = true;
            HasMovieAccess = true;
            HasShopAccess = true;
            HasMarketingAccess = true;
            HasAdviceAccess = true;
            HasWeiShopAccess = true;
            HasWeiAnalysisAccess = true;
            HasCuoponAccess = true;
            HasBespeakAccess = true;
            HasInvitationAccess = true;
        }
        /// <summary>
        /// 是否检查商户类型
        /// </summary>
        public static bool IsCheckShopType { get; set; }

        /// <summary>
        /// 当前是否有任务正在处理
        /// </summary>
        public static bool HasTaskIsProcessing { get; set; }

        /// <summary>
        /// 写入CONFIG.XML文件
        /// </summary>
        /// <param name="name">节点名</param>
        /// <param name="value">节点内值</param>
        /// <returns></returns>
        public static bool WriteConfigXML(string name, string value)
        {
            try
            {
                // Creates the named node under //config, or updates it if it exists, with
                // XMLHelper; its result is returned as is.
                return XMLHelper.CreateOrUpdateXmlNodeByXPath(_configXMLFilePath, "//config", name, value);
            }
            catch (Exception e)
            {
                // Any exception is logged twice, first with the exception and then with the name
                // and value, and turns into false, so callers must check the result.
                Logger.Error("写入configXML文件时出错:", e);
                Logger.Error("写入configXML文件时出错：name" + name + "&value" + value);
                return false;
            }

        }

        /// <summary>
        /// 读取CONFIG.XML文件
        /// </summary>
        /// <param name="name">节点名</param>
        /// <returns></returns>
        public static string ReadConfigXML(string name)
        {
            try
            {
                // "//config//" + name uses the descendant axis, so a matching node at any depth
                // under config matches; for example, "PageSize" becomes "//config//PageSize". The
                // file is queried twice, once to test and once to read.
                if (XMLHelper.GetXmlNodeByXpath(_configXMLFilePath, "//config//" + name) != null)
                {
                    return XMLHelper.GetXmlNodeByXpath(_configXMLFilePath, "//config//" + name).InnerText;
                }
                else
                {
                    // A missing node and any read error both return "", so callers cannot tell
                    // them apart from an empty value.
                    return "";
                }
            }
            catch (Exception e)
            {
                Logger.Error("读取configXML文件时出错:", e);
                Logger.Error("读取configXML文件时出错：name" + name);
                return "";
            }

        }
        
        /// <summary>
        /// Logger name and config file used once, on the first access to Logger.
        /// </summary>
        private static string _loggerName = "pelravio";
        private static string _configPath = "log4net.config";
        /// <summary>
        /// 日志输出接口
        /// </summary>
        public static volatile ILog _logger;

        /// <summary>
        /// 日志输出接口
        /// </summary>
        public static ILog Logger
        {
            // Double-checked locking: the unlocked test skips the lock once the logger exists, and
            // the second test inside the lock stops two threads from configuring log4net twice.
            // The volatile _logger lets the unlocked read see the published reference.
            get
            {
                if (_logger == null)
                {
                    lock (lockObject_logger)
                    {
                        if (_logger == null)
                        {
                            // Anchors log4net.config to the application base directory, so the
                            // current working directory does not matter here.
                            var logEntryAssembly = new FileInfo(Path.Combine(
                                        AppDomain.CurrentDomain.BaseDirectory,
                                            _configPath)
                                    );
                            // Configure runs before GetLogger, so the logger that is returned
                            // already has the appenders from the file.
                            XmlConfigurator.Configure(logEntryAssembly);

                            _logger = LogManager.GetLogger(_loggerName);
                        }
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// Static field initializers all run before any static member is used, so declaring the
        /// lock after Logger still leaves it ready in time.
        /// </summary>
        private static readonly object lockObject_logger = new object();

        /// <summary>
        /// Logs the message with the exception attached. A null ex throws at ex.Message.
        /// </summary>
        public static void Error(Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }

        /// <summary>
        /// Passes the whole array as one message object to log4net, so how it prints depends on
        /// log4net's rendering of arrays.
        /// </summary>
        public static void Error(params IResult[] results)
        {
            Logger.Error(results);
        }

        /// <summary>
        /// 获得照片原始文件保存路径
        /// </summary>
        /// <param name="pictureID"></param>
        /// <param name="customerCreatedDate"></param>
        /// <returns></returns>
        public static string GetPictureOriginalPath(string pictureID, DateTime customerCreatedDate, string ext)
        {
            // Fixes the name part to "ori"; see GetPicturePath for the layout.
            return GetPicturePath("ori", pictureID, customerCreatedDate, ext);
        }

        /// <summary>
        /// 获得客户Icon图标路径
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        public static string GetIconPathByCID(string customerID, string newID)
        {
            // Built by plain concatenation, so BaseDirectory and ICONDirectory must end with a
            // separator. For example, "D:\soft\" + "icons\" + "c1" + "\\" gives D:\soft\icons\c1\,
            // and the method returns D:\soft\icons\c1\n1_icon.jpg for newID "n1". The folder is
            // created first if missing.
            string iconFileDirectory = BaseDirectory + ICONDirectory + customerID + "\\";

            if (!Directory.Exists(iconFileDirectory))
            {
                Directory.CreateDirectory(iconFileDirectory);
            }
            return (BaseDirectory + ICONDirectory + customerID + "\\" + newID + "_icon.jpg");

        }

        /// <summary>
        /// 获得文件保存路径
        /// </summary>
        /// <param name="pictureID"></param>
        /// <param name="customerCreatedDate"></param>
        /// <returns></returns>
        public static string GetPicturePath(string name, string pictureID, DateTime createdDate, string ext)
        {
            // Path.Combine throws ArgumentNullException when BaseDirectory is null; unlike the
            // directory setters, this method has no catch.
            string directory = Path.Combine(BaseDirectory, "photos");
            // In the format, each \\ escapes a backslash, so the date becomes year\month\day\
            // folders under photos, with a trailing separator.
            directory = Path.Combine(directory, createdDate.ToString(@"yyyy\\MM\\dd\\"));

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The file name is id, a hyphen, name, then ext, so ext must carry its own dot: "p7",
            // "ori", ".jpg" gives p7-ori.jpg.
            return Path.Combine(directory, string.Format("{0}-{1}{2}", pictureID, name, ext));
        }


        /// <summary>
        /// 获得临时文件保存路径
        /// </summary>
        /// <param name="pictureID"></param>
        /// <param name="customerCreatedDate"></param>
        /// <returns></returns>
        public static string GetPictureTempPath(long timeTick, string pictureID, string ext)
        {
            // The long value is turned into a local time with GetLocalDateTimeFromUnixMilliseconds
            // before it names the folder.
            DateTime createdDate = timeTick.GetLocalDateTimeFromUnixMilliseconds();
            string directory = Path.Combine(BaseDirectory, "temp\\\\pictures");
            // hh is the hour on a 12-hour clock with no AM or PM marker, so 13:00 and 01:00 both
            // write 01 here.
            directory = Path.Combine(directory, createdDate.ToString("yyyyMMddhhmmss"));

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The suffix is fixed to "ori" whatever the caller needs; the folder is created first,
            // the file is not.
            return Path.Combine(directory, string.Format("{0}-{1}{2}", pictureID, "ori", ext));
        }

        /// <summary>
        /// 同样的时间戳构建时间路径
        /// </summary>
        /// <param name="albumID"></param>
        /// <param name="timeTicks"></param>
        /// <returns></returns>
        public static string GetTempPath(string albumID, params long[] timeTicks)
        {
            // Each tick adds one nested folder in the order given, for example
            // temp2\<first>\<second>. With no ticks the result is temp2\albumID.
            string directory = Path.Combine(BaseDirectory, "temp2");
            foreach (var timeTick in timeTicks)
            {
                DateTime createdDate = timeTick.GetLocalDateTimeFromUnixMilliseconds();
                directory = Path.Combine(directory, createdDate.ToString("yyyyMMddhhmmss"));
            }
            // Only the parent folder is created; the returned albumID path itself is not.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return Path.Combine(directory, albumID);
        }

        /// <summary>
        /// Display names for four types. Through the aliases, PelraVio, Student and CosJob get the
        /// same names, while WeiXiangBen and 一体化 fall to the default "".
        /// </summary>
        public static string GetSoftCustomerTypeName()
        {
            switch (SoftCustomerType)
            {
                case ESoftCustomerType.Wedding:
                    return "结婚版";
                case ESoftCustomerType.Baby:
                    return "宝贝版";
                case ESoftCustomerType.Art:
                    return "写真版";
                case ESoftCustomerType.ShopType:
                    return "自定义";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps the current SoftCustomerType to the value strings wedding, baby, art or custom;
        /// other types give "".
        /// </summary>
        public static string GetSoftCustomerTypeValue()
        {
            switch (SoftCustomerType)
            {
                case ESoftCustomerType.Wedding:
                    return "wedding";
                case ESoftCustomerType.Baby:
                    return "baby";
                case ESoftCustomerType.Art:
                    return "art";
                case ESoftCustomerType.ShopType:
                    return "custom";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The parameter shadows the static property of the same name, so this overload switches on
        /// the argument, not on the current setting.
        /// </summary>
        public static string GetSoftCustomerTypeValue(SoftEnv.ESoftCustomerType SoftCustomerType)
        {
            switch (SoftCustomerType)
            {
                case ESoftCustomerType.Wedding:
                    return "wedding";
                case ESoftCustomerType.Baby:
                    return "baby";
                case ESoftCustomerType.Art:
                    return "art";
                case ESoftCustomerType.ShopType:
                    return "custom";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reverse map from a value string to a display name. The match is exact and case-sensitive
        /// and covers three values: "custom" and anything else give "", not 自定义.
        /// </summary>
        public static string GetCustomerTypeName(string custormerType)
        {
            switch (custormerType)
            {
                case "wedding":
                    return "结婚版";
                case "baby":
                    return "宝贝版";
                case "art":
                    return "写真版";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Agent for the current shop; this class neither sets nor reads it.
        /// </summary>
        public static MAgent ShopAgent { get; set; }

        /// <summary>
        /// 用户名和密码应该PasswordBox还是TextBox显示
        /// true TextBox 显示
        /// false PasswordBox 显示
        /// </summary>
        public static bool PassWordBoxIsTextBox { get; set; }

        /// <summary>
        /// 客户端占用最小磁盘空间
        /// </summary>
        public static int MinDriveFreeSpace { get; set; }
        /// <summary>
        /// 开放IM
        /// </summary>
        public static bool OpenIM { get; set; }
        /// <summary>
        /// 开启优惠券活动
        /// </summary>
        public static bool OpenCoupon { get; set; }
        /// <summary>
        /// 行业分析URL
        /// </summary>
        public static string ShopTypeHostUrl { get; set; }
        /// <summary>
        /// 开启特殊ctype
        /// </summary>
        public static bool OpenCustomCType { get; set; }
        /// <summary>
        /// 开放 赠送活动
        /// </summary>
        public static bool OpenGift { get; set; }
        /// <summary>
        /// 开放 微嗨
        /// </summary>
        public static bool OpenWeiShop { get; set; }
        /// <summary>
        /// 开放 微电影
        /// </summary>
        public static bool OpenWeiMovie { get; set; }
        /// <summary>
        /// 开放 关于推代
        /// </summary>
        public static bool OpenAboutAgent { get; set; }
        /// <summary>
        /// 开放 微链
        /// </summary>
        public static bool OpenWeiLink { get; set; }
        /// <summary>
        /// 开放 微管家
        /// </summary>
        public static bool OpenWeiManager { get; set; }
        /// <summary>
        /// 开放 微相册
        /// </summary>
        public static bool OpenWeiXiangBen { get; set; }
        /// <summary>
        /// 开放 预约管理
        /// </summary>
        public static bool OpenBespeak { get; set; }
        /// <summary>
        /// 开放 标签管理
        /// </summary>
        public static bool OpenTag { get; set; }
        /// <summary>
        /// 开放 微邀请函
        /// </summary>
        public static bool OpenWeiInvitation { get; set; }
        /// <summary>
        /// 开放 微信公众号文章同步
        /// </summary>
        public static bool OpenNews { get; set; }

        /// <summary>
        /// 客户端大类型
        /// </summary>
        public static string Client { get; set; }

        /// <summary>
        /// 软件版本号
        /// </summary>
        public static MVersionInfo Version { get; set; }
        /// <summary>
        /// 影片上传最大值
        /// </summary>
        public static int VideoFileMaxSize { get; set; }
        /// <summary>
        /// 影片上传最大个数
        /// </summary>
        public static int VideoFileMaxCount { get; set; }
        public static int VideoFileMaxMinute { get; set; }
        /// <summary>
        /// 影片上传超过最大值后提示信息
        /// </summary>
        public static string VideoFileErrorMessage { get; set; }
        /// <summary>
        /// 视频建议大小
        /// </summary>
        public static int VideoFileProposalSize { get; set; }
        /// <summary>
        /// 拍照文件上传最大值
        /// </summary>
        public static int PhotoFileMaxSize { get; set; }
        // <summary>
        // 微电影资源服务器地址
        // </summary>
        public static string WeiMovieResourcesURL { get; set; } 
    }

    
}
