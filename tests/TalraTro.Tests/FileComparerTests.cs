/*
 * Sorts three temporary files by last write time with FileComparer and expects the oldest first.
 */
using System;
using System.IO;
using Xunit;

namespace TalraTro.Tests
{
    public class FileComparerTests
    {
        [Fact]
        public void SortsPathsByLastWriteTimeOldestFirst()
        {
            string[] paths = { Path.GetTempFileName(), Path.GetTempFileName(), Path.GetTempFileName() };
            File.SetLastWriteTime(paths[0], new DateTime(2026, 12, 3));
            File.SetLastWriteTime(paths[1], new DateTime(2026, 12, 1));
            File.SetLastWriteTime(paths[2], new DateTime(2026, 12, 2));
            string[] sorted = (string[])paths.Clone();

            Array.Sort(sorted, new FileComparer(FileComparer.CompareBy.LastWriteTime));

            // paths[1] has the earliest time and paths[0] the latest, so the sorted order is 1, 2,
            // 0.
            Assert.Equal(new[] { paths[1], paths[2], paths[0] }, sorted);
            Array.ForEach(paths, File.Delete);
        }
    }
}
