/*
 * Builds the category and material lists for each material kind by pairing a resolver with two
 * parsed configs, one read from the app's config folder and one from the local configs folder.
 * Each concrete data set creates its resolver first, then loads both configs through it, then
 * calls InitialDataSet, which makes sure the images folder for online thumbnails exists. The
 * resolve methods put local results before cloud results with no de-duplication, and turn any
 * exception into a logged error and a null return. InitiateOnlineVersion separately starts a
 * request for config version information without waiting for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MovieMaker.Common.Base;
using MovieMaker.Common.Utls;
using MovieMaker.Common.WebService;
using MovieMaker.ElementsManager.Common;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;

namespace MovieMaker.ElementsManager.DataSet
{
    /// <summary>
    /// Subclasses supply the three abstract members. The base only reads them, so they must be
    /// ready before either resolve method is called.
    /// </summary>
    public abstract class AbsMaterialDataSet
    {
        /// <summary>
        /// Set by InitiateOnlineVersion from its app_version argument.
        /// </summary>
        private string appVersion;
        protected ILog m_logger;
        #region 属性
        /// <summary>
        /// 资源解析
        /// </summary>
        protected abstract AbsMaterialResolver MaterialResolver { get; }
        /// <summary>
        /// 本地配置内容
        /// </summary>
        protected abstract ConfigContentEntity LocalConfigEntity { get; }
        /// <summary>
        /// 在线缓存配置
        /// </summary>
        protected abstract ConfigContentEntity OnLineCacheConfigEntity { get; }
        #endregion
        public AbsMaterialDataSet(ILog in_logger)
        {
            m_logger = in_logger;
        }

        internal virtual void InitialDataSet()
        {
            // ParseImage looks in this images folder under LocalConfigsPath for online thumbnails.
            // CreateDirectory also creates any missing parent folders.
            string localConfigImagesPath = Path.Combine(PathUtils.LocalConfigsPath, "images");
            if (!Directory.Exists(localConfigImagesPath))
            {
                Directory.CreateDirectory(localConfigImagesPath);
            }
        }

        /// <summary>
        /// 解析素材分类对象
        /// </summary>
        internal virtual List<ICategory> ResolveMaterialCategories()
        {
            try
            {
                // Local categories precede cloud ones, and a category present in both configs
                // appears twice.
                List<ICategory> list = new List<ICategory>();
                // A null config, or one without categories, makes the adapter return null, which
                // is skipped here.
                List<ICategory> local = MaterialResolver.MaterialCategoryAdapter(LocalConfigEntity);
                if (local != null && local.Count > 0)
                {
                    list.AddRange(local);
                }
                List<ICategory> cloud = MaterialResolver.MaterialCategoryAdapter(OnLineCacheConfigEntity);
                if (cloud != null && cloud.Count > 0)
                {
                    list.AddRange(cloud);
                }
                return list;
            }
            catch (Exception ex)
            {
                m_logger.Log(LogFactory.LogType.ERROR, "resolve material category failed.", ex);
                // Null, not an empty list, signals failure, so callers can tell it apart from a
                // config with nothing to show.
                return null;
            }
        }
        /// <summary>
        /// 解析素材数据对象
        /// </summary>
        internal virtual List<MaterialModel> ResolveMaterialModel()
        {
            try
            {
                // Any exception from the resolver, such as a missing local folder or bad XML,
                // aborts both halves, and nothing resolved so far is returned.
                List<MaterialModel> list = new List<MaterialModel>();

                List<MaterialModel> local = MaterialResolver.MaterialModelAdapter(LocalConfigEntity);
                if (local != null && local.Count > 0)
                {
                    list.AddRange(local);
                }
                List<MaterialModel> cloud = MaterialResolver.MaterialModelAdapter(OnLineCacheConfigEntity);
                if (cloud != null && cloud.Count > 0)
                {
                    list.AddRange(cloud);
                }
                return list;
            }
            catch (Exception ex)
            {
                m_logger.Log(LogFactory.LogType.ERROR, "resolve material Model failed.", ex);
                return null;
            }
        }

        /// <summary>
        /// 从配置服务网站获取在线版本信息
        /// </summary>
        protected virtual void InitiateOnlineVersion(string url, string app_version)
        {
            // If either argument is empty, appVersion is left unchanged and no request is sent.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(app_version))
            {
                return;
            }
            appVersion = app_version;
            HttpWebService httpWebService = new HttpWebService(m_logger);
            // The method returns as soon as the request starts. The continuation runs when the
            // request finishes and passes only a non-empty response to the shared
            // ConfigVersionService instance.
            httpWebService.RequestAsync(url, 3000).ContinueWith(t =>
            {
                var result = t.Result;
                if (!string.IsNullOrEmpty(result))
                {
                    SingletonBase<ConfigVersionService>.Instance.ResolveConfigVersion(result);
                }
            });
        }
    }

    /// <summary>
    /// Effect materials: effect.json from ConfigAppPath feeds LocalConfigEntity and the copy in
    /// LocalConfigsPath feeds OnLineCacheConfigEntity. Either may be null when its file is missing.
    /// </summary>
    public class EffectMaterialDataSet : AbsMaterialDataSet
    {
        private AbsMaterialResolver materialResolver;
        private ConfigContentEntity localConfigEntity;
        private ConfigContentEntity onLineCacheConfigEntity;

        public EffectMaterialDataSet(ILog in_logger)
            : base(in_logger)
        {
            // The resolver must be assigned first, because the MaterialResolver property used on
            // the next lines returns this field.
            materialResolver = new EffectMaterialResolver(in_logger);
            localConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.ConfigAppPath, "effect.json"));
            onLineCacheConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.LocalConfigsPath, "effect.json"));
            InitialDataSet();
        }

        /// <summary>
        /// These overrides only expose the fields set in the constructor, so each call returns the
        /// same resolver and configs.
        /// </summary>
        protected override AbsMaterialResolver MaterialResolver => materialResolver;

        protected override ConfigContentEntity LocalConfigEntity => localConfigEntity;

        protected override ConfigContentEntity OnLineCacheConfigEntity => onLineCacheConfigEntity;
    }

    /// <summary>
    /// User elements, read from elements.json in both folders and resolved by
    /// ElementMaterialResolver.
    /// </summary>
    public class ElementMaterialDataSet : AbsMaterialDataSet
    {
        private AbsMaterialResolver materialResolver;

        private ConfigContentEntity localConfigEntity;
        private ConfigContentEntity onLineCacheConfigEntity;

        public ElementMaterialDataSet(ILog in_logger)
            : base(in_logger)
        {
            // Same order as the other data sets: resolver, local config, cached config, then
            // InitialDataSet.
            materialResolver = new ElementMaterialResolver(in_logger);
            localConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.ConfigAppPath, "elements.json"));
            onLineCacheConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.LocalConfigsPath, "elements.json"));
            InitialDataSet();
        }

        protected override AbsMaterialResolver MaterialResolver => materialResolver;

        protected override ConfigContentEntity LocalConfigEntity => localConfigEntity;

        protected override ConfigContentEntity OnLineCacheConfigEntity => onLineCacheConfigEntity;
    }

    /// <summary>
    /// Music tracks, read from music.json in both folders. MediaMaterialResolver drops any track
    /// whose audio file is not on disk.
    /// </summary>
    public class MediaMaterialDataSet : AbsMaterialDataSet
    {
        private AbsMaterialResolver materialResolver;
        private ConfigContentEntity localConfigEntity;
        private ConfigContentEntity onLineCacheConfigEntity;
        public MediaMaterialDataSet(ILog in_logger)
            : base(in_logger)
        {
            materialResolver = new MediaMaterialResolver(in_logger);
            localConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.ConfigAppPath, "music.json"));
            onLineCacheConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.LocalConfigsPath, "music.json"));
            InitialDataSet();
        }

        protected override AbsMaterialResolver MaterialResolver => materialResolver;

        protected override ConfigContentEntity LocalConfigEntity => localConfigEntity;

        protected override ConfigContentEntity OnLineCacheConfigEntity => onLineCacheConfigEntity;
    }

    /// <summary>
    /// Motion materials, read from motion.json in both folders; each one needs its XML description
    /// to be listed.
    /// </summary>
    public class MotionMaterialDataSet : AbsMaterialDataSet
    {
        private AbsMaterialResolver materialResolver;
        private ConfigContentEntity localConfigEntity;
        private ConfigContentEntity onLineCacheConfigEntity;
        public MotionMaterialDataSet(ILog in_logger)
            : base(in_logger)
        {
            materialResolver = new MotionMaterialResolver(in_logger);
            localConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.ConfigAppPath, "motion.json"));
            onLineCacheConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.LocalConfigsPath, "motion.json"));
            InitialDataSet();
        }

        protected override AbsMaterialResolver MaterialResolver => materialResolver;

        protected override ConfigContentEntity LocalConfigEntity => localConfigEntity;

        protected override ConfigContentEntity OnLineCacheConfigEntity => onLineCacheConfigEntity;
    }

    /// <summary>
    /// Text templates, read from text.json in both folders. The file helper is passed on to the
    /// TextMaterialResolver constructor.
    /// </summary>
    public class TextMaterialDataSet : AbsMaterialDataSet
    {
        private AbsMaterialResolver materialResolver;
        private ConfigContentEntity localConfigEntity;
        private ConfigContentEntity onLineCacheConfigEntity;
        public TextMaterialDataSet(ILog in_logger, IFileOpration in_fileOpration)
            : base(in_logger)
        {
            materialResolver = new TextMaterialResolver(in_logger, in_fileOpration);
            localConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.ConfigAppPath, "text.json"));
            onLineCacheConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.LocalConfigsPath, "text.json"));
            InitialDataSet();
        }

        protected override AbsMaterialResolver MaterialResolver => materialResolver;

        protected override ConfigContentEntity LocalConfigEntity => localConfigEntity;

        protected override ConfigContentEntity OnLineCacheConfigEntity => onLineCacheConfigEntity;
    }

    /// <summary>
    /// Transitions, read from transition.json in both folders; each one needs its XML description
    /// to be listed.
    /// </summary>
    public class TransitionMaterialDataSet : AbsMaterialDataSet
    {
        private AbsMaterialResolver materialResolver;
        private ConfigContentEntity localConfigEntity;
        private ConfigContentEntity onLineCacheConfigEntity;
        public TransitionMaterialDataSet(ILog in_logger)
            : base(in_logger)
        {
            materialResolver = new TransitionMaterialResolver(in_logger);
            localConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.ConfigAppPath, "transition.json"));
            onLineCacheConfigEntity = MaterialResolver.InitialConfig(Path.Combine(PathUtils.LocalConfigsPath, "transition.json"));
            InitialDataSet();
        }

        protected override AbsMaterialResolver MaterialResolver => materialResolver;

        protected override ConfigContentEntity LocalConfigEntity => localConfigEntity;

        protected override ConfigContentEntity OnLineCacheConfigEntity => onLineCacheConfigEntity;
    }
}
