namespace Mivoto
{
    /// <summary>
    /// What one connection to the service is made with (MivotoClient.Conn2Mivoto): the domain
    /// typed at login (looked up in the hosts data), the account, its password, the team account,
    /// the one-time code.
    /// </summary>
    public class ConnInfo
    {
        public string U { get; set; }
        public string P { get; set; }
        public string Team { get; set; }
        public string Host { get; set; }

        /// <summary>
        /// Sign in again with the refresh token kept from the last session (CliTokUtil) when there
        /// is one for this domain and account, instead of the password.
        /// </summary>
        public bool AllowRe { get; set; }

        /// <summary>
        /// The one-time code; null asks the service for one.
        /// </summary>
        public string C { get; set; }

        /// <summary>
        /// Keep the tokens of the sign-in just made and only go on with the session (after the
        /// device has been permitted).
        /// </summary>
        public bool ForceSkipAuth { get; set; }
    }
}
