/*
 * Saves changed settings to a temporary path and loads them into a fresh instance. It checks that
 * the changed values come back and that an unchanged field keeps its default.
 */
using System.IO;
using Xunit;

namespace TalraTro.Tests
{
    public class WallpaperDownloadSettingsTests
    {
        [Fact]
        public void SavedSettingsAreLoadedBack()
        {
            WallpaperDownloadSettings.SettingsPath = Path.GetTempFileName();
            // Only the unique name is kept; the file is deleted so that Save creates it.
            File.Delete(WallpaperDownloadSettings.SettingsPath);
            WallpaperDownloadSettings.settings = new WallpaperDownloadSettings();
            WallpaperDownloadSettings.settings.PicturesFolder = "/tmp/walls";
            WallpaperDownloadSettings.settings.SwitchInterval = "60000";
            WallpaperDownloadSettings.settings.WallpaperStyle = "Tiled";
            WallpaperDownloadSettings.settings.Save();

            WallpaperDownloadSettings.settings = new WallpaperDownloadSettings();
            // The fresh instance already holds the defaults, so the changed values can only come
            // from the file.
            WallpaperDownloadSettings.Load();

            Assert.Equal("/tmp/walls", WallpaperDownloadSettings.settings.PicturesFolder);
            Assert.Equal("60000", WallpaperDownloadSettings.settings.SwitchInterval);
            Assert.Equal("Tiled", WallpaperDownloadSettings.settings.WallpaperStyle);
            Assert.Equal("600000", WallpaperDownloadSettings.settings.UpdateInterval);
            File.Delete(WallpaperDownloadSettings.SettingsPath);
        }
    }
}
