/*
 * Decides whether a resource is on disk: a path with an extension must be an existing file,
 * otherwise it must be a non-empty folder.
 */
using MovieMaker.ElementsManager.DataSet;
using System.IO;

namespace MovieMaker.ElementsManager.Common
{
    public class ElementUtl
    {
        public static bool IsDownloadOfElement(string path)
        {
            if (Path.HasExtension(path))
                return File.Exists(path);
            var dir = new DirectoryInfo(path);
            return dir.Exists && dir.GetFiles().Length > 0;
        }
    }
}
