/*
 * Shows the server's music library in a list and lets the user reload it, upload MP3 files and
 * delete selected tracks through the management REST API. Each network operation shows the busy
 * indicator and runs its requests on a thread-pool worker. It then returns to the UI thread
 * through Dispatcher.Invoke to hide the indicator and report or reload. Every reload fetches page
 * 1 through _initData, which passes the result to _initListData to resolve each track's playable
 * URL. Uploads are deduplicated by MD5, and new files are re-encoded with lame.exe before they are
 * posted.
 */
using PelraVio.APPBuilder.Music.Lists;
using PelraVio.SDK;
using PelraVio.SDK.Models;
using PelraVio.Shop.Remote;
using Mivinex;
using Mivinex.Net.Restful;
using Mivinex.Resources;
using Mivinex.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


namespace PelraVio.APPBuilder.Music
{
    /// <summary>
    /// UCWPFMusicList.xaml 的交互逻辑
    /// </summary>
    public partial class UCWPFMusicList : WPFControls._Lib.WPFCommon.KWPFUserControl
    {
        public UCWPFMusicList()
        {
            this.InitializeComponent();
            InitThemes();
            // Loading waits for Loaded so that the child list and busy indicator exist; the first
            // load also wires the list's refresh request to a page-1 reload.
            this.Loaded += UCWPFMusicList_Loaded;
        }

        public void StopMusic()
        {
            listMusic.StopMusic();
        }

        void UCWPFMusicList_Loaded(object sender, RoutedEventArgs e)
        {
            _initAction();
            _initData(1);
        }

        public System.Windows.Controls.SelectionMode lvSelectionMode
        {
            set
            {
                listMusic.lvSelectionMode = value;
            }
        }


        public System.Collections.IList SelectedItems
        {
            get
            {
                return listMusic.SelectedItems;
            }
        }

        /// <summary>
        /// pageIndex maps to offset (pageIndex - 1) * PageSize, so with a PageSize of 20, page 3
        /// asks for offset 40 and limit 20; the callers in this class pass only page 1.
        /// </summary>
        private void _initData(int pageIndex = 1)
        {
            busyIndicator.BusyContent = "正在加载数据，请稍后...";
            busyIndicator.IsBusy = true;
            ThreadPoolHelper.QueueUserWorkItem<UCWPFMusicList, int>((ts, pi) =>
            {
                var restreq = PelraVioRemote.GetPelraVioManageRestRequest();
                restreq.AddParameter("offset", (pi - 1) * SoftEnv.PageSize);
                restreq.AddParameter("limit", SoftEnv.PageSize);
                Mivinex.Resources.IResult<MMusic[]> rs = restreq.GET<MMusic[]>("/music");
                // The result is applied on the UI thread because busyIndicator and listMusic
                // belong to it. On failure the message is logged and shown, and the list is still
                // rebound with whatever data came back.
                ts.Dispatcher.Invoke(new Action(() =>
                {
                    ts.busyIndicator.IsBusy = false;
                    if (rs.success && rs.data != null)
                    {
                        _initListData(rs.data);
                    }
                    else
                    {
                        SoftEnv.Logger.Error(rs.msg);
                        ts.wpfHelper.ShowMessage("查询数据出错,请稍后重试！");
                        _initListData(rs.data);
                    }
                }));
            }, this, pageIndex);
        }

        /// <summary>
        /// 绑定音乐数据
        /// </summary>
        /// <param name="mShopMusic"></param>
        private void _initListData(MMusic[] mShopMusic)
        {
            // A null or empty array clears the list instead of leaving the previous items in
            // place.
            if (mShopMusic != null && mShopMusic.Length > 0)
            {
                // Each track that has a file gets a synchronous GET /file/{id}, and its file_path
                // becomes the resource base URL plus the returned path. ToArray forces these
                // requests to run here, one per track, before the list is bound. A track whose
                // lookup fails keeps its existing file_path, and the MMusic objects are changed in
                // place.
                listMusic.ItemSource = mShopMusic.Select(p =>
                {
                    if (p.file != null)
                    {
                        var mfileReqest = PelraVioRemote.GetPelraVioManageRestRequest();
                        mfileReqest.AddUrlSegment("file_id", p.file._id);
                        var sr = mfileReqest.GET<MFile>("/file/{file_id}");
                        if (sr.success && sr.data != null)
                        {
                            p.file_path = SoftEnv.PelraVioManageResourceURL + sr.data.path;
                        }
                    }
                    return p;
                }).ToArray();
            }
            else
            {
                listMusic.ItemSource = null;
            }
        }
        private void _initAction()
        {
            listMusic.RefreshAction += new Action(listSeries_RefreshAction);
        }

        void listSeries_RefreshAction()
        {
            _initData(1);
        }

        private void InitThemes()
        {
        }

        private void btReflash_Click(object sender, RoutedEventArgs e)
        {
            _initData(1);
        }

