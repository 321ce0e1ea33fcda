/*
 * Saves the user's imported media list to an XML-serialized file in the material cache folder and
 * reads it back. On load, it keeps only entries whose source file and thumbnail still exist and
 * whose images are not the placeholder "not found" pictures. On the first load, a one-time
 * user-config flag wipes the cache file. The class also supplies the fixed list of media
 * categories.
 */
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.Common.Model;
using MovieMaker.ElementsManager.ITF;
using MovieMaker.Models;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace MovieMaker.ElementsManager.Impl
{
    using Common = MovieMaker.Common;

    public class MediaService : IMediaService
    {
        private MovieMaker.LogFactory.ITF.ILog m_logger;

        public MediaService(MovieMaker.LogFactory.ITF.ILog in_logger)
        {
            this.m_logger = in_logger;
        }

        public void Clear()
        {
            var dataPath = Path.Combine(Common.Utls.PathUtils.MaterialCachePath, "MediaData.dat");

            if (File.Exists(dataPath))
                File.Delete(dataPath);
        }

        public List<MaterialModel> LoadData()
        {
            var cfgService =
                MovieMaker.DependencyInjection.ApplicationServiceExtensions.GetService<IUserConfig>(
                    System.Windows.Application.Current);

            // The flag is read through IUserConfig from the current WPF application. Once it is
            // set to true after the first wipe, later loads keep the file.
            if (!cfgService.Get<bool>("IsCleanMaterialCacheBefore730"))
            {
                Clear();
                cfgService.Set("IsCleanMaterialCacheBefore730", true);
            }

            var serialize = Common.Factory.SerializerFactory.GetSerilizer(SerializerProviderType.Xml, m_logger);

            if (serialize == null)
                return null;

            var dataPath = Path.Combine(Common.Utls.PathUtils.MaterialCachePath, "MediaData.dat");
            var result = serialize.DeSerialize<List<MaterialModel>>(dataPath);

            // A missing serializer or an empty result returns null rather than an empty list;
            // filtering can still produce an empty list.
            if (result == null || result.Count == 0)
                return null;

            var returnValue = new List<MaterialModel>();
            foreach (var item in result)
            {
                if (File.Exists(item.SourceFileAddress))
                {
                    // The music icon path is repaired before the thumbnail check, so a music item
                    // whose icon moved can still pass that check.
                    if (item._Type == MaterialType.Music)
                    {
                        InitMusicIconImage(item);
                    }

                    if (File.Exists(item.ThumImagePath) && !IsCheckImageNotFound(item))
                    {
                        returnValue.Add(item);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// 检查指定的素材是否是 “not found ” 的文件
        /// </summary>
        private bool IsCheckImageNotFound(MaterialModel modelItem)
        {
            if (modelItem == null)
            {
                return false;
            }

            // IndexOf > 0 requires the placeholder name to appear after the first character. For
            // example, "C:\App\Images\not found.png" matches at index 7, but a path that begins
            // with "Images\not found.png" does not.
            if (modelItem.PreviewPath != null && modelItem.PreviewPath.IndexOf("Images\\not found.png") > 0)
            {
                return true;
            }

            if (modelItem.ThumImagePath != null && modelItem.ThumImagePath.IndexOf("Images\\not found.png") > 0)
            {
                return true;
            }

            if (modelItem.ThumImagePath != null && modelItem.ThumImagePath.IndexOf("Images\\audio not found.png") > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps only the parent folder name and the file name of the missing thumbnail and places
        /// them under ImagesAppPath. For example, "D:\old\Music\icon.png" becomes
        /// ImagesAppPath\Music\icon.png. FileInfo does not require the file to exist.
        /// </summary>
        private void InitMusicIconImage(MaterialModel model)
        {
            if (model._Type == MaterialType.Music && !File.Exists(model.ThumImagePath))
            {
                var musicIconImageInfo = new FileInfo(model.ThumImagePath);
                model.ThumImagePath = Path.Combine(Common.Utls.PathUtils.ImagesAppPath,
                    musicIconImageInfo.Directory.Name, musicIconImageInfo.Name);
            }
        }

        /// <summary>
        /// A null or empty list returns false and leaves the existing file untouched. The cache
        /// folder is created when needed before serializing.
        /// </summary>
        public bool SaveData(List<MaterialModel> data)
        {
            var result = false;

            if (data == null || data.Count == 0)
                return result;

            if (!Directory.Exists(Common.Utls.PathUtils.MaterialCachePath))
                Directory.CreateDirectory(Common.Utls.PathUtils.MaterialCachePath);

            var serialize = Common.Factory.SerializerFactory.GetSerilizer(SerializerProviderType.Xml, m_logger);

            if (serialize == null)
                return result;

            var dataPath = Path.Combine(Common.Utls.PathUtils.MaterialCachePath, "MediaData.dat");
            result = serialize.Serialize(data, dataPath);

            return result;
        }

        /// <summary>
        /// Builds a new list on every call, always with these four categories in this order.
        /// </summary>
        public List<ICategory> GetMaterialCategorys()
        {
            var result = new List<ICategory>
            {
                new MaterialModelCategory("My Album", true, 1),
                new MaterialModelCategory("Videos", false, 2),
                new MaterialModelCategory("Music", false, 3),
                new MaterialModelCategory("Pictures", false, 4)
            };

            return result;
        }
    }
}
