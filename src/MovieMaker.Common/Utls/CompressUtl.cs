/*
 * Extracts every entry of a zip archive under a target folder, creating each entry's folder before
 * writing its file.
 */
using System.IO;
using System.IO.Compression;

namespace MovieMaker.Common.Utls
{
    public static class CompressUtl
    {
        /// <summary>
        /// Unzips into targetDir, overwriting files that are already there.
        /// </summary>
        public static void DeCompressDirectory(string zipFile, string targetDir)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in archive.Entries)
                {
                    var path = Path.Combine(targetDir, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // An entry whose Name is empty is a folder entry. Only its directory is
                    // created, since there is no file to extract.
                    if (!string.IsNullOrEmpty(entry.Name))
                        entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
