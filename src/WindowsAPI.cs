/*
 * Wraps the Windows calls the program needs: a network check, a value in the current user's Run
 * key, and the desktop wallpaper. Setting the wallpaper saves a temporary bitmap, records the
 * layout in the registry, and then asks Windows to load that file.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TalraTro
{
    public static class WindowsAPI
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string StartupName = "TalraTro";
        private const int SPI_SETDESKWALLPAPER = 20;
        private const int SPIF_UPDATEINIFILE = 0x01;
        private const int SPIF_SENDWININICHANGE = 0x02;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// 开机启动: true when the Run key holds the program's value.
        /// </summary>
        public static bool IsAutoStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                // Only the value named TalraTro is checked, so an item added under another name
                // does not count; a missing Run key gives false.
                return key != null && key.GetValue(StartupName) != null;
            }
        }

        public static void AddStartupItem(string name, string command)
        {
            // CreateSubKey creates the key when it is absent, and SetValue overwrites a value of
            // the same name.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                key.SetValue(name, command);
            }
        }

        public static void RemoveStartupItem(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, true))
            {
                if (key != null)
                {
                    // Passing false makes deleting an absent value a no-op instead of an error.
                    key.DeleteValue(name, false);
                }
            }
        }

        /// <summary>
        /// 设置桌面背景: the picture is saved as a bitmap, the style goes to the registry, and
        /// Windows is told to load the new wallpaper.
        /// </summary>
        public static void SetDesktopBackground(Bitmap wallpaper, DesktopBackgroundStyle style)
        {
            // Each call overwrites the same temporary file.
            string bmpPath = Path.Combine(Path.GetTempPath(), "TalraTro.bmp");
            wallpaper.Save(bmpPath, ImageFormat.Bmp);
            // The bitmap is disposed here, so the caller must not use it afterwards.
            wallpaper.Dispose();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
            {
                // Stretched writes 2 and 0, Tiled writes 0 and 1, and Centered writes 0 and 0, for
                // WallpaperStyle and TileWallpaper.
                key.SetValue("WallpaperStyle", style == DesktopBackgroundStyle.Stretched ? "2" : "0");
                key.SetValue("TileWallpaper", style == DesktopBackgroundStyle.Tiled ? "1" : "0");
            }
            // The flags save the change to the user profile and broadcast it, so the desktop
            // repaints.
            SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, bmpPath, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
        }
    }
}
