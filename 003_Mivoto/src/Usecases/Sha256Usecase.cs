/*
 * Hashes the UTF-8 bytes of a string with SHA-256 and returns the 32-byte digest as 44 Base64
 * characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Mivoto.Usecases
{
    /// <summary>
    /// SHA-256 を使って String を不可逆変換する
    /// </summary>
    public class Sha256Usecase
    {
        public string GetHashedBase64From(string text)
        {
            return Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
