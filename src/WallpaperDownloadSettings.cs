/*
 * Holds the program's settings as string fields and keeps one shared instance in a static field.
 * Load replaces that instance with the XML file's contents when the file exists, and Save writes
 * an instance back to the same path.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace TalraTro
{
    /// <summary>
    /// 壁纸设置: kept as XML beside DownloadList.txt. Until Load() finds the file, the values are
    /// the defaults below.
    /// </summary>
    public class WallpaperDownloadSettings
    {
        public static string SettingsPath = AppDomain.CurrentDomain.BaseDirectory + @"WallpaperDownloadSettings.xml";
        /// <summary>
        /// Load assigns a new object here, so a reference taken before Load keeps the old values.
        /// </summary>
        public static WallpaperDownloadSettings settings = new WallpaperDownloadSettings();

        public string PicturesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "TalraTro");
        public string UpdateInterval = "600000";
        public string SwitchInterval = "600000";
        public string MaxItem = "25";
        public string WallpaperStyle = "Stretched";
        public string BingWallPaperResolution = "Hd";
        public string Country = "zh-CN,en-US";
        public string LastImageShown = "";

        public static void Load()
        {
            if (File.Exists(SettingsPath))
            {
                using (FileStream fs = new FileStream(SettingsPath, FileMode.Open, FileAccess.Read))
                {
                    // XmlSerializer builds the object with its field initializers first, so any
                    // field missing from the file keeps its default.
                    settings = (WallpaperDownloadSettings)new XmlSerializer(typeof(WallpaperDownloadSettings)).Deserialize(fs);
                }
            }
        }

        public void Save()
        {
            // FileMode.Create replaces any earlier file.
            using (FileStream fs = new FileStream(SettingsPath, FileMode.Create))
            {
                new XmlSerializer(typeof(WallpaperDownloadSettings)).Serialize(fs, this);
            }
        }
    }
}
