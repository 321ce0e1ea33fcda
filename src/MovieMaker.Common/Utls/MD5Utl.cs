/*
 * Hashes a stream's bytes, from its current position to the end, with MD5 and formats the 16 bytes
 * as 32 hex characters.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MovieMaker.Common.Utls
{
    public static class MD5Utl
    {
        /// <summary>
        /// Lowercase hex, as md5sum prints it.
        /// </summary>
        public static string ComputeHash(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                // BitConverter gives a form like "AB-CD-EF"; removing the dashes and lowering it
                // gives "abcdef".
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
