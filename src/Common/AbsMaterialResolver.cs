/*
 * Turns a JSON material config into the category and display models for the material lists.
 * Subclasses supply the material type and override the hooks. InitialConfig parses the config
 * once, and both adapters then read it. For each enabled element, MaterialModelAdapter runs
 * ResolveMaterialBase, then ProcessingElementExtra, then ResolveMaterialResource, and keeps the
 * element only if all three succeed, so each hook may rely on fields set by the steps before it.
 * ParseResourcePath and ParseImage place local elements under the application folder and online
 * ones under the local configs folder.
 */
using MovieMaker.Common.Factory;
using MovieMaker.Common.Model;
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MovieMaker.ElementsManager.Common
{
    public abstract class AbsMaterialResolver
    {
        protected ILog m_logger;
        /// <summary>
        /// Stamped onto every model that ResolveMaterialBase builds, as its _Type.
        /// </summary>
        protected abstract MaterialType Type { get; }

        public AbsMaterialResolver(ILog in_logger)
        {
            m_logger = in_logger;
        }
        /// <summary>
        /// 初始化配置
        /// </summary>
        internal ConfigContentEntity InitialConfig(string configPath)
        {
            // A blank or missing path is not an error: it logs a warning and returns null, and
            // both adapters treat a null config as having nothing to show.
            if (string.IsNullOrWhiteSpace(configPath) || !File.Exists(configPath))
            {
                m_logger.Log(LogFactory.LogType.WARNING, $"config path [{configPath}] is empty or config not found!", null);
                return null;
            }
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException();
            }
            var configEntity = SerializerFactory.GetSerilizer(SerializerProviderType.JSongProvider, m_logger).DeSerialize<ConfigContentEntity>(configPath);
            // The ProcessingConfigExtra hook runs only when the config parsed and carries at least
            // one Extra entry.
            if (configEntity != null && configEntity.Extra.Count > 0)
            {
                ProcessingConfigExtra(configEntity);
            }
            return configEntity;

        }
        /// <summary>
        /// 素材分类数据转换器
        /// </summary>
        internal virtual List<ICategory> MaterialCategoryAdapter(ConfigContentEntity configContentEntity)
        {
            // Returns null rather than an empty list when there is no config or no category.
            // Categories whose ToString is blank are skipped, so the result can still be empty.
            if (configContentEntity != null && configContentEntity.Categories.Count > 0)
            {
                List<ICategory> materialCategories = new List<ICategory>(configContentEntity.Categories.Count);
                configContentEntity.Categories.ForEach(t =>
                {
                    var categoryName = t.ToString();
                    if (!string.IsNullOrWhiteSpace(categoryName))
                    {
                        // The element count passed here is the number of IDs listed in the
                        // category, whether or not those elements survive MaterialModelAdapter.
                        materialCategories.Add(new MaterialModelCategory(categoryName, t.Default, t.SortOrder, t.Icon, t.Elements.Count, t.IsNew)
                        {
                            Default = t.Default
                        });
                    }
                });
                return materialCategories;
            }
            return null;
        }
        /// <summary>
        /// 素材显示数据转换器
        /// </summary>
        internal List<MaterialModel> MaterialModelAdapter(ConfigContentEntity configContentEntity)
        {
            // Returns null when there is no config or no element, and an empty list when every
            // element was disabled or rejected.
            if (configContentEntity != null && configContentEntity.Elements.Count > 0)
            {
                List<MaterialModel> materialModels = new List<MaterialModel>(configContentEntity.Elements.Count);
                configContentEntity.Elements.ForEach(t =>
                {
                    if (t.Enable)
                    {
                        // An element's category is the first category whose Elements list contains
                        // its ID. If no category does, this is null and the base
                        // ResolveMaterialBase rejects the element.
                        var category = configContentEntity.Categories.FirstOrDefault(m => m.Elements.Contains(t.ID))?.ToString();
                        //获取素材Model基础数据信息
                        MaterialModel materialModel = ResolveMaterialBase(t, category);
                        //处理特殊的素材数据信息
                        if (materialModel != null && ProcessingElementExtra(t, materialModel) && ResolveMaterialResource(materialModel))
                        {
                            materialModels.Add(materialModel);
                        }
                    }
                });
                return materialModels;
            }
            return null;
        }

        /// <summary>
        /// Last check before a model is listed. The base accepts everything, and subclasses use it
        /// to require their media or XML file.
        /// </summary>
        protected virtual bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return true;
        }

        /// <summary>
        /// 获取素材Model基础数据信息
        /// </summary>
        protected virtual MaterialModel ResolveMaterialBase(ElementEntity elementEntity, string category)
        {
            // Rejects the element when it has no category, when its thumbnail file is missing or
            // when its display name is blank. File.Exists also returns false for a null path,
            // which ParseImage can return.
            if (string.IsNullOrWhiteSpace(category))
            {
                return null;
            }
            var resourcePath = ParseResourcePath(elementEntity);//资源本地文件夹路径
            var image = ParseImage(elementEntity);//素材图片路径
            if (!File.Exists(image))
            {
                return null;
            }
            MaterialModel materialModel = new MaterialModel(elementEntity.ID)
            {
                Category = category,
                DisplayName = elementEntity.ToString(),
                SortIndex = elementEntity.SortOrder,
                ThumImagePath = image,
                IsAdded = false,
                _Type = this.Type,
                IsDownload = ElementUtl.IsDownloadOfElement(resourcePath),
                IsSystem = true,
                MaterialPath = resourcePath,
                MaterialDownLoadUrl = elementEntity.File_Url,
                IsNew = elementEntity.IsNewElement,
                FileHashCode = elementEntity.File_MD5,
                EffectType = elementEntity.EffectType
            };
            // DnldState mirrors IsDownload, which ElementUtl computes from MaterialPath.
            materialModel.DnldState = materialModel.IsDownload
                ? Models.Model.ResourceUpdateModels.DownloadStates.Succeed
                : Models.Model.ResourceUpdateModels.DownloadStates.NotDownload;
            if (string.IsNullOrWhiteSpace(materialModel.DisplayName))
            {
                return null;
            }
            return materialModel;
        }

        /// <summary>
        /// 处理配置文件本身额外的内容
        /// </summary>
        protected virtual void ProcessingConfigExtra(ConfigContentEntity configContentEntity)
        {

        }
        /// <summary>
        /// 处理每个素材额外的内容
        /// </summary>
        protected virtual bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // The base hook rejects only a null model; overrides call it last so that this rule
            // still applies.
            if (materialModel == null)
            {
                return false;
            }
            return true;
        }

        protected virtual string ParseImage(ElementEntity elementEntity)
        {
            if (elementEntity.IsLocalElement)
            {
                // Leading separators are trimmed because Path.Combine drops AppPath when its
                // second argument is rooted; for example "/res/fx" becomes "res/fx" under AppPath.
                var path = elementEntity.Local_File.TrimStart(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                // Picks the first file in the folder ending in .png or .jpg, compared in lower
                // case, or null when there is none.
                return Directory.GetFiles(Path.Combine(PathUtils.AppPath, path)).FirstOrDefault(t => t.ToLower().EndsWith(".png") || t.ToLower().EndsWith(".jpg"));
            }
            // Online elements use the images folder under LocalConfigsPath, for example
            // images/42.png for ID 42.
            return Path.Combine(PathUtils.LocalConfigsPath, "images", $"{elementEntity.ID}.png");
        }
        protected string ParseResourcePath(ElementEntity elementEntity)
        {
            if (elementEntity.IsLocalElement)
            {
                var path = elementEntity.Local_File.TrimStart(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                return Path.Combine(PathUtils.AppPath, path);
            }
            // Online resources live in a folder named after the element ID under LocalConfigsPath.
            return Path.Combine(PathUtils.LocalConfigsPath, $"{elementEntity.ID}");
        }
    }
}
