namespace LibRegistryShared.Models.Paths
{
    /// <summary>
    /// The shell menu under a local path: Features lists feature methods (008 MivotoFeatures),
    /// each with "+" to offer it or "-" to take it away, e.g. "-upload", for the items that
    /// PathMasking names.
    /// </summary>
    public class PathModel
    {
        public string PathPrefix { get; set; }
        public string Features { get; set; }
        public PathMasking PathMasking { get; set; }
    }
}
