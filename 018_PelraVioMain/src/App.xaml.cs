/*
 * Starts the WPF application as a single instance and sets up the process-wide settings it needs
 * before any window opens. The constructor takes a named mutex; if another process already holds
 * it, the app warns and shuts down, otherwise App_Startup runs on startup. App_Startup fills the
 * static SoftEnv settings, checks disk space, empties the temporary folder and ensures the
 * database, then hooks the exit and unhandled-exception handlers. A splash window is told to close
 * through a WM_COPYDATA message found by window title, and the mutex stays held in a static field
 * until App_Exit closes it.
 */
using PelraVio.Shop.DAL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.IO;
using PelraVio.SDK;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualBasic.ApplicationServices;
using PelraVio.SDK.Models;

namespace PelraVio.Main
{
    public partial class App : Application
    {
        /// <summary>
        /// Relative file names resolve against the process's current directory, not the
        /// executable's folder; the version of this file is read to decide whether the data folder
        /// belongs to an older build.
        /// </summary>
        public const string AppExeName = "prirelor.exe";
        public const string VersionTextFileName = "version.ini";
        /// <summary>
        /// 要通过系统文件操作相关的目录，如 Music，ICON，Customers ，TEMP
        /// </summary>
        public const string BasicDirectory = "_Data";
        /// <summary>
        /// Every path through the constructor, including a failed mutex check or an exception, ends
        /// by asking the splash window to close, so it does not stay on screen.
        /// </summary>
        public App()
        {
            try
            {
                // True only when this call created the mutex, meaning no other process currently
                // holds a mutex of the same name.
                if (CreateMutex())
                {
                    // App_Startup is subscribed only in the first instance, so a second instance
                    // never configures settings or touches the database before it shuts down.
                    Startup += new System.Windows.StartupEventHandler(App_Startup);
                    CloseLoadForm();
                }
                else
                {
                    MessageBox.Show("程序已经运行！");
                    CloseLoadForm();
                    Shutdown();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                CloseLoadForm();
            }
        }
        /// <summary>
        /// 关闭启动窗口
        /// </summary>
        private void CloseLoadForm()
        {
            // The splash window is found by its title alone; if no window has that title,
            // SendMessage logs an error and nothing is sent.
            SendMessage("LoadWindow", "close");
           
        }

        /// <summary>
        /// Standard Windows message number for passing a block of data to another window.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public extern static IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// A null message returns early without looking for the window, so FindWindow and the log
        /// entry are skipped.
        /// </summary>
        public static void SendMessage(string title, string strMsg) {
            if (strMsg == null) {
                return;
            }

            var destWindow = FindWindow(null, title);
            if (destWindow != IntPtr.Zero)
            {
                var myCDS = new CopyDataStruct();
                myCDS.dwData = IntPtr.Zero;
                myCDS.lpData = strMsg;
                // Byte count of the string in the system ANSI code page plus one for the
                // terminating null that LPStr marshalling adds, e.g. "close" is 5 bytes, so cbData
                // is 6.
                myCDS.cbData = System.Text.Encoding.Default.GetBytes(strMsg).Length + 1;
                int wpm = 0;
                //发送信息
                SendMessage(destWindow, WM_COPYDATA, wpm, ref myCDS);
            }
            else
            {
                SoftEnv.Logger.Error("未找到要发送信息的窗体的句柄.");
            }
        }

        /// <summary>
        /// Fields are declared in the same order as the native COPYDATASTRUCT (data tag, byte
        /// count, pointer), because the struct is passed by reference straight to User32.
        /// </summary>
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
           
            /// <summary>
            /// Marshals the managed string as a null-terminated ANSI string, matching the encoding
            /// used for cbData.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }





        /// <summary>
        /// 根据版本新，如果数据所在文件夹时，移动文件夹中数据到新文件夹
        /// </summary>
        private void HandlerDataDirectionByVersion()
        {
            try
            {
                // Without an existing data folder there is nothing to move and no version file is
                // written.
                if (Directory.Exists(BasicDirectory))
                {
                   
                    FileVersionInfo ver = FileVersionInfo.GetVersionInfo(AppExeName);
                    if (File.Exists(VersionTextFileName))
                    {
                        string verNum = "";
                        using (FileStream fs = new FileStream(VersionTextFileName, FileMode.Open))
                        {
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                verNum = sr.ReadLine();
                            }
                        }

                        if (verNum != null)
                        {
                            // The stored line is compared with the fourth (private) part of the
                            // executable's file version, e.g. a stored "12" against a current 13
                            // triggers a move, while a stored "13" returns without writing.
                            if (!verNum.Equals(ver.FilePrivatePart.ToString()))
                            {

                                DirectoryInfo di = new DirectoryInfo(BasicDirectory);
                                
                                //  buildDirName 加上版本数字
                                string buildDirName  = BasicDirectory + verNum;
                                // Appends "_t" until the name is free, e.g. verNum "12" with
                                // _Data12 already present moves the folder to _Data12_t, or
                                // _Data12_t_t if that also exists.
                                while (Directory.Exists(buildDirName)) {
                                    buildDirName = buildDirName+ "_t";
                                }
                                di.MoveTo(buildDirName);
                            }
                            else
                            {
                                //版本信息相同
                                return;
                            }
                        }
                    }
                    // Reached after a move, or when there is no version file yet; either way, the
                    // current private version number is recorded for the next comparison.
                    WriteVersionNumtoFile(ver);
                }
                else
                {
                    return;
                }
            }
            catch (Exception exp)
            {
                // Any I/O or version lookup failure is logged and swallowed, so startup is never
                // stopped by this step.
                SoftEnv.Logger.Fatal(exp.Message);
            }
        }

