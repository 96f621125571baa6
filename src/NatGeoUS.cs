/*
 * Fetches National Geographic's photo-of-the-day page and reads the photo's address, caption and
 * publication date from its HTML. It then adds one wallpaper to Downloader's shared queue, unless
 * that name is already known. A failed download is logged and ends the search. A page missing
 * either the photo node or the date node queues nothing.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using HtmlAgilityPack;

namespace TalraTro
{
    /// <summary>
    /// http://photography.nationalgeographic.com
    /// 每日一图
    /// </summary>
    public static class NatGeoUS
    {
        public static void SearchNatGeoUS()
        {
            string html;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    html = client.DownloadString("http://photography.nationalgeographic.com/photography/photo-of-the-day/");
                }
            }
            catch (Exception exp)
            {
                // The log goes to a Log folder under the program's base directory, in one file per
                // day.
                Common.LogUtil.WriteError(exp, AppDomain.CurrentDomain.BaseDirectory + "Log");
                return;
            }
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            HtmlNode imageNode = doc.DocumentNode.SelectSingleNode("//*[@class=\"primary_photo\"]//img");
            HtmlNode timeNode = doc.DocumentNode.SelectSingleNode("//*[@class=\"publication_time\"]");
            if (imageNode == null || timeNode == null)
            {
                return;
            }
            string path = imageNode.GetAttributeValue("src", "");
            if (path.StartsWith("//"))
            {
                path = "http:" + path;
            }
            string title = HtmlEntity.DeEntitize(imageNode.GetAttributeValue("alt", ""));
            // "August 8, 2013" gives "20130808".
            string date = DateTime.ParseExact(timeNode.InnerText.Trim(), "MMMM d, yyyy", CultureInfo.InvariantCulture).ToString("yyyyMMdd");
            // The name is the source, then the yyyyMMdd date in brackets, then the caption, as in
            // NatGeoUS[yyyyMMdd]Snowy Owl.jpg.
            string wallpaperName = string.Format("{0}[{1}]{2}.jpg", "NatGeoUS", date, title);
            // The check takes the raw name while the entry stores the cleaned one; the tests
            // expect isWallpaperExist to match either way.
            if (!Downloader.isWallpaperExist(wallpaperName))
            {
                Downloader.wallpapers.Add(new Downloader.Wallpaper
                {
                    Path = path,
                    FileName = Share.ReplaceBadChar(wallpaperName),
                    Title = title,
                    FileDate = date
                });
            }
        }
    }
}
