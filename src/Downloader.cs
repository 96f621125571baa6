/*
 * Runs one download pass: the enabled sources append to the static wallpapers list, then the items
 * are downloaded one at a time, oldest first. The polling loop in DownloadWallpaper and the worker
 * thread hand off through downloadStatus. The loop sets it to 1 and starts a thread for
 * wallpapers[0]; the worker removes that item and sets 0, which lets the loop start the next.
 * Status text and the thumbnail list are updated on the UI thread through
 * MainWindow.Instance.Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Diagnostics;

namespace TalraTro
{
    public static class Downloader
    {
        /// <summary>
        /// One queued item: Path is the source URL, FileName the local name already passed through
        /// Share.ReplaceBadChar, and FileDate the source's raw date digits.
        /// </summary>
        public class Wallpaper
        {
            public string Path
            {
                get { return this.path; }
                set { this.path = value; }
            }
            public string FileName
            {
                get { return this.fileName; }
                set { this.fileName = value; }
            }
            public string Title
            {
                get { return this.title; }
                set { this.title = value; }
            }

            public string FileDate
            {
                get { return this.fileDate; }
                set { this.fileDate = value; }
            }
            private string path;
            private string fileName;
            private string title;
            private string fileDate;
        }
        /// <summary>
        /// -1 means idle, 0 ready for the next item, 1 a download running; only the value 0 lets
        /// the loop start a thread.
        /// </summary>
        private static int downloadStatus = -1;

        /// <summary>
        /// Shared queue that sources append to; the item at index 0 is the one being downloaded,
        /// and workers remove it by index.
        /// </summary>
        public static List<Wallpaper> wallpapers = new List<Wallpaper>();


        /// <summary>
        /// 刷新   壁纸列表
        /// </summary>
        private static void updateWallpaperThumbnailListView(bool isRefresh)
        {
            // When isRefresh is true the thumbnail list stays disabled while thumbnails reload on
            // a new thread; when false it is simply re-enabled.
            updateWallpaperThumbnailListViewDelegate update = delegate
            {
                MainWindow.Instance.settingsTab.IsEnabled = true;
                MainWindow.Instance.WallpaperThumbnailListView.IsEnabled = !isRefresh;
                if (isRefresh)
                {
                    new Thread(MainWindow.Instance.LoadThumbnail).Start();
                }
            };
            // Invoke blocks the calling worker until the UI thread has run the delegate.
            MainWindow.Instance.Dispatcher.Invoke(update);
        }

        /// <summary>
        /// 状态信息
        /// </summary>
        private static void updateStatusText(string statusText, bool showBalloon)
        {
            updateStatusTextDelegate update = delegate
            {
                MainWindow.Instance.StatusLabel.Text = statusText;
                // A balloon is shown only when the window is minimized and the caller asked for
                // one.
                if (MainWindow.Instance.WindowState == WindowState.Minimized)
                {
                    if (showBalloon)
                    {
                        MainWindow.Instance.notifyIcon.BalloonTipText = statusText;
                        MainWindow.Instance.notifyIcon.ShowBalloonTip(500);
                    }
                }
            };
            MainWindow.Instance.Dispatcher.Invoke(update);
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public static void DownloadWallpaper()
        {
            // Kept because the list is empty by the end, and the final refresh decision needs to
            // know whether anything was found.
            int count = 0;
            if (WindowsAPI.IsConnectedToInternet())
            {
                searchWallpaper();
                downloadStatus = 0;
                if (wallpapers.Count > 0)
                {
                    ///发现新壁纸
                    count = wallpapers.Count;
                    updateStatusText("Uhoh! found " + wallpapers.Count.ToString() + " new wallpaper(s)",true);
                    Thread.Sleep(1000);
                    // Polls every 200 ms; the loop ends only once workers have removed every item,
                    // since each success or failure path removes one.
                    while (wallpapers.Count > 0)
                    {
                        if (downloadStatus == 0)
                        {
                            string fileDate = string.Empty;

                            // Set before the thread starts so the next poll cannot launch a second
                            // download for the same item.
                            downloadStatus = 1;
                            string strFileDate = wallpapers[0].FileDate;
                            if (!string.IsNullOrEmpty(strFileDate))
                            {
                                // Reformats the raw digits by length. Eight characters "yyyyMMdd"
                                // become "yyyy-MM-dd"; seven take 4, 2 and 1 characters; six take
                                // 4, 1 and 1. The result is what the worker parses with
                                // DateTime.Parse.
                                if (strFileDate.Length <= 6)
                                {
                                    //2013-7-9
                                    fileDate = wallpapers[0].FileDate.Substring(0, 4) + "-" +
                                                wallpapers[0].FileDate.Substring(4, 1) + "-" +
                                                wallpapers[0].FileDate.Substring(5, 1);
                                }
                                else if (strFileDate.Length == 7)
                                {
                                    //2013-45-1
                                    fileDate = wallpapers[0].FileDate.Substring(0, 4) + "-" +
                                                wallpapers[0].FileDate.Substring(4, 2) + "-" +
                                                wallpapers[0].FileDate.Substring(6, 1);
                                }
                                else {
                                    //2013-08-08
                                    fileDate = wallpapers[0].FileDate.Substring(0, 4) + "-" +
                                                wallpapers[0].FileDate.Substring(4, 2) + "-" +
                                                wallpapers[0].FileDate.Substring(6, 2);
                                }
                            }
                            try
                            {
                                // Argument layout shared by every worker: [0] source URL, [1] full
                                // local path, [2] file name, [3] dashed date or empty.
                                Thread thread = new Thread(DownloadWallpaperFile);
                                thread.Start(new string[] {
                                wallpapers[0].Path, 
                                Path.Combine(WallpaperDownloadSettings.settings.PicturesFolder, wallpapers[0].FileName),
                                wallpapers[0].FileName,
                                fileDate
                                });
                            }
                            catch (Exception exp)
                            {
                                // If the thread cannot be started, the item is dropped and the
                                // status reset so the loop does not wait forever.
                                wallpapers.RemoveAt(0);
                                downloadStatus = 0;
                                Common.LogUtil.WriteError(exp, AppDomain.CurrentDomain.BaseDirectory + "Log");
                            }
                            Thread.Sleep(300);
                        }
                        Thread.Sleep(200);
                    }
                    Thread.Sleep(1000);
                    updateStatusText("Congratulations! download completed", true);
                }
                else
                {
                    Thread.Sleep(1000);
                    updateStatusText("O Woe, no new wallpaper or destination can't reachable",false);
                }
            }
            else
            {
                updateStatusText("O Woe, no connect to the Internet",false);
            }
            // Shows the final message for 2 seconds, then clears the status line.
            Thread.Sleep(2000);
            updateStatusText("",false);
            // Back to idle so a later pass starts from a known state.
            downloadStatus = -1;
            MainWindow.Instance.IsBeginDownload = false;
            // Thumbnails reload only if something was found and the connection is still up;
            // otherwise the list is just re-enabled.
            updateWallpaperThumbnailListView(WindowsAPI.IsConnectedToInternet() && count > 0);
        }

        /// <summary>
        /// Sources run in a fixed order, Bing, NatGeoUS, then Netbian, and each appends to
        /// wallpapers.
        /// </summary>
        private static void searchWallpaper()
        {
            if (Properties.Settings.Default.ApplyBing)
                Bing.SearchBing();
            if (Properties.Settings.Default.ApplyNatGeoUS)
                NatGeoUS.SearchNatGeoUS();
            if (Properties.Settings.Default.ApplyNetbian)
                Netbian.SearchNetbian();
        }

        /// <summary>
        /// Normalizes the name the same way stored FileName values were, then reports true if it is
        /// already queued in this pass or listed in Share.DownloadList.
        /// </summary>
        public static bool isWallpaperExist(string wallpaperName)
        {
            wallpaperName = Share.ReplaceBadChar(wallpaperName);

            foreach (Wallpaper wallpaper in wallpapers)
            {
                if (wallpaper.FileName == wallpaperName)
                {
                    return true;
                }
            }
            if (Share.DownloadList.Contains(wallpaperName))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Retries until one request returns 200 and the file is written; a WebException or another
        /// status just loops again, while other exception types leave the method. Unlike
        /// DownloadWallpaperFile it does not record the name in the download list.
        /// </summary>
        public static void DownloadPicture(object downloadInfo)
        {
            while (true)
            {
                try
                {
                    string[] info = (string[])downloadInfo;
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(info[0]);
                    req.UserAgent = "Opera/9.25 (Windows NT 6.0; U; en)";
                    req.KeepAlive = true;
                    req.Timeout = 10000;
                    req.ServicePoint.ConnectionLimit = int.MaxValue;
                    HttpWebResponse rsp = (HttpWebResponse)req.GetResponse();
                    if (rsp.StatusCode == HttpStatusCode.OK)
                    {
                        updateStatusText("Download " + info[2] + " ...", false);
                        Stream stream = rsp.GetResponseStream();
                        // FileMode.Create overwrites an existing file of the same name.
                        Stream file = new FileStream(info[1], FileMode.Create);
                        byte[] by = new byte[1024];
                        int osize = stream.Read(by, 0, by.Length);
                        while (osize > 0)
                        {
                            file.Write(by, 0, osize);
                            osize = stream.Read(by, 0, by.Length);
                        }
                        file.Close();
                        stream.Close();
                        file.Dispose();
                        stream.Dispose();

                        if (!string.IsNullOrEmpty(info[3]))
                        {
                            // All three timestamps are set to the wallpaper's date, so the file
                            // sorts by publish date rather than download time.
                            File.SetCreationTime(info[1], DateTime.Parse(info[3]));
                            File.SetLastWriteTime(info[1], DateTime.Parse(info[3]));
                            File.SetLastAccessTime(info[1], DateTime.Parse(info[3]));
                        }

                        wallpapers.RemoveAt(0);
                        downloadStatus = 0;
                        updateStatusText("DownloadComplete " + info[2] + " ...", false);
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (WebException exp)
                {
                    Trace.WriteLine(exp.Message);
                    Common.LogUtil.WriteError(exp, AppDomain.CurrentDomain.BaseDirectory + "Log");
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Single-attempt worker started by DownloadWallpaper. Success and any exception both
        /// remove wallpapers[0] and set downloadStatus to 0, so the polling loop always advances.
        /// </summary>
        private static void DownloadWallpaperFile(object downloadInfo)
        {
            try
            {
                string[] info = (string[])downloadInfo;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(info[0]);
                req.Timeout = 10000;
                req.ServicePoint.ConnectionLimit = int.MaxValue;
                req.UserAgent = "Mozilla/4.0 (compatible; Microsoft; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727)";

                HttpWebResponse rsp = (HttpWebResponse)req.GetResponse();
                updateStatusText("Download " + info[2] + " ...", false);
                Stream stream = rsp.GetResponseStream();
                Stream file = new FileStream(info[1], FileMode.Create);
                // Copies the response to disk in 1 KB chunks until Read returns 0.
                byte[] by = new byte[1024];
                int osize = stream.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    file.Write(by, 0, osize);
                    osize = stream.Read(by, 0, by.Length);
                }
                file.Close();
                stream.Close();
                file.Dispose();
                stream.Dispose();

                if (!string.IsNullOrEmpty(info[3]))
                {
                    File.SetCreationTime(info[1], DateTime.Parse(info[3]));
                    File.SetLastWriteTime(info[1], DateTime.Parse(info[3]));
                    File.SetLastAccessTime(info[1], DateTime.Parse(info[3]));
                }


                wallpapers.RemoveAt(0);
                downloadStatus = 0;

                // The name is written to the list file so later runs skip it, and added to the
                // in-memory list so this run does too.
                Share.AddDownloadList(info[2]);
                Share.DownloadList.Add(info[2]);
                updateStatusText("DownloadComplete " + info[2] + " ...", false);
            }
            catch (Exception exp)
            {
                wallpapers.RemoveAt(0);
                downloadStatus = 0;
                Common.LogUtil.WriteError(exp, AppDomain.CurrentDomain.BaseDirectory + "Log");
            }
        }

        /// <summary>
        /// Asynchronous variant: the info array travels as the user state, and
        /// client_DownloadFileCompleted does the queue removal and status reset.
        /// </summary>
        private static void downloadWallpaper(object downloadInfo)
        {
            try
            {
                string[] info = (string[])downloadInfo;
                WebClient client = new WebClient();
                client.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1");
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                client.DownloadFileAsync(new Uri(info[0]), info[1], info);
            }
            catch (Exception exp)
            {
                wallpapers.RemoveAt(0);
                downloadStatus = 0;
                Common.LogUtil.WriteError(exp, AppDomain.CurrentDomain.BaseDirectory + "Log");
            }
        }

        /// <summary>
        /// Runs when the asynchronous download ends; it does not look at e.Error and always removes
        /// the head item and resets the status.
        /// </summary>
        private static void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            string[] info = (string[])e.UserState;
            if (!string.IsNullOrEmpty(info[3]))
            {
                File.SetCreationTime(info[1], DateTime.Parse(info[3]));
                File.SetLastWriteTime(info[1], DateTime.Parse(info[3]));
                File.SetLastAccessTime(info[1], DateTime.Parse(info[3]));
            }
            wallpapers.RemoveAt(0);
            downloadStatus = 0;
            updateStatusText("Download " + info[2] + " ...", false);
        }


        /// <summary>
        /// Parameterless so they can be passed to Dispatcher.Invoke; the anonymous methods capture
        /// their arguments instead.
        /// </summary>
        delegate void updateWallpaperThumbnailListViewDelegate();
        delegate void updateStatusTextDelegate();


        
    }
}