        private void WriteVersionNumtoFile(FileVersionInfo ver) { 
            try
            {
                using (FileStream fs = new FileStream(VersionTextFileName, FileMode.OpenOrCreate))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        // Writes only the private part of the file version as a single line, the
                        // same value HandlerDataDirectionByVersion reads back with ReadLine.
                        sw.WriteLine(ver.FilePrivatePart);
                        sw.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                SoftEnv.Logger.Fatal(exp.Message);
            }
        }



        /// <summary>
        /// Kept in a static field so the same mutex instance stays reachable for the whole process
        /// and ReleaseMutex can close it at exit.
        /// </summary>
        private static Mutex mutex;

        /// <summary>
        /// 在程序启动的时候，检查程序是否已经被运行
        /// </summary>
        /// <returns></returns>
        public static bool CreateMutex()
        {
            // The entry assembly's full name (name, version, culture, key token) is the mutex
            // name, so two builds with different assembly versions do not block each other.
            return CreateMutex(Assembly.GetEntryAssembly().FullName);
        }
        /// <summary>
        /// 在程序启动的时候，检查程序是否已经被运行
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool CreateMutex(string name)
        {
            bool ret = false;
            // initiallyOwned is true, so the creating process also owns the mutex; ret reports
            // whether it was newly created.
            mutex = new Mutex(true, name, out ret);
            return ret;
        }
        /// <summary>
        /// 做程序退出时的善后工作：释放系统资源
        /// </summary>
        public static void ReleaseMutex()
        {
            if (mutex != null)
            {
                mutex.Close();
            }
        }

        void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            SoftEnv.Logger.Debug("程序启动。。");
            // Must run first: the disk check and the temporary folder cleanup below rely on
            // SoftEnv.BaseDirectory and SoftEnv.TEMPDirectory being set here.
            ConfigSettings();
            ClearAgoPhotoFile();
            ClearTEMPFile();
            ShopDAL dao = new ShopDAL();
            try
            {
                // A failure is logged and startup goes on, so the windows can open even when the
                // database could not be created.
                dao.SoftEnsureDatabase();
            }
            catch(Exception exp){
                SoftEnv.Logger.Fatal("创建数据库时出错", exp);
            }
            // These handlers are attached only after configuration and database setup, so
            // exceptions thrown in the steps above are not routed to
            // CurrentDomain_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Exit += new ExitEventHandler(App_Exit);
        }
        /// <summary>
        /// 检测磁盘剩余空间
        /// </summary>
        private void ClearAgoPhotoFile()
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(SoftEnv.BaseDirectory);
                // The root name (for example "C:\") matches the Name format of DriveInfo, which is
                // how the data folder's drive is picked out of the list.
                string fuPath = d.Root.Name;
                DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (drive.Name == fuPath)
                    {
                        // Integer division truncates to whole gigabytes, so 1.9 GB free becomes 1
                        // and warns, while 2.0 GB becomes 2 and does not.
                        if ((drive.AvailableFreeSpace / 1024/1024/1024) <= 1)
                        {
                            MessageBox.Show("磁盘剩余空间不足1G,建议清理部分磁盘空间后继续操作。");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                SoftEnv.Logger.Fatal("检测磁盘剩余空间,然后删除2个月之前的图片过程中出错", exp);
            }

        }



