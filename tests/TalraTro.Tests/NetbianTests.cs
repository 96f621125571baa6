using System.Linq;
using Xunit;

namespace TalraTro.Tests
{
    public class NetbianTests : StandInTest
    {
        [Fact]
        public void QueuesDatedEntriesWithTheirImages()
        {
            Write("netbian.txt", "11|山水|2026-12-10|3\n12|城市||2\n");
            Write("img.netbian.com/file/11.jpg", "jpg");
            Write("img.netbian.com/file/12.jpg", "jpg");

            Netbian.SearchNetbian();

            Assert.Equal(new[] { "Netbian20261210山水.jpg|http://img.netbian.com/file/11.jpg|20261210" },
                Downloader.wallpapers.Select(w => w.FileName + "|" + w.Path + "|" + w.FileDate));
        }
    }
}
