using System;
using System.IO;

namespace MovieMaker.Common.Utls
{
    /// <summary>
    /// The program's own folders, and the per-user data folders under ApplicationData
    /// ($XDG_CONFIG_HOME or ~/.config under Mono).
    /// </summary>
    public static class PathUtils
    {
        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The bundled catalogues.
        /// </summary>
        public static string ConfigAppPath
        {
            get { return Path.Combine(AppPath, "Configs"); }
        }

        public static string ImagesAppPath
        {
            get { return Path.Combine(AppPath, "Images"); }
        }

        private static string UserDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MovieMaker"); }
        }

        /// <summary>
        /// Downloaded catalogues, their thumbnails and the downloaded materials.
        /// </summary>
        public static string LocalConfigsPath
        {
            get { return Path.Combine(UserDataPath, "Configs"); }
        }

        /// <summary>
        /// Created when handed out, since its callers write into it directly.
        /// </summary>
        public static string CachePath
        {
            get { return Directory.CreateDirectory(Path.Combine(UserDataPath, "Cache")).FullName; }
        }

        public static string MaterialCachePath
        {
            get { return Path.Combine(UserDataPath, "MaterialCache"); }
        }
    }
}
