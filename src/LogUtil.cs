using System;
using System.IO;

namespace Common
{
    public static class LogUtil
    {
        /// <summary>
        /// 写错误日志: appends the time and the exception to the day's log file in the folder.
        /// </summary>
        public static void WriteError(Exception exp, string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + exp + Environment.NewLine);
        }
    }
}
