using System.Collections;
using System.IO;

namespace TalraTro
{
    /// <summary>
    /// Orders file paths by their files' last write time, oldest first.
    /// </summary>
    public class FileComparer : IComparer
    {
        public enum CompareBy
        {
            LastWriteTime
        }

        public FileComparer(CompareBy compareBy)
        {
        }

        public int Compare(object x, object y)
        {
            return File.GetLastWriteTime((string)x).CompareTo(File.GetLastWriteTime((string)y));
        }
    }
}
