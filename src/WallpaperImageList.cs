namespace TalraTro
{
    /// <summary>
    /// A picture of the thumbnail list, as the switch timer walks it.
    /// </summary>
    public class WallpaperImageList
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Tooltip { get; set; }
    }
}
