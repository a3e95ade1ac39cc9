/*
 * The splash window starts the main program, which sits in the loader's own folder, with that
 * folder as its working directory, and closes when a WM_COPYDATA message carrying "close" arrives.
 * The window-procedure hook is added on SourceInitialized and the launch happens on Loaded, which
 * WPF raises later, so the hook is in place before the main program can send anything. If the
 * launch throws, the error is logged, shown, and the splash closes.
 */
namespace PelraVio.Loader
{
    using PelraVio.SDK;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// The splash: starts the main program from its own folder and closes when it sends
    /// WM_COPYDATA "close" to the window titled "LoadWindow".
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int WM_COPYDATA = 0x004A;
        private const string MainProgram = "prirelor.exe";

        public MainWindow()
        {
            InitializeComponent();
            // The native window handle only exists from SourceInitialized on, so the hook cannot
            // be added in the constructor itself.
            SourceInitialized += (sender, e) => HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            Loaded += (sender, e) => StartMainProgram();
        }

        private void StartMainProgram()
        {
            try
            {
                // BaseDirectory rather than the current directory finds the program even when the
                // loader is started from another folder.
                Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MainProgram))
                {
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                });
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Fatal("无法启动主程序", ex);
                MessageBox.Show("无法启动主程序：" + ex.Message);
                Close();
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                // lParam points to a COPYDATASTRUCT, and lpData is read as a null-terminated ANSI
                // string.
                var data = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                // The main program sends "close" more than once; only the first closes the splash.
                if (data.lpData == "close" && IsVisible)
                {
                    Close();
                }
                // Every WM_COPYDATA is marked handled, "close" or not, and 0 is returned.
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The fields mirror the Win32 COPYDATASTRUCT, so their order and types must stay as they
        /// are.
        /// </summary>
        private struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;

            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
    }
}
