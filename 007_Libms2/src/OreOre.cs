/*
 * Process-wide switch that lets HTTPS connections to chosen host:port pairs pass despite
 * certificate errors. Enable adds this instance's callback to
 * ServicePointManager.ServerCertificateValidationCallback, and Disable removes it. Set adds or
 * removes host:port keys in a shared list that the callback checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Libms2
{
    /// <summary>
    /// 俺俺設定
    /// </summary>
    public class OreOre
    {
        #region Instance
        /// <summary>
        /// One shared instance, so Enable and Disable add and remove the same delegate.
        /// </summary>
        private static OreOre _Instance = new OreOre();
        public static OreOre Instance { get { return _Instance; } }
        #endregion

        /// <summary>
        /// 証明書検査を一部無効化(俺俺化)する
        /// </summary>
        public void Enable()
        {
            // Calling Enable twice registers the handler twice, and one Disable removes only one
            // of them; with other handlers also registered, the multicast delegate returns the
            // last handler's result.
            ServicePointManager.ServerCertificateValidationCallback +=
                this.ServerCertificateValidationCallback;
        }
        /// <summary>
        /// 証明書検査を一部無効化(俺俺化)を解除
        /// </summary>
        public void Disable()
        {
            ServicePointManager.ServerCertificateValidationCallback -=
                this.ServerCertificateValidationCallback;
        }
        /// <summary>
        /// 証明書検査を無効化するアドレスを指定(Disableで解除)
        /// </summary>
        public void Set(Uri uri, bool allow)
        {
            // The key joins host and port, so host srv on the default HTTPS port gives "srv:443",
            // and other ports on the same host stay checked.
            var k = uri.Host + ":" + uri.Port.ToString();
            lock (allowed)
            {
                if (allow)
                    allowed[k] = true;
                else
                    allowed.Remove(k);
            }
        }
        /// <summary>
        /// Guarded by lock in both Set and the callback, since they may run on different threads.
        /// </summary>
        private SortedList allowed = new SortedList();

        bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            var wreq = sender as HttpWebRequest;
            if (wreq != null)
            {
                var ossl = wreq.RequestUri;
                if (ossl != null)
                {
                    // For an HttpWebRequest, a certificate without errors passes; one with errors
                    // passes only when its host:port key was registered.
                    if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) return true;
                    var k = ossl.Host + ":" + ossl.Port.ToString();
                    lock (allowed) if (allowed.ContainsKey(k)) return true;
                }
            }
            // For an SslStream sender, only an error-free certificate passes; any other sender is
            // rejected.
            var ssls = sender as System.Net.Security.SslStream;
            if (ssls != null && sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) return true;
            return false;
        }
    }
}
