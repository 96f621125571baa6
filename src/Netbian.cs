/*
 * Scrapes a Chinese wallpaper site in two stages and feeds the results into Downloader.wallpapers.
 * SearchNetbian parses the home page list items into NetbianWallpaper entries keyed by their
 * composed file name, skipping names already known to Downloader.isWallpaperExist. FoundImageURL
 * then opens each entry's detail page, reads the page count, loads the last page and takes the
 * image source from its table, and finally queues every entry. FetchPicPage returns an empty
 * string on any failure, which the callers treat as "nothing found".
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using HtmlAgilityPack;


namespace TalraTro
{
    /// <summary>
    /// http://www.netbian.com
    /// 壁纸模式
    /// </summary>
    public static class Netbian
    {
        /// <summary>
        /// 壁纸信息
        /// </summary>
        public class NetbianWallpaper
        {


            /// <summary>
            /// Detail page URL built from the list item's link.
            /// </summary>
            public string WebUrl
            {
                get { return webUrl; }
                set { webUrl = value; }
            }

            /// <summary>
            /// Full image URL found on the detail page's last page; stays null when it is not
            /// found.
            /// </summary>
            public string WallpaperDownloadUrl
            {
                get { return wallpaperDownloadUrl; }
                set { wallpaperDownloadUrl = value; }
            }

            /// <summary>
            /// Update date with the label and dashes removed, so only digits remain.
            /// </summary>
            public string WallpaperUpdateDate
            {
                get { return wallpaperUpdateDate; }
                set { wallpaperUpdateDate = value; }
            }


            /// <summary>
            /// Holds the item title while parsing, then is replaced with the composed file name.
            /// </summary>
            public string WallpaperName
            {
                get { return wallpaperName; }
                set { wallpaperName = value; }
            }

            private string webUrl;

            private string wallpaperDownloadUrl;

            private string wallpaperUpdateDate;

            private string wallpaperName;


        }
        /// <summary>
        /// 壁纸列表
        /// </summary>
        private static Dictionary<string, NetbianWallpaper> WallpapersList = new Dictionary<string, NetbianWallpaper>();


        /// <summary>
        /// 搜索壁纸
        /// </summary>
        public static void SearchNetbian()
        {
            // Emptied at each search so only this pass's entries are queued.
            WallpapersList.Clear();
            string pageNetbian = "http://www.netbian.com";
            HtmlDocument docNetbian = new HtmlDocument();

            // The home page is fetched once to test for an empty result and again to parse.
            if (FetchPicPage("http://www.netbian.com/") == string.Empty) return;
            docNetbian.LoadHtml(FetchPicPage("http://www.netbian.com/"));
            // Only direct children of the element with id "main" whose class is exactly "list" are
            // scanned.
            HtmlNode bodyNode = docNetbian.GetElementbyId("main");
            if (bodyNode == null) return;
            foreach (HtmlNode node in bodyNode.ChildNodes)
            {
                if (node.Attributes["class"] != null && node.Attributes["class"].Value == "list")
                {
                    // Copying the list into its own document makes the "//li" query, which
                    // searches the whole document, return only this list's items.
                    HtmlNode listCopy = HtmlNode.CreateNode(node.OuterHtml);
                    HtmlNodeCollection htmlnodeList = listCopy.SelectNodes("//li");
                    if (htmlnodeList != null)
                    {
                        foreach (HtmlNode pli in htmlnodeList)
                        {
                            string wallpaperName = null;
                            NetbianWallpaper wallpaper = new NetbianWallpaper();

                            foreach (HtmlNode pChild in pli.ChildNodes)
                            {
                                if (pChild.Name == "a")
                                {
                                    foreach (HtmlAttribute attribute in pChild.Attributes)
                                    {
                                        if (attribute.Name == "href")
                                        {
                                            // The href is appended to the site root, so it has to
                                            // be a root-relative path.
                                            wallpaper.WebUrl = pageNetbian + attribute.Value;
                                        }
                                    }
                                }
                                if (pChild.Name == "p")
                                {
                                    // Removes the label text and the dashes, so "yyyy-MM-dd"
                                    // becomes "yyyyMMdd", the form Downloader later reformats by
                                    // length.
                                    string updateTime = pChild.InnerText.Replace("更新时间：", "").Replace("-", "");
                                    wallpaper.WallpaperUpdateDate = updateTime;
                                }

                                if (pChild.Name == "b")
                                {
                                    wallpaperName = pChild.InnerText;
                                    wallpaper.WallpaperName = wallpaperName;

                                }

                            }
                            if (wallpaperName != null)
                            {
                                // An item is kept only if it has a link, a title and a date.
                                if ((!string.IsNullOrEmpty(wallpaper.WebUrl)) && (!string.IsNullOrEmpty(wallpaper.WallpaperName))
                                     && (!string.IsNullOrEmpty(wallpaper.WallpaperUpdateDate)))
                                {
                                    // Gives names like "Netbian[yyyyMMdd]Title.jpg", matching the
                                    // Bing naming pattern.
                                    string wallpaperFileName = string.Format("{0}[{1}]{2}.jpg", "Netbian", wallpaper.WallpaperUpdateDate, wallpaper.WallpaperName);
                                    wallpaper.WallpaperName = wallpaperFileName;
                                    if (!Downloader.isWallpaperExist(wallpaperFileName))
                                    {
                                       // Keyed by the file name, so items that share a title but
                                       // not a date are all kept.
                                       WallpapersList[wallpaperFileName]=wallpaper;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            FoundImageURL();
        }

        /// <summary>
        /// 找到图片的下载URL
        /// </summary>
        private static void FoundImageURL()
        {


            // Visits each entry's detail page to fill in WallpaperDownloadUrl.
            foreach (KeyValuePair<string, NetbianWallpaper> de in WallpapersList)
            {
                NetbianWallpaper nw = de.Value;
                string imageUrl = nw.WebUrl;
                string html = FetchPicPage(imageUrl);
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(html);

                HtmlNode bodyNode = doc.GetElementbyId("main");
                string pageCount = null;
                if (bodyNode == null)
                {
                    continue;
                }
                foreach (HtmlNode node in bodyNode.ChildNodes)
                {
                    // A query starting with "//" searches the whole document, so every child finds
                    // the same "cc" element; pageCount ends up from the last child that gets that
                    // far.
                    HtmlNode ccNode = node.SelectSingleNode("//*[@class=\"cc\"]");
                    if (ccNode == null)
                    {
                        continue;
                    }
                    HtmlNode ccCopy = HtmlNode.CreateNode(ccNode.OuterHtml);
                    // The select element is looked up in a copied subtree so the search stays
                    // inside the "cc" element.
                    HtmlNode selectNode = ccCopy.SelectSingleNode("//select");
                    if (selectNode == null)
                    {
                        continue;
                    }
                    HtmlNode selectCopy = HtmlNode.CreateNode(selectNode.OuterHtml);
                    // Takes the inner text of the second child node of the select as the page
                    // number used to build the last page URL.
                    pageCount = selectCopy.FirstChild.NextSibling.InnerText; //最后一页
                    if (pageCount == null)
                    {
                        continue;
                    }
                }
                string wallpaperUrl = null;
                if (!string.IsNullOrEmpty(pageCount))
                {
                    // Inserts the page number before the extension, so ".../123.htm" with
                    // pageCount "5" becomes ".../123-5.htm"; every ".htm" in the URL is replaced.
                    string lastPageUrl = imageUrl.Replace(".htm", string.Format("-{0}.htm", pageCount));

                    HtmlDocument docLastPage = new HtmlDocument();
                    string htmlLastPage = FetchPicPage(lastPageUrl);
                    // An empty last page goes on to the next entry, as the other failures do.
                    if (string.IsNullOrEmpty(htmlLastPage)) continue;
                    docLastPage.LoadHtml(htmlLastPage);
                    // The full image sits inside the element with id "endbz" on the last page.
                    HtmlNode imageNode = docLastPage.GetElementbyId("endbz");
                    if (imageNode == null)
                    {
                        continue;
                    }
                    foreach (HtmlNode node in imageNode.ChildNodes)
                    {
                        HtmlNode tableNode = node.SelectSingleNode("//table");
                        if (tableNode == null)
                        {
                            continue;
                        }
                        HtmlNode tableCopy = HtmlNode.CreateNode(tableNode.OuterHtml);
                        // An absolute path on the copied table: the src of the first image in the
                        // first cell of the first row.
                        wallpaperUrl = tableCopy.SelectSingleNode("/table[1]/tr[1]/td[1]/img[1]/@src[1]").Attributes["src"].Value;
                    }
                }
                // Entries where no page count or image was found keep a null URL and are still
                // queued below.
                nw.WallpaperDownloadUrl = wallpaperUrl;
                Console.WriteLine(wallpaperUrl);
            }
            // Queues every remaining entry; Title and FileName both come from the composed file
            // name.
            foreach (KeyValuePair<string, NetbianWallpaper> de in WallpapersList)
            {
                Downloader.wallpapers.Add(new Downloader.Wallpaper
                {
                    Path = de.Value.WallpaperDownloadUrl,
                    FileName = Share.ReplaceBadChar(de.Value.WallpaperName),
                    Title = de.Value.WallpaperName,
                    FileDate = de.Value.WallpaperUpdateDate
                });
            }

        }

        /// <summary>
        /// 下载HTML
        /// </summary>
        private static string FetchPicPage(string url)
        {
            HttpWebResponse rsp = null;
            string allHtml = "";
            try
            {
                HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(url);
                wReq.KeepAlive = true;
                wReq.ContentType = "application/x-www-form-urlencoded";
                wReq.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                wReq.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.2; zh-CN; rv:1.9.2.8) Gecko/20100722 Firefox/3.6.8";
                rsp = (HttpWebResponse)wReq.GetResponse();
                StreamReader sr = new StreamReader(rsp.GetResponseStream(), Encoding.GetEncoding("GBK"));
                allHtml = sr.ReadToEnd();
            }
            catch (Exception exp)
            {
                Common.LogUtil.WriteError(exp, AppDomain.CurrentDomain.BaseDirectory + "Log");
            }
            finally
            {
                if (rsp != null)
                {
                    rsp.Close();
                }
            }
            return allHtml;
        }
    }

}
