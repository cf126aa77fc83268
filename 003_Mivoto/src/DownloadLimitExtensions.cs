namespace Mivoto
{
    /// <summary>
    /// DownloadLimit as the service counts it: download_limit null is unlimited, 1 is once and 0
    /// is preview only.
    /// </summary>
    static class DownloadLimitExtensions
    {
        public static string Title(this DownloadLimit limit)
        {
            switch (limit)
            {
                case DownloadLimit.Once: return DownloadLimitText.Once;
                case DownloadLimit.OnlyPreview: return DownloadLimitText.Preview;
                default: return DownloadLimitText.Unlimited;
            }
        }

        public static int? MivotoValue(this DownloadLimit limit)
        {
            switch (limit)
            {
                case DownloadLimit.Once: return 1;
                case DownloadLimit.OnlyPreview: return 0;
                default: return null;
            }
        }

        /// <summary>
        /// The inverse of MivotoValue. Any count other than null and 1 is taken as preview only,
        /// as FileSendForm sends it.
        /// </summary>
        public static DownloadLimit DownloadLimitValue(this int? value)
        {
            if (value == null) return DownloadLimit.None;
            return value == 1 ? DownloadLimit.Once : DownloadLimit.OnlyPreview;
        }
    }
}
