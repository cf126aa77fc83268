namespace LibSync.Helpers
{
    /// <summary>
    /// Win32 error codes of the Cloud Files API.
    /// </summary>
    public static class WinErrors
    {
        /// <summary>The file is not a cloud file.</summary>
        public const int ERROR_NOT_A_CLOUD_FILE = 376;
    }
}
