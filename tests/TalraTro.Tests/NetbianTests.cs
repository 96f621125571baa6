using System.Linq;
using Xunit;

namespace TalraTro.Tests
{
    public class NetbianTests : StandInTest
    {
        [Fact]
        public void QueuesDatedEntriesWithTheirImagesEvenWhenTitlesRepeat()
        {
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
            Write("img.netbian.com/file/22.jpg", "jpg");

            Netbian.SearchNetbian();

            Assert.Contains(Downloader.wallpapers, w => w.FileName == "Netbian20261211海.jpg" && w.Path == "http://img.netbian.com/file/22.jpg");
        }
    }
}