       private void ClearTEMPFile(){
              try{
                   // Only files directly inside the temporary folder are deleted; subfolders and
                   // their contents stay.
                   DirectoryInfo d = new DirectoryInfo(SoftEnv.BaseDirectory + SoftEnv.TEMPDirectory);
                   FileInfo[] fs= d.GetFiles();
                   foreach (var f in fs)
                   {
                       // Each file is deleted in its own try block, so a locked file is logged and
                       // the loop goes on with the rest.
                       try
                       {
                           f.Delete();
                       }
                       catch (Exception exp)
                       {
                           SoftEnv.Logger.Fatal("删除TEMP文件夹中文件错误：", exp);
                       }
                   }
               }catch(Exception exp){
                   SoftEnv.Logger.Fatal("根据TEMP路径配置获取文件夹错误：",exp);
               }
         }

        

        void App_Exit(object sender, ExitEventArgs e)
        {
            ShopDAL dao = new ShopDAL();
            // Remote sync and the remote connection are stopped before the mutex is released, so a
            // new instance cannot start while these are still being shut down.
            dao.SoftStopRemoteSync();
            dao.StopRemoteConnect();
           
            //释放程序在内存中的资源
            ReleaseMutex();
            // Ends the process with the current exit code even if foreground threads are still
            // running.
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// 统一错误处理机制将致命错误记录到日志文件中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // The cast yields null when the thrown object is not an Exception; the message box
            // still shows its ToString text.
            SoftEnv.Logger.Fatal("未监听的错误", e.ExceptionObject as Exception);
            MessageBox.Show(e.ExceptionObject.ToString());
        }


