/*
 * Two ways to get an identifier for the current machine. The obsolete one hashes the
 * account-domain SID of the current user. The other reads the hardware product UUID through WMI
 * once and caches it.
 */
using Libms2;
using System;
using System.Security.Principal;

namespace Libms2.Utils
{
    public class ComputerSpecific
    {
        [Obsolete]
        public static string GetUuidFromComputerSid()
        {
            SecurityIdentifier sid = (SecurityIdentifier)new System.Security.Principal.NTAccount(Environment.UserName).Translate(typeof(SecurityIdentifier));
            SecurityIdentifier domainSid = sid.AccountDomainSid;
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Returns the MD5 digest as 32 uppercase hex characters with the dashes removed.
            return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(domainSid.Value))).Replace("-", "");
        }

        public static string GetComputerUuid()
        {
            return DeferGetComputerUuid.Value;
        }
        /// <summary>
        /// ExecutionAndPublication runs the WMI query only once, even under concurrent first calls.
        /// It returns the UUID of the first row, an empty string when that value is null, or null
        /// when there are no rows, and that result is cached as well.
        /// </summary>
        private static readonly Lazy<string> DeferGetComputerUuid = new Lazy<string>(()=> {
            var mos = new System.Management.ManagementObjectSearcher();
            mos.Query.QueryString = "SELECT UUID FROM Win32_ComputerSystemProduct";
            foreach (var i in mos.Get())
            {
                return ((System.Management.ManagementObject)i)["UUID"]?.ToString() ?? "";
            }
            return null;
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
    }
}
