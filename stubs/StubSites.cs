// Stand-in for the web sites that TalraTro reads, which can't be reached here: www.bing.com,
// www.netbian.com and its image host, National Geographic's photo-of-the-day site and its image
// host, and updates.example. It is not those sites: it is a small HTTP server that the program
// reaches as its proxy, and it builds every answer from the files of one folder:
//   bing.txt      lines "market|startdate|Name|copyright": Bing's archive, newest first by date
//   netbian.txt   lines "id|title|yyyy-MM-dd|pages" (the date may be empty): Netbian's home page,
//                 picture pages and last pages; a last page exists where its image file does
//   natgeo.txt    lines "yyyy-MM-dd|title": the newest is the photo of the day
//   HOST/PATH     any other file is served as it is, at http://HOST/PATH (images, and
//                 updates.example/UpdateInfo/TalraTro), in place of any page built above;
//                 HOST/index.htm is served at http://HOST/; everything else is 404.
// Start: mono StubSites.exe FOLDER PORT, then run the program with http_proxy=http://127.0.0.1:PORT.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TalraTro.Stubs
{
    public class StubSites
    {
        private readonly string folder;
        private readonly HttpListener listener = new HttpListener();

        public StubSites(string folder, int port)
        {
            this.folder = folder;
            listener.Prefixes.Add(string.Format("http://*:{0}/", port));
        }

        public static void Main(string[] args)
        {
            new StubSites(args[0], int.Parse(args[1])).Start();
            Console.WriteLine("Serving {0} on port {1}; Ctrl+C stops.", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string host = context.Request.Url.Host;
            string path = context.Request.Url.AbsolutePath;
            string file = Path.Combine(folder, host + (path == "/" ? "/index.htm" : path));
            byte[] body = null;
            if (File.Exists(file))
            {
                body = File.ReadAllBytes(file);
            }
            else if (host == "www.bing.com" && path == "/HPImageArchive.aspx")
            {
                body = Encoding.UTF8.GetBytes(BingArchive(context.Request.QueryString));
            }
            else if (host == "www.netbian.com")
            {
                body = NetbianPage(path);
            }
            else if (host == "photography.nationalgeographic.com" && path == "/photography/photo-of-the-day/")
            {
                body = NatGeoPage();
            }
            if (body == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentLength64 = body.Length;
            if (context.Request.HttpMethod != "HEAD")
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
        }

        private List<string[]> Lines(string name)
        {
            string file = Path.Combine(folder, name);
            if (!File.Exists(file))
            {
                return new List<string[]>();
            }
            return File.ReadAllLines(file, Encoding.UTF8).Where(line => line.Length > 0).Select(line => line.Split('|')).ToList();
        }

        private string BingArchive(NameValueCollection query)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\" ?><images>");
            IEnumerable<string[]> pictures = Lines("bing.txt").Where(p => p[0] == query["mkt"]).OrderByDescending(p => p[1])
                .Skip(int.Parse(query["idx"])).Take(int.Parse(query["n"]));
            foreach (string[] picture in pictures)
            {
                xml.AppendFormat("<image><startdate>{0}</startdate><url>/az/hprichbg/rb/{1}_{2}_1366x768.jpg</url><copyright>{3}</copyright></image>",
                    picture[1], picture[2], picture[0].ToUpperInvariant(), SecurityElement.Escape(picture[3]));
            }
            return xml.Append("</images>").ToString();
        }

        /// <summary>
        /// The home page lists every picture; /desk/ID.htm names its last page in a select, and
        /// /desk/ID-N.htm shows the image. Pages are GBK, as the site's are.
        /// </summary>
        private byte[] NetbianPage(string path)
        {
            List<string[]> pictures = Lines("netbian.txt");
            StringBuilder html = new StringBuilder("<html><body><div id=\"main\">");
            Match page = Regex.Match(path, @"^/desk/(\d+)(-\d+)?\.htm$");
            string[] picture = pictures.FirstOrDefault(p => page.Success && p[0] == page.Groups[1].Value);
            if (path == "/")
            {
                html.Append("<div class=\"list\"><ul>");
                foreach (string[] p in pictures)
                {
                    html.AppendFormat("<li><a href=\"/desk/{0}.htm\"></a><b>{1}</b>", p[0], p[1]);
                    if (p[2].Length > 0)
                    {
                        html.AppendFormat("<p>更新时间：{0}</p>", p[2]);
                    }
                    html.Append("</li>");
                }
                html.Append("</ul></div>");
            }
            else if (picture != null && !page.Groups[2].Success)
            {
                html.Append("<div class=\"cc\"><select>");
                for (int i = int.Parse(picture[3]); i > 0; i--)
                {
                    html.AppendFormat("\n<option value=\"{0}\">{0}</option>", i);
                }
                html.Append("</select></div>");
            }
            else if (picture != null && File.Exists(Path.Combine(folder, "img.netbian.com/file/" + picture[0] + ".jpg")))
            {
                html.AppendFormat("<div id=\"endbz\"><table><tr><td><img src=\"http://img.netbian.com/file/{0}.jpg\"/></td></tr></table></div>", picture[0]);
            }
            else
            {
                return null;
            }
            return Encoding.GetEncoding("GBK").GetBytes(html.Append("</div></body></html>").ToString());
        }

        private byte[] NatGeoPage()
        {
            string[] picture = Lines("natgeo.txt").OrderByDescending(p => p[0]).FirstOrDefault();
            if (picture == null)
            {
                return null;
            }
            string date = DateTime.ParseExact(picture[0], "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("MMMM d, yyyy", CultureInfo.InvariantCulture);
            return Encoding.UTF8.GetBytes(string.Format(
                "<html><body><div class=\"primary_photo\"><a href=\"/\"><img src=\"//images.nationalgeographic.com/pod/{0}.jpg\" alt=\"{1}\"/></a></div><p class=\"publication_time\">{2}</p></body></html>",
                picture[0], WebUtility.HtmlEncode(picture[1]), date));
        }
    }
}
