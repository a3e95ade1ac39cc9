/*
 * Shows the shop's music as a paged list and lets the user add MP3 files. Each load fetches one
 * page on a worker and fills the pager and list back on the UI thread. Refresh, search,
 * list-requested refresh and a finished upload all reload page 1, while pager changes reload the
 * selected page. Adding music validates each picked file by extension and size, re-encodes it with
 * lame.exe into the temp directory, and posts it. The control then reloads the list when every
 * file succeeded, or shows the collected failures.
 */
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using PelraVio.WPFControls._Lib.Controls.Paging;
using PelraVio.WPFControls._Lib.WPFCommon;
using Microsoft.Win32;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PelraVio.Main.Music
{
    /// <summary>
    /// UCWPFMusicList.xaml 的交互逻辑
    /// </summary>
    public partial class UCWPFMusicList : KWPFUserControl
    {
        /// <summary>
        /// UCWPFMusicList
        /// </summary>
        public UCWPFMusicList()
        {
            InitializeComponent();
            InitThemes();

            this.Loaded += new System.Windows.RoutedEventHandler(UCWPFMusicList_Loaded);
        }

        /// <summary>
        /// UCWPFMusicList_加载
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        void UCWPFMusicList_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Page size is set on the pager before handlers are attached and the first page is
            // fetched, so the pager and the first request use the same size.
            this._initDataPagerConfig();

            this._initAction();

            this._initData();
        }

        #region 初始化数据

        /// <summary>
        /// 初始化数据。
        /// </summary>
        /// <param name="pageIndex">索引页码</param>
        private void _initData(int pageIndex = 1)
        {
            // Fetches one page on a worker: offset is (page - 1) * PageSize, so with a page size
            // of 20, page 3 requests offset 40, limit 20.
            this.busyIndicator.BusyContent = "正在加载数据，请稍后...";
            this.busyIndicator.IsBusy = true;
            ThreadPoolHelper.QueueUserWorkItem<UCWPFMusicList, int>((ts, pi) =>
            {
                SRestRequest rest = PelraVioRemote.GetShopClientRestRequest();
                rest.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                rest.AddParameter("limit", SoftEnv.PageSize);
                IResult<MShopMusic[]> r = rest.GET<MShopMusic[]>("/music");
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    // A success without data falls to the error branch, which resets the pager to
                    // zero items on page 1 and hands the list whatever data came back.
                    if (r.success && r.data != null)
                    {
                        // r.total feeds the pager's total count, and the page index is updated
                        // only after the fetch succeeds.
                        ts.listPager.TotalCount = r.total;
                        ts.listPager.PageIndex = pi;
                        _initListData(r.data);
                    }
                    else
                    {
                        SoftEnv.Logger.Error(r.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！", "");
                        ts.listPager.TotalCount = 0;
                        ts.listPager.PageIndex = 1;
                        _initListData(r.data);
                    }
                }));
            }, this, pageIndex);
        }

        /// <summary>
        /// 初始化列表数据
        /// </summary>
        private void _initListData(MShopMusic[] mShopMusic)
        {
            this.listMusic.ItemSource = mShopMusic;
        }

        #endregion 初始化数据

        #region 初始化配置

        /// <summary>
        /// 初始化交互动作
        /// </summary>
        private void _initAction()
        {
            // Page changes reload the page the pager now shows; a refresh requested by the list
            // reloads page 1.
            this.listPager.PageChanged += new PelraVio.WPFControls._Lib.Controls.Paging.DataPager.PageChangedRouteEventHandler(listPager_PageChanged);
            listMusic.RefreshAction += new Action(listSeries_RefreshAction);
        }

        void listSeries_RefreshAction()
        {
            _initData();
        }

        /// <summary>
        /// 分页事件处理
        /// </summary>
        private void listPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            this._initData(this.listPager.PageIndex);
        }

        /// <summary>
        /// 加载数据表分页配置参数
        /// </summary>
        private void _initDataPagerConfig()
        {
            this.listPager.PageSize = SoftEnv.PageSize;
        }

        /// <summary>
        /// 初始化主题界面
        /// </summary>
        private void InitThemes()
        {
        }

        #endregion 初始化配置

        #region 重新加载数据

        /// <summary>
        /// 刷新按钮点击事件
        /// </summary>
        private void btReflash_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Refresh, search and a completed upload all call _initData with its default, so each
            // returns the view to page 1.
            this._initData();
        }

        /// <summary>
        /// 筛选按钮点击事件
        /// </summary>
        private void btSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _initData();
        }

        /// <summary>
        /// 新增按钮点击事件
        /// </summary>
        private void btAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Several .mp3 files may be picked; the dialog is disposed when the using block ends,
            // after FileNames has been handed to the upload work.
            using (System.Windows.Forms.OpenFileDialog ofdCover = new System.Windows.Forms.OpenFileDialog())
            {
                ofdCover.DefaultExt = "mp3";
                ofdCover.Filter = "MP3文件 (*.mp3)|*.mp3";
                ofdCover.Title = "选择音乐";
                ofdCover.Multiselect = true;
                if (ofdCover.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    //异步上传
                    this.busyIndicator.BusyContent = "正在上传音乐文件，请稍后...";
                    this.busyIndicator.IsBusy = true;

                    // Each file is checked, re-encoded and posted in turn; a failure does not stop
                    // the loop but sets rs to false and appends to rmsg. Example: if a.mp3 uploads
                    // and b.mp3 exceeds 10 MB, a.mp3 is on the server, rs is false, the list is
                    // not reloaded and the user sees b.mp3's size message.
                    ThreadPoolHelper.QueueUserWorkItem<UCWPFMusicList, string[]>((ts, fns) =>
                    {
                        bool rs = true;
                        var rmsg = "";
                        for (int i = 0; i < fns.Length; i++)
                        {
                            string filename = fns[i];
                            string msg = CheckMusicFile(filename);
                            if (string.IsNullOrEmpty(msg))
                            {
                                // LameMusicFile returns the encoded file, or the input path if
                                // encoding fails, so this check passes whenever the returned path
                                // exists.
                                string lamefile = ts.LameMusicFile(filename);
                                if (!File.Exists(lamefile))
                                {
                                    rmsg = rmsg + "音乐文件压缩失败。";
                                    rs = false;
                                }
                                else
                                {
                                    SRestRequest rest = PelraVioRemote.GetShopClientRestRequest();
                                    var file = new FileInfo(lamefile);
                                    // The file's name is passed as the first argument, alongside
                                    // its full path.
                                    rest.AddFile(file.Name, lamefile);
                                    IResult<MShopMusic> mr = rest.POST<MShopMusic>("/music");
                                    if (!mr.success)
                                    {
                                        rmsg = rmsg + file.Name + ",";
                                        rs = false;
                                    }
                                }
                            }
                            else
                            {
                                rmsg = rmsg + msg + ",";
                                rs = false;
                            }
                        }
                        // Results are reported once, on the UI thread, after every file has been
                        // processed.
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            this.busyIndicator.IsBusy = false;
                            if (rs)
                            {
                                SoftEnv.Logger.Debug("添加音乐完成！");
                                this._initData();
                            }
                            else
                            {
                                SoftEnv.Logger.Error("添加音乐失败！" + rmsg);
                                ts.wpfHelper.ShowMessage("音乐" + rmsg + "上传失败！"
                                    , "");
                            }
                        }));
                    }, this, ofdCover.FileNames);
                }
            }
        }

        #endregion 重新加载数据

        #region 音乐文件处理方法

        /// <summary>
        /// 处理音乐文件
        /// </summary>
        /// <param name="fileName">音乐文件名字</param>
        /// <returns>处理后文件名</returns>
        private string LameMusicFile(string fileName)
        {
            // Resolved against the application base directory, so lame.exe must sit beside the
            // executable.
            string LameFileName = @"lame.exe";//lame文件位置
            try
            {
                Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LameFileName);
                SoftEnv.Logger.Info("lame.exe文件位置" + process.StartInfo.FileName);
                // Output goes into the temp directory under the input's file name with brackets
                // swapped; the parts are concatenated directly, so TEMPDirectory must carry its
                // own separators.
                string outputfilename = SoftEnv.BaseDirectory + SoftEnv.TEMPDirectory + GetSavedFileName(fileName);
                SoftEnv.Logger.Info("处理音乐文件，理论保存位置" + outputfilename);
                // lame options: -a downmixes to mono and --abr 32 targets an average bitrate of 32
                // kbps; both paths are quoted so spaces survive.
                process.StartInfo.Arguments = " -a --abr 32 \"" + fileName + "\" \"" + outputfilename + "\"";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                // With no timeout, the upload worker stays blocked until lame exits.
                process.WaitForExit();//这里无限等待进程结束
                // Success is judged only by the output file existing; on a missing output or any
                // exception the input path is returned instead.
                if (File.Exists(outputfilename))
                {
                    return outputfilename;
                }
                else
                {
                    SoftEnv.Logger.Error("lame音乐文件失败" + outputfilename);
                    return fileName;
                }
            }
            catch (Exception e)
            {
                SoftEnv.Logger.Fatal("压缩音乐文件错误", e);
                return fileName;
            }
        }

        /// <summary>
        /// 获取保存文件名字
        /// 过滤特殊符号
        /// </summary>
        /// <param name="fileName">原文件名字</param>
        /// <returns>保存文件名字</returns>
        private string GetSavedFileName(string fileName)
        {
            // Keeps only the name part and swaps ASCII square brackets for full-width ones, e.g.
            // C:\music\[Live] song.mp3 becomes 【Live】 song.mp3.
            string savedFileName = Path.GetFileName(fileName);
            //文件名关键字中括号
            savedFileName = savedFileName.Replace("[", "【").Replace("]", "】");
            return savedFileName;
        }

        /// <summary>
        /// 检查音乐文件
        /// </summary>
        /// <param name="fileNames">音乐文件集</param>
        /// <returns>未通过验证的错误消息集合</returns>
        private IList<string> CheckMusicFiles(string[] fileNames)
        {
            // Returns one message per failing file and an empty list when every file passes.
            IList<string> errorMessages = new List<string>();
            for (int i = 0; i < fileNames.Length; i++)
            {
                string fileName = fileNames[i].ToString();
                string msg = CheckMusicFile(fileName);
                if (!string.IsNullOrEmpty(msg))
                {
                    errorMessages.Add(msg);
                }
            }

            return errorMessages;
        }

        /// <summary>
        /// 检查单个音乐文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>验证结果</returns>
        private string CheckMusicFile(string fileName)
        {
            string errormsg = "";
            //检查类型
            FileInfo fileinfo = new FileInfo(fileName);
            // Type is checked before size; if both fail, the size message overwrites the type
            // message. FileInfo.Length throws when the file does not exist.
            if (!this._CheckMusicType(Path.GetExtension(fileName)))
            {
                errormsg = fileinfo.Name + "不是音乐文件,请添加mp3的音频文件";
            }

            //检查大小
            if (fileinfo.Length > 1048576 * 10)
            {
                // The limit is 1048576 * 10 = 10,485,760 bytes; a file of exactly 10 MB passes,
                // one byte more fails.
                errormsg = fileinfo.Name + "文件过大，文件大小不能超过10MB";
            }
            return errormsg;
        }

        /// <summary>
        /// 检查音频类型。
        /// </summary>
        /// <param name="ext">文件扩展名</param>
        /// <returns>是否为支持的音频类型</returns>
        private bool _CheckMusicType(string ext)
        {
            string[] imgExts = new string[] { "mp3" };
            // Surrounding dots are stripped and case is lowered, so ".MP3" matches while an empty
            // extension does not.
            return imgExts.Contains(ext.Trim(new char[] { '.' }).ToLower());
        }
        #endregion
    }
}
