using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TalraTro.Stubs;
using Xunit;

// The program's queue, download list and proxy are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalraTro.Tests
{
    /// <summary>
    /// Each test gets an empty queue and download list, a temporary folder, and the stand-in web
    /// sites serving that folder as the program's proxy.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly StubSites sites;

        protected StandInTest()
        {
            Directory.CreateDirectory(Folder);
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            sites = new StubSites(Folder, port);
            sites.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            Downloader.wallpapers.Clear();
            Share.DownloadList.Clear();
        }

        protected void Write(string name, string text, Encoding encoding = null)
        {
            string file = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text, encoding ?? new UTF8Encoding(false));
        }

        protected void StopSites()
        {
            sites.Stop();
        }

        public void Dispose()
        {
            sites.Stop();
            Directory.Delete(Folder, true);
        }
    }
}
