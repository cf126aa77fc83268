/*
 * Wraps the underlying exception as InnerException under a fixed Japanese message about a
 * temporary resume-upload failure.
 */
using System;

namespace Mivoto.Exceptions
{
    public class ResumeUploadTemporaryFailureException : Exception
    {
        public ResumeUploadTemporaryFailureException(Exception inner) : base("レジュームアップロードで一時的なエラーが発生しました", inner)
        {
        }
    }
}
