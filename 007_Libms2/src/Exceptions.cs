/*
 * Exception types raised for communication failures and for the outcomes of login and two-step
 * authentication. Most carry a fixed Japanese user-facing message. CommException builds its
 * message from the exception it wraps.
 */
using Libms2.Attributes;
using System;

namespace Libms2
{
    /// <summary>
    /// （正常な処理に次いで）通信例外。
    /// </summary>
    public class CommException : ApplicationException
    {
        /// <summary>
        /// Leaves the default ApplicationException message.
        /// </summary>
        public CommException() { }
        public CommException(Exception innerException) : base(FormatMessage(innerException), innerException) { }
        /// <summary>
        /// For a WebException carrying an HTTP response, the message is the prefix followed by the
        /// numeric status and its description, as in 404 Not Found. Otherwise it is the prefix plus
        /// the inner exception's message, or the prefix alone when the inner exception is null.
        /// </summary>
        static string FormatMessage(Exception ex)
        {
            var wex = ex as System.Net.WebException;
            if (wex != null)
            {
                var httpRes = wex.Response as System.Net.HttpWebResponse;
                if (httpRes != null)
                {
                    return string.Format("エラーが発生しました。{0} {1}",
                        (int)httpRes.StatusCode, httpRes.StatusDescription);
                }
            }
            if (ex != null)
            {
                return "エラーが発生しました。" + ex.Message;
            }
            else
            {
                return "エラーが発生しました。";
            }
        }
    }

    /// <summary>
    /// ワンタイムコードが要求された。
    /// </summary>
    public class RequireOnetimeTokenException : ApplicationException
    {
        public RequireOnetimeTokenException() : base("「認証コード」が必要です。") { }
        /// <summary>
        /// A settable flag; nothing in this class reads it.
        /// </summary>
        public bool HOTP { get; set; }
    }

    /// <summary>
    /// ワンタイムコードが不正（未発行を含む）
    /// </summary>
    public class InvalidOnetimeTokenException : ApplicationException
    {
        public InvalidOnetimeTokenException() : base("認証コードが違います。") { }
    }

    /// <summary>
    /// パスワード等が不正
    /// </summary>
    public class InvalidResourceOwnerException : ApplicationException
    {
        public InvalidResourceOwnerException() : base("入力された情報の組み合わせが正しくありません") { }
    }

    /// <summary>
    /// ワンタイムコード設定が必須なので、発行を要請する
    /// </summary>
    public class RequireSetOnetimePasswordException : ApplicationException
    {
        public RequireSetOnetimePasswordException() : base("2 段階認証の設定が完了していません") { }
    }
    /// <summary>
    /// Tagged through MivotoErrorCode with the code string forbidden_ip_error; it uses the default
    /// message.
    /// </summary>
    [MivotoErrorCode(Code = "forbidden_ip_error")]
    public class ForbiddenIPErrorException : ApplicationException
    {
        public ForbiddenIPErrorException() : base() { }
    }
    public class CannotLoginWithOverlappedEmailException : ApplicationException
    {
        public CannotLoginWithOverlappedEmailException() : base() { }
    }
}
