/*
 * Wraps the underlying exception as InnerException under a fixed Japanese message about a
 * temporary resume-download failure.
 */
using System;

namespace Mivoto.Exceptions
{
    public class ResumeDownloadTemporaryFailureException : Exception
    {
        public ResumeDownloadTemporaryFailureException(Exception inner) : base("レジュームダウンロードで一時的なエラーが発生しました", inner)
        {
        }
    }
}
