/*
 * Holds static helpers shared across the wallpaper sources: stripping characters from file names,
 * the persisted list of downloaded names and its in-memory copy, and fetching a page as lines.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;

namespace TalraTro
{
    public class Share
    {
        /// <summary>
        /// 文件名替换
        /// </summary>
        public static string ReplaceBadChar(string str)
        {
            // Null or empty input returns "" rather than null.
            if (string.IsNullOrEmpty(str)) return "";
            string ret;
            string[] badcharArray;
            // Comma-separated tokens removed in order; the comma itself cannot be listed, and
            // empty tokens are skipped below.
            string badstr = "@@,+,',--,%,^,&,?,(,),<,>,[,],{,},/,\\,;,:,\",\"\",\t,*,|";

            badcharArray = badstr.Split(new char[] { ',' });

            ret = str;
            for (int i = 0; i < badcharArray.Length; i++)
            {
                // Tokens are removed in sequence, so "Bing[x]a:b.jpg" becomes "Bingxab.jpg"; "@@"
                // and "--" go only as pairs, so "---" leaves one "-".
                if (badcharArray[i].Length > 0) ret = ret.Replace(badcharArray[i], "");
            }
            return ret;
        }

        /// <summary>
        /// 增加或修改下载列表
        /// </summary>
        /// <param name="Str">文件名</param>
        public static void AddDownloadList(string Str)
        {           
            StreamWriter writer;
            // Creates the file on first use, otherwise appends; each call writes one name per line
            // in the system default encoding.
            if (!File.Exists(DownloadListPath))
            {
                using (FileStream fs = new FileStream(DownloadListPath, FileMode.Create))
                {
                    using (writer = new StreamWriter(fs, System.Text.Encoding.Default))
                    {
                        writer.WriteLine(Str);
                    }
                }
            }
            else
            {
                using (writer = new StreamWriter(DownloadListPath, true, System.Text.Encoding.Default))
                {
                    writer.WriteLine(Str);
                }
            }
        }

        /// <summary>
        /// Kept next to the executable, so it lasts across runs.
        /// </summary>
        public static string DownloadListPath = AppDomain.CurrentDomain.BaseDirectory + @"DownloadList.txt";
        /// <summary>
        /// 已经下载的壁纸列表
        /// </summary>
        public static ArrayList DownloadList = new ArrayList();

        /// <summary>
        /// Reads the page line by line as GB2312 with a 30 s timeout. On any failure it logs and
        /// returns null, which callers must tell apart from an empty list.
        /// </summary>
        public static ArrayList GetSource(string PageUrl)
        {
            ArrayList arrList = new ArrayList();
            try
            {
                WebRequest webRequest = WebRequest.Create(PageUrl);
                webRequest.Timeout = 30000;//设置超时 30s;避免长时线程等待 浪费资源 
                WebResponse webRes = webRequest.GetResponse();
                Stream receiveStream = webRes.GetResponseStream();
                System.Text.Encoding encode = System.Text.Encoding.GetEncoding("GB2312");//设置编码格式   
                if (receiveStream != null)
                {
                    StreamReader sr = new StreamReader(receiveStream, encode);
                    string temp = null;
                    while ((temp = sr.ReadLine()) != null)
                    {
                        arrList.Add(temp);
                    }
                    receiveStream.Close();
                    sr.Close();
                }
                return arrList;
            }
            catch (Exception exp)
            {
                Common.LogUtil.WriteError(exp, AppDomain.CurrentDomain.BaseDirectory + "Log");
                return null;
            }

        }

        public delegate void CrossDelegate();
        public delegate void ObjDelegate(object obj);
    }
}
