/*
 * Turns UTF-8 text into DES ciphertext in Base64 and back again. Both directions use one fixed
 * eight-byte value as key and as IV, so DesDecrypt reverses exactly what DesEncrypt produced.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MovieMaker.Common.Utls
{
    /// <summary>
    /// DES to and from Base64 text, for the files that the program keeps encrypted.
    /// </summary>
    public static class FTPUtl
    {
        /// <summary>
        /// DES takes an eight-byte key, and ASCII gives one byte per character.
        /// </summary>
        private static readonly byte[] m_desKey = Encoding.ASCII.GetBytes("MvMkDes8");

        public static string DesEncrypt(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var des = DES.Create())
            using (var encryptor = des.CreateEncryptor(m_desKey, m_desKey))
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DesDecrypt(string text)
        {
            // Text that is not valid Base64 throws FormatException here, before any decryption
            // starts.
            var bytes = Convert.FromBase64String(text);
            using (var des = DES.Create())
            using (var decryptor = des.CreateDecryptor(m_desKey, m_desKey))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
