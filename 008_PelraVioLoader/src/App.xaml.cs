/*
 * Lets only one copy of this WPF application run, using a named system mutex taken in the
 * constructor; a second copy logs, shows a message and shuts down instead of hooking Startup. On
 * startup it fills the shared SoftEnv paths and update settings, registers a handler that logs and
 * shows unhandled exceptions, and then loads the style dictionary.
 */
namespace PelraVio.Loader
{
    using PelraVio.SDK;
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;
    using System.Windows;

    public partial class App : Application
    {
        #region 互斥

        /// <summary>
        /// Held in a static field so the named mutex stays open while the process runs;
        /// ReleaseMutex closes it.
        /// </summary>
        private static Mutex mutex = null;

        public App()
        {
            if (CreateMutex())
            {
                Startup += new StartupEventHandler(App_Startup);
            }
            else
            {
                SoftEnv.Logger.Debug("程序已经运行不能再次打开！");
                MessageBox.Show("程序已经运行！");
                Shutdown();
            }
        }

        /// <summary>
        /// 创建系统级别的互斥
        /// </summary>
        public static bool CreateMutex() {
            // The entry assembly's full name includes its version, so two builds with different
            // versions do not block each other.
            return CreateMutex(Assembly.GetEntryAssembly().FullName);
        }

        /// <summary>
        /// 创建自定义名称的系统级别互斥
        /// </summary>
        public static bool CreateMutex(string name)
        {
            bool isCreatedNew = false;
            // The mutex is requested as initially owned; isCreatedNew comes back false when
            // another process already created a mutex with this name.
            mutex = new Mutex(true, name, out isCreatedNew);
            return isCreatedNew;
        }

        /// <summary>
        /// 释放互斥
        /// </summary>
        public static void ReleaseMutex()
        {
            // The field stays null if CreateMutex was never called.
            if (mutex != null)
            {
                mutex.Close();
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SoftEnv.Logger.Fatal("未监听的错误", e.ExceptionObject as Exception);
            MessageBox.Show(e.ExceptionObject.ToString());
        }

        #endregion

        private void App_Startup(object sender, StartupEventArgs e)
        {
            // 设置基础路径
            ConfigBaseSetting();


            // Registered only after ConfigBaseSetting, so exceptions thrown before this point do
            // not reach this handler.
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            InitResourceDictionaries();
        }

        private void InitResourceDictionaries()
        {
            // Clearing first drops any dictionaries merged from App.xaml, so only Style.xaml
            // remains.
            Application.Current.Resources.MergedDictionaries.Clear();
            var resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/PelraVio.Loader;component/Normal/Style.xaml", UriKind.Relative));
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }


        /// <summary>
        /// 配置基础目录与更新地址
        /// </summary>
        private void ConfigBaseSetting()
        {

            // 初始化程序基础路径
            string startupPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            // The executable's folder, not the current directory, which differs when the process
            // is started from a shortcut or another process.
            SoftEnv.BaseDirectory = startupPath;
            SoftEnv.Logger.Debug("程序基础路径" + SoftEnv.BaseDirectory);

            // 软件更新目录
            SoftEnv.SoftUpdateDirectory = @"\Update\";

            // 请求更新路径
            SoftEnv.PelraVioManageResourceURL = @"http://my.photoservice.example/";
        }

    }
}