        /// <summary>
        /// 程序基础配置
        /// </summary>
        private static void ConfigSettings()
        {
            SoftEnv.Logger.Debug("配置程序基础信息开始");
            string path = System.Environment.CurrentDirectory;

            // The same _Data folder named by BasicDirectory, but made absolute from the current
            // directory; the folder names below are relative to this path.
            SoftEnv.BaseDirectory = Path.Combine(path, @"_Data\");
            SoftEnv.Logger.Debug("程序基础路径" + SoftEnv.BaseDirectory);
            SoftEnv.CustomerDirectory = @"Customers\";
            SoftEnv.Logger.Debug("客户文件目录" + SoftEnv.CustomerDirectory);
            SoftEnv.MusicDirectory = @"Music\";
            SoftEnv.Logger.Debug("音乐文件目录" + SoftEnv.MusicDirectory);
            SoftEnv.ICONDirectory = @"ICON\";
            SoftEnv.Logger.Debug("客户APP图标文件目录" + SoftEnv.ICONDirectory);
            SoftEnv.TEMPDirectory = @"TEMP\";
            SoftEnv.Logger.Debug("缓存文件目录" + SoftEnv.TEMPDirectory);

            SoftEnv.ListPhotoMaxCount = 40;
            SoftEnv.PhotoFileMaxSize = 20;
            SoftEnv.VideoFileMaxSize = 1000;
            SoftEnv.VideoFileProposalSize = 500;
            SoftEnv.VideoFileMaxCount = 3;
            SoftEnv.VideoFileMaxMinute =10;
            // The text is built from the limits set just above, so those numbers must be assigned
            // before this line for the message to show them.
            SoftEnv.VideoFileErrorMessage = "已忽略部分不符合要求的文件，请检查文件后重新添加。\r\n文件要求：" +
                                            "\r\n1.只能上传普通的照片或视频文件" +
                                            "\r\n2.照片文件大小不能超过" + SoftEnv.PhotoFileMaxSize + "MB" +
                                            "\r\n3.视频文件长度不能超过" + SoftEnv.VideoFileMaxMinute + "分钟" +
                                            "\r\n4.视频文件大小不能超过" + SoftEnv.VideoFileMaxSize + "MB(建议为"
                                            + SoftEnv.VideoFileProposalSize + "MB之内)" +
                                            "\r\n5.一个应用中只能上传" + SoftEnv.VideoFileMaxCount + "个动态影像文件";
               
                           
            SoftEnv.ShopNo = "10";
            SoftEnv.DBFile = "lovedata";
            SoftEnv.LogoPath = "logo.png";
            SoftEnv.AppIconPath = "icon.png";
            SoftEnv.WeiShopManageResourceURL = "http://shop.albumplatform.example/";

            SoftEnv.ShopClientResourceURL = "http://album.albumplatform.example/";


            SoftEnv.WeiMovieResourcesURL = "http://video.movieplatform.example/";

            SoftEnv.ShopClientManageResourceURL = "http://adm.albumplatform.example/"; 
            SoftEnv.WeiShopResourceURL = "http://ishop.albumplatform.example/";
            SoftEnv.APPResourceURL = "http://app.albumplatform.example/";

			//APP Download path.
            SoftEnv.APPDownloadURL = "http://app.albumplatform.example/app/";
            SoftEnv.WeiShopUrl = "http://client.cloudplatform.example/login?route=/";
            SoftEnv.PromotionUrl = "http://client.cloudplatform.example/login?route=index/free";
            SoftEnv.HelpUrl = "http://client.cloudplatform.example/login?route=/help";
            SoftEnv.NetWorkUrl = "http://client.cloudplatform.example/network";
            SoftEnv.IMResourceURL = "http://im.cloudplatform.example/";
            SoftEnv.NewsResourceURL = "http://news.albumplatform.example/";
            SoftEnv.WeiManagerDowloadURL = "http://dl.albumplatform.example/abc";
            SoftEnv.ShopTypeHostUrl = "http://www.shoptype.example";
            SoftEnv.Client = "";
            SoftEnv.WebSocketURL = "ws://203.0.113.10:9002/";
            SoftEnv.PelraVioManageResourceURL = "http://my.photoservice.example/";
            // The addresses above are defaults: a node of the same name in config.xml points the
            // program elsewhere, e.g. <WeiShopManageResourceURL>http://127.0.0.1:5080/weishopmanage/</WeiShopManageResourceURL>.
            SoftEnv.ShopClientResourceURL = ConfigOverride("ShopClientResourceURL", SoftEnv.ShopClientResourceURL);
            SoftEnv.WeiShopManageResourceURL = ConfigOverride("WeiShopManageResourceURL", SoftEnv.WeiShopManageResourceURL);
            SoftEnv.ShopClientManageResourceURL = ConfigOverride("ShopClientManageResourceURL", SoftEnv.ShopClientManageResourceURL);
            SoftEnv.PelraVioManageResourceURL = ConfigOverride("PelraVioManageResourceURL", SoftEnv.PelraVioManageResourceURL);
            SoftEnv.IMResourceURL = ConfigOverride("IMResourceURL", SoftEnv.IMResourceURL);
            SoftEnv.NewsResourceURL = ConfigOverride("NewsResourceURL", SoftEnv.NewsResourceURL);
            SoftEnv.WebSocketURL = ConfigOverride("WebSocketURL", SoftEnv.WebSocketURL);
            // The Sina and QQ sign-in keys of the account binding come only from config.xml.
            SoftEnv.SinaAppKey = ConfigOverride("SinaAppKey", null);
            SoftEnv.SinaAppSecret = ConfigOverride("SinaAppSecret", null);
            SoftEnv.SinaCallback = ConfigOverride("SinaCallback", null);
            SoftEnv.QQAppKey = ConfigOverride("QQAppKey", null);
            SoftEnv.QQAppSecret = ConfigOverride("QQAppSecret", null);
            SoftEnv.QQCallback = ConfigOverride("QQCallback", null);
            SoftEnv.Package = SoftEnv.EPackage.sankuayun;

            //安装包类型 1.免费基础版 2.商库云 3.摄影版  4.微动云 5.摄商版 6.商库云摄影版 7.商品图 8.商铺V达 9.展厅 10.品牌服饰
            SoftEnv.SoftCustomerType = SoftEnv.ESoftCustomerType.一体化;

            SoftEnv.PassWordBoxIsTextBox = false;//如果为True，表示下面的订单，密码可见
            SoftEnv.IsCheckShopType = false;

            SoftEnv.OpenIM = false;
            SoftEnv.OpenCoupon = false;
            SoftEnv.OpenCustomCType = false;
            SoftEnv.OpenGift = false;
            SoftEnv.OpenWeiShop = false;
            SoftEnv.OpenWeiMovie = false;
            SoftEnv.OpenInvitation = false;

            Microsoft.VisualBasic.ApplicationServices.ApplicationBase bb = new Microsoft.VisualBasic.ApplicationServices.ApplicationBase();
            // Name and version come from the entry assembly's product and version attributes, read
            // through the Visual Basic application info helper.
            SoftEnv.Version = new MVersionInfo()
            {
                name = bb.Info.ProductName,
                code = bb.Info.Version.ToString()
            };
            //更改名字前边加代理商名字
            if(SoftEnv.ShopAgent != null){
                // The agent name is prefixed only when SoftEnv.ShopAgent is not null.
                SoftEnv.Version.name = SoftEnv.ShopAgent.name + SoftEnv.Version.name;
            }
            //界面工作状态类型

            SoftEnv.ChooseCustomerType = SoftEnv.EChooseCustomer.SaveUrl;

            SoftEnv.MinDriveFreeSpace = 200;

            //更新UI库
            Application.Current.Resources.MergedDictionaries.Clear();

            ResourceDictionary skin1 = Application.LoadComponent(new Uri("/PelraVio.WPFControls;component/Styles/TabControlStyle.xaml", UriKind.Relative)) as ResourceDictionary;
            ResourceDictionary skin2 = Application.LoadComponent(new Uri("/PelraVio.WPFControls;component/Styles/SysButtonStyle.xaml", UriKind.Relative)) as ResourceDictionary;
            ResourceDictionary normal = Application.LoadComponent(new Uri("/PelraVio.WPFControls;component/Styles/Normal/Style.xaml", UriKind.Relative)) as ResourceDictionary;
            ResourceDictionary chat = Application.LoadComponent(new Uri("/PelraVio.WPFControls;component/Styles/Chat/Style.xaml", UriKind.Relative)) as ResourceDictionary;
            Application.Current.Resources.MergedDictionaries.Add(skin1);
            Application.Current.Resources.MergedDictionaries.Add(skin2);
            Application.Current.Resources.MergedDictionaries.Add(normal);
            Application.Current.Resources.MergedDictionaries.Add(chat);

            SoftEnv.DebugModel = SoftEnv.EDebugModel.Runing;
            SoftEnv.PageSize = 20;

            SoftEnv.Logger.Debug("配置程序基础信息结束");
        }

		#region 私有方法

        /// <summary>
        /// The value of the config.xml node of that name when it is there, else the default.
        /// </summary>
        private static string ConfigOverride(string name, string defaultValue)
        {
            string value = SoftEnv.ReadConfigXML(name);
            // Null and empty values both count as absent, so an empty node cannot blank out a
            // default.
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

		/// <summary>
		/// Expects a path whose first character is a separator, e.g. "\Software\Foo" becomes
		/// "Software\Foo\" and the loop opens "Software", then "Foo", under root; each key is
		/// opened read-only.
		/// </summary>
		private static Microsoft.Win32.RegistryKey OpenRegistryPath(Microsoft.Win32.RegistryKey root, string s) {
			s = s.Remove(0, 1) + "\\";
			while(s.IndexOf("\\") != -1) {
				// OpenSubKey returns null when the segment does not exist under the current key.
				root = root.OpenSubKey(s.Substring(0, s.IndexOf("\\")));
				s = s.Remove(0, s.IndexOf("\\") + 1);
			}
			return root;
		}

		#endregion 私有方法


    }
}
