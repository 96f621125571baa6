/*
 * Checks Share's update lookup, the download list file, and the existence check that looks in both
 * the queue and the download list.
 */
using System.IO;
using System.Text;
using Xunit;

namespace TalraTro.Tests
{
    public class ShareTests : StandInTest
    {
        [Fact]
        public void GetSourceReadsTheUpdateLinesAndIsNullWhenNothingAnswers()
        {
            // The file is stored as GB2312, and GetSource is expected to decode it into its three
            // lines.
            Write("updates.example/UpdateInfo/TalraTro", "2.0.0.1\nhttp://updates.example/TalraTro.zip\n修正\n", Encoding.GetEncoding("GB2312"));

            Assert.Equal(new[] { "2.0.0.1", "http://updates.example/TalraTro.zip", "修正" },
                Share.GetSource("http://updates.example/UpdateInfo/TalraTro").ToArray());

            StopSites();
            // Once the sites are stopped nothing answers, and GetSource returns null instead of
            // throwing.
            Assert.Null(Share.GetSource("http://updates.example/UpdateInfo/TalraTro"));
        }

        [Fact]
        public void AddDownloadListCreatesTheFileThenAppends()
        {
            Share.DownloadListPath = Path.Combine(Folder, "DownloadList.txt");
            Share.AddDownloadList("Bing20261212Owl.jpg");
            Share.AddDownloadList("Netbian20261210Sea.jpg");
            // The first call creates the file, and each call adds one line.
            Assert.Equal(new[] { "Bing20261212Owl.jpg", "Netbian20261210Sea.jpg" }, File.ReadAllLines(Share.DownloadListPath));
        }

        [Fact]
        public void AWallpaperExistsWhenQueuedOrDownloadedUnderItsCleanedName()
        {
            Downloader.wallpapers.Add(new Downloader.Wallpaper { FileName = Share.ReplaceBadChar("Bing[20261212]Owl.jpg") });
            Share.DownloadList.Add(Share.ReplaceBadChar("NatGeoUS[20261205]Fox.jpg"));

            // isWallpaperExist takes the raw bracketed name and finds it under its cleaned form,
            // whether queued or listed; a different date gives false.
            Assert.True(Downloader.isWallpaperExist("Bing[20261212]Owl.jpg"));
            Assert.True(Downloader.isWallpaperExist("NatGeoUS[20261205]Fox.jpg"));
            Assert.False(Downloader.isWallpaperExist("Bing[20261213]Owl.jpg"));
        }
    }
}
