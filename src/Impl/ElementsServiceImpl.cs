/*
 * Loads, refreshes and installs downloadable materials. InitiateOnlineVersion has to run first. It
 * fetches the version manifest, or falls back to a cached encrypted copy, validates it and passes
 * it to the shared ConfigVersionService; it also stores the app version that later manifest
 * lookups use. LoadMaterials reads the bundled config for a type, replaces the downloaded copy
 * when the online version differs, pulls the preview-image archive and returns the merged
 * materials. DownLoadAsync fetches one material archive, checks its MD5, unpacks it and registers
 * it with the type's merge service. mergeContainer holds one merge service per type, shared by all
 * these steps.
 */
using MovieMaker.Common.Base;
using MovieMaker.Common.Utls;
using MovieMaker.Common.WebService;
using MovieMaker.ElementsManager;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.ElementsManager.ITF;
using MovieMaker.ElementsManager.MergeElement;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.ResourceUpdateModels;
using MovieMaker.OnlineConfigCheckService.DTO;
using MovieMaker.OnlineConfigCheckService.Impl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MovieMaker.ElementsManager.Impl
{
    using Common = MovieMaker.Common;

    public class ElementsServiceImpl : IElementsService
    {
        /// <summary>
        /// Used for the manifest, the config JSON and the preview archive; single-material
        /// downloads go through the IWebService passed to DownLoadAsync instead.
        /// </summary>
        private HttpWebService httpService = null;
        /// <summary>
        /// Set only by InitiateOnlineVersion; before that call, DownloadOnlineResource queries the
        /// manifest with null.
        /// </summary>
        private string appVersion = null;

        /// <summary>
        /// Folder that holds downloaded config JSON files and the extracted "images" folder;
        /// bundled configs come from m_strConfigAppPath, which every merge service also receives.
        /// </summary>
        private string m_strLocalConfigsPath = null;
        private string m_strConfigAppPath = null;


        private MovieMaker.LogFactory.ITF.ILog m_logger;
        private IFileOpration m_fileOpration;

        /// <summary>
        /// Filled lazily by GetOrCreateMergeInstance. Sound and SoundReference each get their own
        /// entry, even though both create an AudioMergeService.
        /// </summary>
        private Dictionary<ResourceTypes, MergeService> mergeContainer = null;

        private ConfigTrendingEntity configTrendingEntity = null;

        public ElementsServiceImpl(string in_strLocalConfigsPath, string in_strConfigAppPath, MovieMaker.LogFactory.ITF.ILog in_logger, IFileOpration in_fileOpration)
        {
            this.m_logger = in_logger;
            this.m_fileOpration = in_fileOpration;
            
            httpService = new HttpWebService(m_logger);

            m_strLocalConfigsPath = in_strLocalConfigsPath;
            m_strConfigAppPath = in_strConfigAppPath;

            var images_dir = Path.Combine(m_strLocalConfigsPath, "images");
            if (!Directory.Exists(images_dir))
                Directory.CreateDirectory(images_dir);

            mergeContainer = new  Dictionary<ResourceTypes, MergeService>();
        }

        /// <summary>
        /// Caches the manifest encrypted with FTPUtl.DesEncrypt so that LoadOnlineVersion can reuse
        /// it when a later request returns nothing. Empty input is skipped. Write errors are logged
        /// and not rethrown.
        /// </summary>
        private void SaveOnlineVersion(string config_version_content)
        {
            if (string.IsNullOrEmpty(config_version_content))
                return;

            try
            {
                var file_path = Path.Combine(MovieMaker.Common.Utls.PathUtils.CachePath, "config_version_content.json");
                File.WriteAllText(file_path, MovieMaker.Common.Utls.FTPUtl.DesEncrypt(config_version_content), System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                m_logger.Log(MovieMaker.LogFactory.LogType.Error, "SaveOnlineVersion Error.", ex);
            }
        }

        /// <summary>
        /// Returns an empty string when the cache file is missing or cannot be read or decrypted;
        /// ResolveConfigVersion then does nothing.
        /// </summary>
        private string LoadOnlineVersion()
        {
            var file_path = Path.Combine(MovieMaker.Common.Utls.PathUtils.CachePath, "config_version_content.json");
            string result;
            if (File.Exists(file_path))
            {
                try
                {
                    result = MovieMaker.Common.Utls.FTPUtl.DesDecrypt(File.ReadAllText(file_path, System.Text.Encoding.UTF8));
                }
                catch (Exception ex)
                {
                    m_logger.Log(MovieMaker.LogFactory.LogType.Error, "LoadOnlineVersion Error.", ex);
                    result = string.Empty;
                }
            }
            else
                return string.Empty;

            return result;
        }

        /// <summary>
        /// When either argument is empty, this returns before appVersion is set, so later manifest
        /// lookups run with null.
        /// </summary>
        public async Task InitiateOnlineVersion(string url, string app_version)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(app_version))
                return;

            appVersion = app_version;

            await httpService.RequestAsync(url, 3000)
                .ContinueWith((resp) =>
                {
                    var result = resp.Result;
                    // An empty response falls back to the cached copy, which is passed on without
                    // being checked again.
                    if (string.IsNullOrEmpty(result))
                        result = LoadOnlineVersion();
                    else
                    {
                        var checker = new OnlineConfigCheckServiceImpl();
                        var checkResult = checker.CheckConfigVersion(result, appVersion);

                        // A manifest that fails the check is neither cached nor resolved, and the
                        // cached copy is not used either, so the service keeps whatever it held
                        // before.
                        if (!checkResult.IsSuccess)
                        {
                            m_logger.Log(MovieMaker.LogFactory.LogType.Info, "check config version error:" + checkResult.Message, null);
                            return;
                        }

                        SaveOnlineVersion(result);
                    }

                    ResolveConfigVersion(result);
                });
        }

        private void ResolveConfigVersion(string config_version)
        {
            if (!string.IsNullOrEmpty(config_version))
                SingletonBase<ConfigVersionService>.Instance.ResolveConfigVersion(config_version);
        }

        /// <summary>
        /// The bundled config is loaded first. repository and the service returned by
        /// DownloadOnlineResource are the same cached instance, so an online config loaded there
        /// overrides the bundled one before LoadMaterials reads it. Any exception in the online
        /// step is logged as a warning, and the bundled materials are still returned. A type with
        /// no file name returns null.
        /// </summary>
        public Tuple<List<ICategory>, List<MaterialModel>> LoadMaterials(ResourceTypes materialType)
        {
            var repository = GetOrCreateMergeInstance(materialType);
            var localConfigFile = GetResourceFilePath(m_strConfigAppPath, materialType);

            if (string.IsNullOrEmpty(localConfigFile))
                return null;

            // 首先加载本地的配置
            repository.LoadConfig(localConfigFile, false);

            try
            {
                // 下载在线的配置
                var onlineConfigService = DownloadOnlineResource(materialType)?.GetAwaiter().GetResult();
                if (onlineConfigService!=null)
                {
                    // 下载 Preview 图片
                    DownOnlineResourceThumbnail(onlineConfigService).Wait();
                }
            }
            catch (Exception ex)
            {
                m_logger.Log(MovieMaker.LogFactory.LogType.Warning, materialType +" online config :" + ex.Message + ".", null);
            }

            return repository.LoadMaterials(materialType);
        }

        public bool ResolveMaterialResource(MaterialModel materialModel, ResourceTypes materialType)
        {
            return GetOrCreateMergeInstance(materialType).ResolveMaterialResource(materialModel);
        }

        /// <summary>
        /// The download state is cleared first. It becomes true only when the config has no preview
        /// URL or the preview archive is in place, so a failed download leaves it false.
        /// </summary>
        private async Task DownOnlineResourceThumbnail(MergeService repository)
        {
            repository.SetDownloadResourceState(false);

            if (!string.IsNullOrEmpty(repository.ConfigPreviewIcons_Url))
            {
                if (await DownloadOnlinePreviewResource(repository))
                {
                    repository.SetDownloadResourceState(true);
                }
            }
            else
            {
                repository.SetDownloadResourceState(true);
            }
        }

        /// <summary>
        /// SoundReference reads the manifest entry for Sound. The method returns null when the
        /// manifest has no entry or no URL for the type. Otherwise it returns the type's merge
        /// service even when the new config fails validation; that service then holds whatever was
        /// last loaded into it.
        /// </summary>
        private async Task<MergeService> DownloadOnlineResource(ResourceTypes materialType)
        {
            var type = materialType.ToString();
            if (materialType == ResourceTypes.SoundReference)
                type = ResourceTypes.Sound.ToString();

            var configVersionEntity = SingletonBase<ConfigVersionService>.Instance.CheckUpdateEntity(Guid.Empty, string.Empty, appVersion, type);

            if (configVersionEntity == null)
            {
                m_logger.Log(MovieMaker.LogFactory.LogType.Warning, "app version:[" + appVersion + "] config type:" + type + " is null", null);
                return null;
            }

            if (string.IsNullOrWhiteSpace(configVersionEntity.Url))
            {
                m_logger.Log(MovieMaker.LogFactory.LogType.Warning, "app version:[" + appVersion + "] config type:" + type + " url is null or empty", null);
                return null;
            }

            // 开始校验配置文件是否需要更新
            var local_config_file = GetResourceFilePath(m_strLocalConfigsPath, materialType);

            // Stays true when there is no local file or when loading it produced no ConfigContent.
            // The versions are compared with System.Version inequality, not order: "1.2.0" differs
            // from "1.2" because Build is 0 against -1, so the config is downloaded again. An
            // older online version also replaces a newer local one. A version string that cannot
            // be parsed throws, and LoadMaterials catches it.
            var needReDownload = true;
            if (File.Exists(local_config_file))
            {
                // This is the same instance returned below as onlineMergeService, so when the
                // versions match, the local copy loaded here is what the caller receives.
                var localMergeService = GetOrCreateMergeInstance(materialType);
                localMergeService.LoadConfig(local_config_file, true);

                if (localMergeService.ConfigContent != null)
                {
                    var newver = new Version(configVersionEntity.Version);
                    var localver = new Version(localMergeService.ConfigContent.Version);

                    needReDownload = newver != localver;
                }
            }

            var onlineMergeService = GetOrCreateMergeInstance(materialType);

            if (needReDownload)
            {
                var element_json = httpService.RequestAsync(configVersionEntity.Url, 100000).Result;

                // 下载成功，检验一次是否成功
                var checker = new OnlineConfigCheckServiceImpl();
                // When the check fails, nothing is written to disk, and the merge service keeps
                // the local copy loaded above, if there was one.
                var result = checker.CheckConfigContent(configVersionEntity.Url, element_json, configVersionEntity.Version);

                if (!result.IsSuccess)
                {
                    m_logger.Log(MovieMaker.LogFactory.LogType.Info, "check config error:" + result.Message, null);
                    return onlineMergeService;
                }

                // 1.首先保存到本地。
                System.IO.File.WriteAllText(local_config_file, element_json, System.Text.Encoding.UTF8);

                // 加载在线的配置
                onlineMergeService.LoadConfig(local_config_file, true);
            }

            return onlineMergeService;
        }

        /// <summary>
        /// The archive is saved under the configs folder with the file name from the URL, extracted
        /// into "images", then deleted. A download is needed when the images folder is empty or
        /// when any element lacks an {ID}.png file. For example, with 3 elements and one PNG
        /// missing, the whole archive is fetched again. When nothing is missing, the method returns
        /// true without any network call.
        /// </summary>
        private async Task<bool> DownloadOnlinePreviewResource(MergeService repository)
        {
            var success = false;
            var image_file = Path.Combine(m_strLocalConfigsPath, Path.GetFileName(repository.ConfigPreviewIcons_Url));
            var image_dir = Path.Combine(m_strLocalConfigsPath, "images");

            if (!Directory.Exists(image_dir))
                Directory.CreateDirectory(image_dir);

            var isNeedToDownload = true; //  判断图片资源是否存在，如果不存在则进行下载操作

            if (Directory.GetFiles(image_dir).Length != 0)
            {
                isNeedToDownload = repository.ConfigContent.Elements.Exists(
                    t => !File.Exists(Path.Combine(image_dir, $"{t.ID}.png"))
                );
            }

            if (isNeedToDownload)
            {
                if (await httpService.RequestDownLoadAsync(repository.ConfigPreviewIcons_Url, image_file) && File.Exists(image_file))
                {
                    // 解压文件
                    CompressUtl.DeCompressDirectory(image_file, Path.Combine(m_strLocalConfigsPath, "images"));
                    File.Delete(image_file);
                    success = true;
                }
            }
            else
                success = true;

            return success;
        }


        /// <summary>
        /// Unmapped types return an empty path, which LoadMaterials treats as "no config for this
        /// type".
        /// </summary>
        private string GetResourceFilePath(string dir, ResourceTypes materialType)
        {
            var fileName = GetResourceFileName(materialType);

            return string.IsNullOrEmpty(fileName) ? string.Empty : Path.Combine(dir, fileName + ".json");
        }

        /// <summary>
        /// Types that have no case in CreateMergeService are stored as null, and callers that use
        /// the result without a null check would throw.
        /// </summary>
        private MergeService GetOrCreateMergeInstance(ResourceTypes materialType)
        {
            if (!mergeContainer.ContainsKey(materialType))
            {
                var instance = CreateMergeService(materialType);
                mergeContainer[materialType]= instance;
            }

            return mergeContainer[materialType];
        }

        private MergeService CreateMergeService(ResourceTypes materialType)
        {
            MergeService instance = null;

            switch (materialType)
            {
                case ResourceTypes.Sound:
                case ResourceTypes.SoundReference:
                    instance = new AudioMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Transition:
                    instance = new TransitionMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Filter:
                    instance = new FilterMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Text:
                    instance = new TextMergeService(m_fileOpration, m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Motion:
                    instance = new MotionMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Template:
                    instance = new TemplateMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.Animation:
                    instance = new AnimarionMergeService(m_logger, m_strConfigAppPath);
                    break;
                case ResourceTypes.VisualEffect:
                    instance = new EffectMergeService(m_logger, m_strConfigAppPath);
                    break;
            }

            return instance;
        }

        /// <summary>
        /// The same name plus ".json" is used in both the bundled and the downloaded config
        /// folders, e.g. Filter gives "effect.json" and Animation gives "elements.json".
        /// </summary>
        private string GetResourceFileName(ResourceTypes materialType)
        {
            var result = string.Empty;

            switch (materialType)
            {
                case ResourceTypes.Sound:
                case ResourceTypes.SoundReference:
                    result = "music";
                    break;
                case ResourceTypes.Transition:
                    result = "transition";
                    break;
                case ResourceTypes.Filter:
                    result = "effect";
                    break;
                case ResourceTypes.Text:
                    result = "text";
                    break;
                case ResourceTypes.Motion:
                    result = "motion";
                    break;
                case ResourceTypes.Template:
                    result = "Template";
                    break;
                case ResourceTypes.Animation:
                    result = "elements";
                    break;
                case ResourceTypes.VisualEffect:
                    result = "visual_effect";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Material types not listed here map to default(ResourceTypes), the enum's zero value.
        /// UnZip then resolves the material against that value's merge service, or skips the step
        /// through ?. when that value has none.
        /// </summary>
        private ResourceTypes GetResourceType(MaterialModel material)
        {
            switch (material._Type)
            {
                case MaterialType.Gif:
                    return ResourceTypes.Animation;
                case MaterialType.Transition:
                    return ResourceTypes.Transition;
                case MaterialType.Filter:
                    return ResourceTypes.Filter;
                case MaterialType.Word:
                    return ResourceTypes.Text;
                case MaterialType.VisualEffect:
                    return ResourceTypes.VisualEffect;
                case MaterialType.Music:
                    return ResourceTypes.Sound;
                case MaterialType.Motion:
                    return ResourceTypes.Motion;
                case MaterialType.SoundReference:
                    return ResourceTypes.SoundReference;
                default:
                    return default(ResourceTypes);
            }
        }

        /// <summary>
        /// The &amp;&amp; chain short-circuits: the hash is checked only after a successful
        /// download, and the archive is unpacked only when the hash matches. The archive goes to
        /// PathUtils.LocalConfigsPath, not to the folder passed to the constructor.
        /// </summary>
        public async Task<bool> DownLoadAsync(IWebService webService, MaterialModel material, Action<int, int> progressAction, CancellationToken token = default)
        {
            string downFile = Path.Combine(Common.Utls.PathUtils.LocalConfigsPath, Path.GetFileName(material.MaterialDownLoadUrl));

            return await webService.DownloadAsync(material.MaterialDownLoadUrl, downFile, progressAction, null, token) &&
                   ValidateCompleteByHashCode(downFile, material.FileHashCode) &&
                   UnZip(downFile, material);
        }

        /// <summary>
        /// A blank expected hash returns true without reading the file. The comparison is ordinal
        /// and case-sensitive, so the casing of MD5Utl's output must match the casing in the
        /// config.
        /// </summary>
        private bool ValidateCompleteByHashCode(string localFile, string resourceMD5)
        {
            bool result = true;
            string fileMD5 = string.Empty;

            if (!string.IsNullOrWhiteSpace(resourceMD5))
            {
                using (FileStream stream = File.Open(localFile, FileMode.Open))
                {
                    fileMD5 = MD5Utl.ComputeHash(stream);
                }
                result = fileMD5 == resourceMD5;
            }

            return result;
        }

        /// <summary>
        /// Returns false when the archive is missing. When the target folder, named after
        /// material.ID, would resolve outside LocalConfigsPath, the archive is deleted and the
        /// method returns false. Otherwise it extracts the archive, deletes it and lets the
        /// material's merge service resolve the new files.
        /// </summary>
        private bool UnZip(string downFile, MaterialModel material)
        {
            if (File.Exists(downFile))
            {
                var targetPath = Path.Combine(Common.Utls.PathUtils.LocalConfigsPath, material.ID);
                if (!IsUnderDirectory(Common.Utls.PathUtils.LocalConfigsPath, targetPath))
                {
                    File.Delete(downFile);
                    return false;
                }

                CompressUtl.DeCompressDirectory(downFile, targetPath);

                if (File.Exists(downFile))
                    File.Delete(downFile);

                var materialType = GetResourceType(material);

                GetOrCreateMergeInstance(materialType)?.ResolveMaterialResource(material);

                return true;
            }

            return false;
        }

        /// <summary>
        /// A trailing separator is added to the base, so "C:\cfg" does not accept "C:\cfg2\x". For
        /// example, "C:\cfg\..\other" resolves to "C:\other" and fails the check. A path equal to
        /// the base, such as the one produced by an empty ID, also fails because it lacks the
        /// separator. The case-insensitive comparison matches Windows path rules.
        /// </summary>
        private static bool IsUnderDirectory(string baseDir, string path)
        {
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);

            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
