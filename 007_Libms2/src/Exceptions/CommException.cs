/*
 * Declares CommException, a catch-all that wraps an underlying exception, along with exception
 * types tagged with server error-code strings through MivotoErrorCodeAttribute. RestAPIAccess
 * throws CommException for HTTP failures that no per-status mapping handles.
 */
using Libms2.Attributes;
using Libms2.Models;
using System;

namespace Libms2.Exceptions
{
    /// <summary>
    /// 網羅しきれていないエラー (よほどの異常 & ハンドリング不十分のため対処できない) のまとめクラス
    /// </summary>
    public class CommException : Exception
    {
        /// <summary>
        /// A null message makes the base Exception supply its default message, and the wrapped
        /// exception is kept as InnerException.
        /// </summary>
        public CommException(Exception ex) : base(null, ex) { }
    }

    /// <summary>
    /// Linked to its server code through MivotoErrorCode.
    /// </summary>
    [MivotoErrorCode(Code = "expires_at_required_error")]
    public class ExpiresAtRequiredError : Exception
    {
    }

    [MivotoErrorCode(Code = "too_late_expires_at_error")]
    public class TooLateExpiresAtError : Exception
    {
    }

    [MivotoErrorCode(Code = "enterprise_quota_shortage_error")]
    public class EnterpriseQuotaShortageError : Exception
    {
    }
    
    /// <summary>
    /// This class carries the same code string as EnterpriseQuotaShortageError, so a lookup by code
    /// value matches both types.
    /// </summary>
    [MivotoErrorCode(Code = "enterprise_quota_shortage_error")]
    public class EnterpriseQuotaShortageErrorException : Exception
    {
    }
}
