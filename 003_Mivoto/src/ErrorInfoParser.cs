/*
 * Turns an exception into an ErrorInfo that holds a localized message plus flags telling the
 * caller which UI to offer: retry, one-time password entry, team input, or a silent cancel. Parse
 * checks the exception type in a fixed order and returns on the first match; anything unmatched
 * gets the generic message.
 */
using System;
using System.Net;
using System.Windows.Forms;
using Mivoto.Exceptions;
using Libms2;
using Newtonsoft.Json.Linq;

namespace Mivoto
{
    /// <summary>
    /// Flag setters are internal, so outside this assembly an ErrorInfo can be read but not changed
    /// after Parse builds it.
    /// </summary>
    public class ErrorInfo
    {
        public string message { get; internal set; }
        public bool showOneTimeInput { get; internal set; }
        public bool HOTP { get; internal set; }
        public bool showTeamInput { get; internal set; }
        public bool retryable { get; internal set; }
        public bool userCancelled { get; internal set; }
        public bool invalidOnetimeToken { get; internal set; }

        /// <summary>
        /// A null message throws, so a resource lookup that returns null for a missing key would
        /// fail here.
        /// </summary>
        public ErrorInfo(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException();
            }

            this.message = message;
        }

        /// <summary>
        /// Shows a modal box owned by the given window, with a fixed caption and the Hand (error)
        /// icon.
        /// </summary>
        public void ShowMessage(IWin32Window window)
        {
            MessageBox.Show(window, this.message, "Mivoto", MessageBoxButtons.OK,
                MessageBoxIcon.Hand);
        }
    }

    public class ErrorInfoParser
    {
        public static ErrorInfo Parse(Exception error)
        {
            if (error == null)
            {
                throw new ArgumentNullException();
            }

            // Checked first: a CommException wrapping a WebException is always retryable.
            // ConnectFailure and Timeout get their own messages, and any other status, for example
            // NameResolutionFailure, gets the generic one. A CommException with a different inner
            // exception falls through to the type checks below.
            var commException = error as CommException;
            if (commException != null)
            {
                var webException = commException.InnerException as WebException;
                if (webException != null)
                {
                    if (webException.Status == WebExceptionStatus.ConnectFailure)
                    {
                        return new ErrorInfo(strings.ErrConnectFailure) {retryable = true};
                    }
                    if (webException.Status == WebExceptionStatus.Timeout)
                    {
                        return new ErrorInfo(strings.ErrTimeout) {retryable = true};
                    }

                    return new ErrorInfo(strings.ErrGeneric) {retryable = true};
                }
            }
            if (error is HttpUnauthorizedException)
            {
                return new ErrorInfo(strings.ErrAuthFailure);
            }
            if (error is HttpForbiddenException)
            {
                return new ErrorInfo(strings.ErrBanned);
            }

            var requireOnetimeTokenException = error as RequireOnetimeTokenException;
            if (requireOnetimeTokenException != null)
            {
                // The message stays generic; the caller is expected to show the one-time input,
                // and HOTP is copied from the exception to pick the token kind.
                return new ErrorInfo(strings.ErrGeneric) { showOneTimeInput = true, HOTP = requireOnetimeTokenException.HOTP };
            }
            if (error is InvalidOnetimeTokenException)
            {
                return new ErrorInfo(strings.ErrGeneric) { showOneTimeInput = true, invalidOnetimeToken = true };
            }
            if (error is AuthUnexpectedException)
            {
                // This case and HostEnvNotFoundException show the exception's own message, not a
                // resource string.
                return new ErrorInfo(error.Message);
            }
            if (error is InvalidResourceOwnerException)
            {
                return new ErrorInfo(strings.ErrAuthFailure);
            }
            
            if (error is CannotLoginWithOverlappedEmailException)
            {
                // チーム指定UIを
                return new ErrorInfo(strings.CannotLoginWithOverlappedEmailException)
                {
                    showTeamInput = true,
                };
            }

            if (error is RequireSetOnetimePasswordException)
            {
                return new ErrorInfo(strings.Err_require_set_onetime_password);
            }

            if (error is HostEnvNotFoundException)
            {
                return new ErrorInfo(error.Message);
            }

            if (error is BlockStorageNotSupportedException)
            {
                return new ErrorInfo(strings.BlockStorageNotSupportedException);
            }

            // GetBaseException follows the InnerException chain to its innermost exception, so a
            // wrapped PleaseUpdatePaymentException still matches. Every other check tests only the
            // outer exception.
            if (error.GetBaseException() is PleaseUpdatePaymentException)
            {
                return new ErrorInfo(strings.PleaseUpdatePaymentException);
            }

            if (error is MivotoClient.UserCancelException)
            {
                // userCancelled lets the caller tell a cancel apart from a real failure.
                return new ErrorInfo(error.Message) {userCancelled = true};
            }


            // Fallback: generic message, not retryable, and every flag false.
            return new ErrorInfo(strings.ErrGeneric);
        }
    }
}
