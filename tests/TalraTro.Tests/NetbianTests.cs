/*
 * Runs the Netbian search against generated home, picture and last pages and checks which entries
 * are queued. Only dated entries with a reachable image are queued, and each is queued even when
 * titles repeat. A broken page drops only its own entry, and a home page without the list queues
 * nothing and throws nothing.
 */
using System.Linq;
using Xunit;

namespace TalraTro.Tests
{
    public class NetbianTests : StandInTest
    {
        [Fact]
        public void QueuesDatedEntriesWithTheirImagesEvenWhenTitlesRepeat()
        {
            // Entry 12 has no date, so only 11 and 13 are expected; they share a title but differ
            // in date, so their names differ.
            Write("netbian.txt", "11|山水|2026-12-10|3\n12|城市||2\n13|山水|2026-12-11|1\n");
            Write("img.netbian.com/file/11.jpg", "jpg");
            Write("img.netbian.com/file/12.jpg", "jpg");
            Write("img.netbian.com/file/13.jpg", "jpg");

            Netbian.SearchNetbian();

            Assert.Equal(new[] { "Netbian20261210山水.jpg|http://img.netbian.com/file/11.jpg|20261210",
                                 "Netbian20261211山水.jpg|http://img.netbian.com/file/13.jpg|20261211" },
                Downloader.wallpapers.Select(w => w.FileName + "|" + w.Path + "|" + w.FileDate));
        }

        [Fact]
        public void AnEmptyLastPageDoesNotDropTheOtherEntries()
        {
            Write("netbian.txt", "21|无图|2026-12-10|2\n22|海|2026-12-11|2\n");
            // Entry 21 has no image file, so its last page is answered with 404.
            Write("img.netbian.com/file/22.jpg", "jpg");

            Netbian.SearchNetbian();

            Assert.Contains(Downloader.wallpapers, w => w.FileName == "Netbian20261211海.jpg" && w.Path == "http://img.netbian.com/file/22.jpg");
        }

        [Fact]
        public void APageWithoutItsPartsSkipsThatEntryOrTheSearchWithoutThrowing()
        {
            Write("netbian.txt", "31|无页数|2026-12-10|2\n32|无表|2026-12-11|2\n33|海|2026-12-12|2\n");
            // Written files are served in place of the built pages; this picture page lacks the
            // select that names its last page.
            Write("www.netbian.com/desk/31.htm", "<html><body><div id=\"main\"><p>31</p></div></body></html>");
            // This last page has the endbz block but no image.
            Write("www.netbian.com/desk/32-2.htm", "<html><body><div id=\"main\"><div id=\"endbz\"><p>32</p></div></div></body></html>");
            Write("img.netbian.com/file/33.jpg", "jpg");

            Netbian.SearchNetbian();
            Assert.Contains(Downloader.wallpapers, w => w.FileName == "Netbian20261212海.jpg" && w.Path == "http://img.netbian.com/file/33.jpg");

            Downloader.wallpapers.Clear();
            // This home page has no picture list.
            Write("www.netbian.com/index.htm", "<html><body><p>busy</p></body></html>");
            Netbian.SearchNetbian();
            Assert.Empty(Downloader.wallpapers);
        }
    }
}