        private void btSearch_Click(object sender, RoutedEventArgs e)
        {
            _initData(1);
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            // Several MP3 files can be chosen; their names go to the worker as one array, and the
            // whole batch reports once at the end.
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.DefaultExt = "mp3";
                dialog.Filter = "MP3文件 (*.mp3)|*.mp3";
                dialog.Title = "选择音乐";
                dialog.Multiselect = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    busyIndicator.BusyContent = "正在上传音乐文件，请稍后...";
                    busyIndicator.IsBusy = true;
                    ThreadPoolHelper.QueueUserWorkItem<UCWPFMusicList, string[]>((ts, fns) =>
                    {
                        // rs becomes false on any failed file, and rmsg collects the failed names
                        // or check messages separated by commas; processing continues past
                        // failures.
                        bool rs = true;
                        string rmsg = "";
                        for (int i = 0; i < fns.Length; i++)
                        {
                            string fileName = fns[i];
                            // The type and size check is computed first but is consulted only when
                            // the server has no file with the same MD5.
                            string checkReuslt = CheckMusicFile(fileName);
                            string md5 = "";
                            using (var fs = File.OpenRead(fileName))
                            {
                                md5 = SecureHelper.MD5(fs);
                            }

                            var restreq = PelraVioRemote.GetPelraVioManageRestRequest();
                            // The server is asked for files whose md5 equals this hash, sent as a
                            // JSON query string.
                            restreq.AddParameter("query", "{\"md5\":\"" + md5 + "\"}");
                            var rsfile = restreq.GET<MFile[]>("/file");
                            if (rsfile.success)
                            {
                                // A match means the bytes are already stored, so the existing file
                                // is attached as a music entry through POST /file/{id}/music
                                // without uploading anything. This happens even if the local copy
                                // would fail the size check.
                                if (rsfile.data.Length > 0)
                                {
                                    restreq.Clear();
                                    restreq.AddUrlSegment("file_id", rsfile.data[0]._id);
                                    var rsmusic = restreq.POST<MMusic>("/file/{file_id}/music");
                                    if (!rsmusic.success)
                                    {
                                        rmsg += Path.GetFileName(fileName) + ",";
                                        rs = false;
                                    }
                                }
                                else if (string.IsNullOrEmpty(checkReuslt))
                                {
                                    //lame 格式
                                    string mp3fileName = ts.LameMusicFile(fileName);
                                    // LameMusicFile returns the source path when encoding fails,
                                    // and that path exists, so this check passes and the
                                    // unconverted file is uploaded instead.
                                    if (!File.Exists(mp3fileName))
                                    {
                                        rmsg += "音乐文件压缩失败。";
                                        rs = false;
                                        continue;
                                    }
                                    restreq.Clear();
                                    FileInfo fi = new FileInfo(mp3fileName);
                                    restreq.AddFile(fi.Name, mp3fileName);
                                    // The md5 sent is the source file's hash, not the encoded
                                    // file's, which matches the value the lookup above searches
                                    // by.
                                    restreq.AddParameter("md5", md5);
                                    var rsmusic = restreq.POST<MMusic>("/music");
                                    if (!rsmusic.success)
                                    {
                                        rmsg += fi.Name + ",";
                                        rs = false;
                                    }

                                }
                                else
                                {
                                    rmsg += checkReuslt + ",";
                                    rs = false;
                                }
                            }
                            else
                            {
                                // A failed lookup adds nothing for this file, so it counts as a failure.
                                SoftEnv.Logger.Error("音乐文件验证出错");
                                rmsg += Path.GetFileName(fileName) + ",";
                                rs = false;
                            }
                        }
                        // Only a batch in which every file succeeds reloads the list; otherwise
                        // one message lists every failure and the list is left unchanged.
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.IsBusy = false;
                            if (rs == true)
                            {
                                SoftEnv.Logger.Debug("添加音乐完成！");
                                _initData(1);
                            }
                            else
                            {
                                SoftEnv.Logger.Error("添加音乐失败！" + rmsg);
                                ts.wpfHelper.ShowMessage("音乐" + rmsg + "上传失败！");
                            }

                        }));

                    }, this, dialog.FileNames);
                }
            }
        }

        /// <summary>
        /// Runs lame.exe from the application folder on the source file, waits for it to exit, and
        /// returns the encoded path if that file now exists. Missing output or an exception returns
        /// the original fileName instead.
        /// </summary>
        private string LameMusicFile(string fileName)
        {
            string exename = "lame.exe";
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exename);
                SoftEnv.Logger.Info("lame.exe文件位置" + process.StartInfo.FileName);
                // The output path is built by plain concatenation, so BaseDirectory and
                // TEMPDirectory must supply their own trailing separators.
                string mp3fileName = SoftEnv.BaseDirectory + SoftEnv.TEMPDirectory + GetSavedFileName(fileName);
                SoftEnv.Logger.Info("处理音乐文件，理论保存位置" + mp3fileName);
                process.StartInfo.Arguments = " -a --abr 32 \"" + fileName + "\" \"" + mp3fileName + "\"";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.Start();
                process.WaitForExit();
                if (System.IO.File.Exists(mp3fileName))
                {
                    return mp3fileName;
                }
                SoftEnv.Logger.Error("lame音乐文件失败" + mp3fileName);
                return fileName;
            }
            catch (Exception ex)
            {
                SoftEnv.Logger.Fatal("压缩音乐文件错误", ex);
                return fileName;
            }
        }

        /// <summary>
        /// Keeps only the file name and replaces square brackets with full-width ones, so
        /// "song[1].mp3" becomes "song【1】.mp3". Files with the same name in different folders
        /// therefore map to the same temp path.
        /// </summary>
        private string GetSavedFileName(string fileName)
        {
            string mp3fileName = System.IO.Path.GetFileName(fileName);
            mp3fileName = mp3fileName.Replace("[", "【").Replace("]", "】");
            return mp3fileName;

        }
        /// <summary>
        /// Collects the non-empty CheckMusicFile messages for a batch; an empty list means every
        /// file passed.
        /// </summary>
        private IList<string> CheckMusicFiles(string[] fileNames)/// 格式错误的文件名
        {
            IList<string> rs = new List<string>();
            for (int i = 0; i < fileNames.Length; i++)
            {
                string fileName = fileNames[i].ToString();
                string reuslt = CheckMusicFile(fileName);
                if (!string.IsNullOrEmpty(reuslt))
                {
                    rs.Add(reuslt);
                }
            }
            return rs;
        }

        /// <summary>
        /// Returns an empty string when the file passes and one message otherwise; a file that is
        /// both the wrong type and over the limit gets only the size message, because it overwrites
        /// the type message. The limit is 10 * 1024 * 1024 = 10,485,760 bytes, so a file of exactly
        /// that size passes.
        /// </summary>
        private string CheckMusicFile(string fileName)/// 格式错误的文件名
        {
            string rs = "";
            FileInfo fi = new FileInfo(fileName);
            string ext = System.IO.Path.GetExtension(fileName);
            if (!_CheckMusicType(ext))
            {
                rs = fi.Name + "不是音乐文件,请添加mp3的音频文件";
            }

            if (fi.Length > 10 * 1024 * 1024)
            {
                rs = fi.Name + "文件过大，文件大小不能超过10MB";
            }
            return rs;
        }


        /// <summary>
        /// Leading and trailing dots are trimmed and the case is lowered, so ".MP3" becomes "mp3"
        /// and matches, while an empty extension gives "" and fails.
        /// </summary>
        private bool _CheckMusicType(string ext)
        {
            string[] extarr = { "mp3" };
            return extarr.Contains(ext.Trim(new char[] { '.' }).ToLower());
        }
        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, a prompt is shown instead; confirmation is asked once for the
            // whole selection.
            if (listMusic.SelectedItems != null && listMusic.SelectedItems.Count > 0)
            {
                bool result = wpfHelper.ShowConfirm("是否删除所选音乐？");
                if (result)
                {
                    busyIndicator.BusyContent = "正在删除，请稍后。";
                    busyIndicator.IsBusy = true;
                    ThreadPoolHelper.QueueUserWorkItem<UCWPFMusicList, System.Collections.IList>((ts, items) =>
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            // Each item is cast to MMusic, so the list must hold only MMusic
                            // values; a failed delete is logged and shown but does not stop the
                            // loop.
                            MMusic music = (MMusic)items[i];
                            if (music != null)
                            {
                                var restreq = PelraVioRemote.GetPelraVioManageRestRequest();
                                restreq.AddUrlSegment("music_id", music._id);
                                IResult rs = restreq.DELETE("/music/{music_id}");
                                // The log name uses the attached file's name and falls back to the
                                // track id when there is no file.
                                string name = music.file != null ? music.file.name : music._id;
                                if (rs.success)
                                {
                                    SoftEnv.Logger.Info("音乐" + name + "删除成功！");
                                }
                                else
                                {
                                    SoftEnv.Logger.Info("音乐" + name + "删除失败，错误信息：" + rs.msg);
                                    ts.wpfHelper.ShowMessage(rs.msg);
                                }
                            }
                            else
                            {
                                ts.wpfHelper.ShowMessage("你要删除的音乐不存在，或者已被删除，请刷新后重试！");
                            }
                        }

                        // The list is reloaded after every item has been attempted, whether or not
                        // any delete failed.
                        ts.Dispatcher.Invoke(new Action(() =>
                        {
                            ts.busyIndicator.IsBusy = false;
                            _initData(1);
                        }));
                    }, this, listMusic.SelectedItems);
                }
            }
            else
            {
                wpfHelper.ShowMessage("请选择一项后进行操作");
            }

        }



    }
}
