/*
 * Collects the wallpaper image archive from Bing for each configured market and queues images not
 * yet seen into the shared Downloader.wallpapers list. SearchBing pages through the XML archive
 * eight entries at a time per market, builds a file name for each image and checks it against
 * Downloader.isWallpaperExist. It then picks a 1920x1200 or default-size URL, probing with
 * UrlCheck. It downloads no images itself; Downloader drains the queue afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml;

namespace TalraTro
{
    public static class Bing
    {
        /// <summary>
        /// Read from settings at the start of each SearchBing call; only the value "Hd" changes
        /// behavior.
        /// </summary>
        private static string resolution = "";

        public static void SearchBing()
        {
            resolution = WallpaperDownloadSettings.settings.BingWallPaperResolution;
            string country = WallpaperDownloadSettings.settings.Country;
            // Country holds comma-separated market codes, and each one is paged through
            // independently.
            string[] arrCountry = country.Split(new char[] { ',' });
            foreach (string mkt in arrCountry)
            {
                // Archive offset passed as idx; with n=8 each request covers offsets i to i+7.
                int i = 0;
                bool isContinue=true;
                while (isContinue)
                {
                    WebResponse targetResponse;
                    StreamReader reader;
                    string totalXmlString;
                    XmlDocument xd;
                    XmlNodeList xnl;
                    try{
                       var request= WebRequest.Create(string.Format("http://www.bing.com/HPImageArchive.aspx?format=xml&idx={0}&n=8&mbl=8&mkt={1}", i, mkt));
                       request.Timeout = 10000;
                        targetResponse = request.GetResponse();
                    }
                    catch (Exception) { break; }
                    using (targetResponse)
                    {
                        using (reader = new StreamReader(targetResponse.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")))
                        {
                            totalXmlString = reader.ReadToEnd();
                            if (totalXmlString.Length > 0)
                            {
                                xd = new XmlDocument();
                                xd.LoadXml(totalXmlString);
                                xnl = xd.GetElementsByTagName("image");
                                foreach (XmlNode xn in xnl)
                                {
                                    string url = xn.SelectSingleNode("url").InnerText;

                                    // Takes the text after the last slash, so
                                    // "a/b/Foo_X_1366x768.jpg" gives "Foo_X_1366x768.jpg", and the
                                    // next line cuts at the first underscore to get "Foo.jpg".
                                    string imgName = url.Substring(url.LastIndexOf("/") + 1, url.Length - url.LastIndexOf("/") - 1);
                                    string fileName = imgName.Split(new char[] { '_' })[0] + ".jpg";
                                    string startDate = xn.SelectSingleNode("startdate").InnerText;
                                    // Produces names like "Bing[<startdate>]Foo.jpg"; the
                                    // duplicate check strips the brackets the same way the stored
                                    // FileName does.
                                    string wallpaperName = string.Format("{0}[{1}]{2}", "Bing", startDate, fileName);
                                    if (!Downloader.isWallpaperExist(wallpaperName))
                                    {
                                        System.Threading.Thread.Sleep(200);
                                        // Swaps the size token for the larger size; a URL without
                                        // "1366x768" is left unchanged.
                                        string fullPath = "http://www.bing.com" + url.Replace("1366x768", "1920x1200");
                                        // In "Hd" mode an image whose large version fails the HEAD
                                        // check is skipped, because continue moves to the next
                                        // image node; other modes fall back to the URL as given.
                                        if (resolution == "Hd")
                                        {
                                            if (!UrlCheck(fullPath))
                                            {
                                                continue;
                                            }
                                        }
                                        else {
                                            if (!UrlCheck(fullPath))
                                            {
                                                fullPath = "http://www.bing.com" + url;
                                            }
                                        }
                                        Downloader.wallpapers.Add(new Downloader.Wallpaper
                                        {                                            
                                            Path = fullPath,
                                            FileName = Share.ReplaceBadChar(wallpaperName),
                                            Title = xn.SelectSingleNode("copyright").InnerText,
                                            FileDate = startDate
                                        });
                                    }

                                }
                                // A page with fewer than 8 images is the end of the archive for
                                // this market; otherwise the offset advances by 8.
                                if (xnl.Count < 8)
                                {
                                    isContinue = false;
                                }
                                else
                                {
                                    i = i + 8;
                                }
                            }
                            else { isContinue = false; }
                        }
                    }
                }
            }
            
        }

        private static bool UrlCheck(string strUrl)
        {
            if (!strUrl.Contains("http://") && !strUrl.Contains("https://"))
            {
                strUrl = "http://" + strUrl;
            }
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strUrl);
                req.Method = "HEAD";
                req.Timeout = 2000;
                req.ServicePoint.ConnectionLimit = int.MaxValue;
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch
            {
                return false;
            }
        }

    }
}
