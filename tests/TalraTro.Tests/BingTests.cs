/*
 * Checks that a Bing search queues each configured market's new pictures from the archive served
 * through the proxy. It also checks which image size each queued path uses, and that a name
 * already in the download list is not queued again.
 */
using System.Linq;
using Xunit;

namespace TalraTro.Tests
{
    public class BingTests : StandInTest
    {
        public BingTests()
        {
            // en-US's newest picture has no 1920x1200 form; zh-CN's has.
            Write("bing.txt", "en-US|20261212|Owl|An owl (c) A\nen-US|20261211|Old|Older\nzh-CN|20261210|Lake|A lake (c) B\n");
            Write("www.bing.com/az/hprichbg/rb/Lake_ZH-CN_1920x1200.jpg", "jpg");
            // Markets are searched in this order, so en-US's two pictures come before zh-CN's.
            WallpaperDownloadSettings.settings.Country = "en-US,zh-CN";
        }

        [Fact]
        public void NormalQueuesEachMarketsNewPicturesFallingBackToTheGivenSize()
        {
            WallpaperDownloadSettings.settings.BingWallPaperResolution = "Normal";
            Bing.SearchBing();

            Assert.Equal(new[] { "Bing20261212Owl.jpg", "Bing20261211Old.jpg", "Bing20261210Lake.jpg" }, Downloader.wallpapers.Select(w => w.FileName));
            Downloader.Wallpaper owl = Downloader.wallpapers[0];
            Assert.Equal("http://www.bing.com/az/hprichbg/rb/Owl_EN-US_1366x768.jpg", owl.Path);
            Assert.Equal("An owl (c) A", owl.Title);
            Assert.Equal("20261212", owl.FileDate);
            // Even with Normal, Lake's path names 1920x1200 because that file exists, while Owl
            // keeps the archive's 1366x768.
            Assert.Equal("http://www.bing.com/az/hprichbg/rb/Lake_ZH-CN_1920x1200.jpg", Downloader.wallpapers[2].Path);
        }

        [Fact]
        public void HdSkipsAPictureWithNoLargeFormAndTheDownloadListIsNotQueued()
        {
            WallpaperDownloadSettings.settings.BingWallPaperResolution = "Hd";
            Bing.SearchBing();
            // With Hd only Lake is queued, because the en-US pictures have no 1920x1200 file.
            Assert.Equal(new[] { "Bing20261210Lake.jpg" }, Downloader.wallpapers.Select(w => w.FileName));

            Downloader.wallpapers.Clear();
            Share.DownloadList.Add("Bing20261210Lake.jpg");
            Bing.SearchBing();
            Assert.Empty(Downloader.wallpapers);
        }
    }
}
