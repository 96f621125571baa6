/*
 * Checks that the newest photo of the day is queued with its full address, cleaned name, caption
 * and date. A second search must skip it once its name is in the download list.
 */
using Xunit;

namespace TalraTro.Tests
{
    public class NatGeoUSTests : StandInTest
    {
        [Fact]
        public void QueuesThePhotoOfTheDayOnce()
        {
            Write("natgeo.txt", "2026-12-01|Old fox\n2026-12-05|Snowy Owl\n");

            NatGeoUS.SearchNatGeoUS();
            Downloader.Wallpaper owl = Assert.Single(Downloader.wallpapers);
            Assert.Equal("http://images.nationalgeographic.com/pod/2026-12-05.jpg", owl.Path);
            // The brackets around the date are gone from the stored name.
            Assert.Equal("NatGeoUS20261205Snowy Owl.jpg", owl.FileName);
            Assert.Equal("Snowy Owl", owl.Title);
            Assert.Equal("20261205", owl.FileDate);

            Downloader.wallpapers.Clear();
            Share.DownloadList.Add(owl.FileName);
            NatGeoUS.SearchNatGeoUS();
            Assert.Empty(Downloader.wallpapers);
        }
    }
}
