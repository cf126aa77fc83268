using Libms2;

namespace Mivoto.Util
{
    /// <summary>
    /// Keeps the session's refresh token between runs (PSt "Re"), with the domain and account it
    /// belongs to, for a connection that may sign in again with it (ConnInfo.AllowRe).
    /// </summary>
    public class CliTokUtil
    {
        private class Kept
        {
            public string Host { get; set; }
            public string Login { get; set; }
            public string RefreshToken { get; set; }
        }

        private readonly CliTok tok;

        public CliTokUtil(CliTok tok)
        {
            this.tok = tok;
        }

        public void Save(string host, string login)
        {
            PSt.SaveJson(Jck.Re, new Kept { Host = host, Login = login, RefreshToken = tok.RefreshToken });
        }

        /// <summary>
        /// The refresh token kept for this domain and account, or null.
        /// </summary>
        public string Load(string host, string login)
        {
            var kept = PSt.LoadJsonOrCreateDefault<Kept>(Jck.Re);
            return kept.Host == host && kept.Login == login && !string.IsNullOrEmpty(kept.RefreshToken) ? kept.RefreshToken : null;
        }
    }
}
