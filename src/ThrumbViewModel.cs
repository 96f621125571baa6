namespace ThrumbsViewer
{
    /// <summary>
    /// One thumbnail of the list view.
    /// </summary>
    public class ThrumbViewModel
    {
        public string ImageFileName { get; set; }
        public double ThrumbHeight { get; set; }
    }
}
