/*
 * Base for repositories that turn a downloaded or bundled JSON element config into material models
 * and category trees. ResolveConfig must run first: it loads the config, sorts categories and
 * elements by SortOrder, and lets subclasses handle config-level Extra. MaterialModelAdapter then
 * walks the elements in order. It places each in a category, builds its model from the thumbnail
 * and resource paths, and passes it through the ProcessingElementExtra and ResolveMaterialResource
 * hooks that subclasses override. Bundled elements (IsLocalElement) resolve under AppPath;
 * downloaded ones resolve under LocalConfigsPath by ID.
 */
using Microsoft.Win32;
using MovieMaker.Common.Extensions;
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.ResourceUpdateModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Xml.XPath;
using ElementUtl = MovieMaker.ElementsManager.Common.ElementUtl;


namespace MovieMaker.ElementsManager
{
    public abstract class ElementRepository
    {
        public abstract MaterialType Type { get; }

        protected ILog m_logger;

        /// <summary>
        /// Null until ResolveConfig succeeds; while it is null the adapters return empty lists and
        /// GetMaterialById returns null.
        /// </summary>
        public ConfigContentEntity ConfigContent { get; private set; }

        public Guid ConfigID
        {
            get
            {
                // An empty GUID and an empty string stand in when no config is loaded.
                return ConfigContent?.ID ?? Guid.Empty;
            }
        }


        public string ConfigVersion
        {
            get
            {
                return ConfigContent?.Version ?? string.Empty;
            }
        }

        public string ConfigPreviewIcons_Url
        {
            get
            {
                return ConfigContent?.Preview_Icons;
            }
        }


        /// <summary>
        /// 资源是否完整
        /// </summary>
        private Boolean isResourceComplete = true;

        public ElementRepository(ILog in_logger)
        {
            m_logger = in_logger;
        }

        /// <summary>
        /// A blank path or a missing file throws before any state changes; a parse failure deletes
        /// the file and rethrows from DeserializationConfig.
        /// </summary>
        public void ResolveConfig(string configPath)
        {
            if (string.IsNullOrWhiteSpace(configPath))
            {
                throw new ArgumentNullException(nameof(configPath));
            }
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException();
            }
            DeserializationConfig(configPath);
            if (ConfigContent != null)
            {
                SortConfigContent(ConfigContent);
                // Config-level Extra is handed to subclasses only when it has entries.
                if (ConfigContent.Extra.Count > 0)
                {
                    ProcessingConfigExtra();
                }
            }
        }

        public MaterialTrending LoadTrending(string configPath, string materialType, string category = null)
        {
            if (string.IsNullOrWhiteSpace(configPath))
            {
                throw new ArgumentNullException(nameof(configPath));
            }
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException();
            }
            // Enum names are compared as strings. With no category, the first material of that
            // type wins; otherwise type and category must both match. Returns null when nothing
            // matches.
            return this.DeserializationConfig<ConfigTrendingEntity>(configPath).Materials
                .FirstOrDefault(m => String.IsNullOrWhiteSpace(category) ? m.MaterialType.ToString() == materialType : (m.MaterialType.ToString() == materialType && m.Category == category));
        }
        /// <summary>
        /// 从素材中根据ID列表查找并复制素材
        /// </summary>
        /// <param name="materials"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public List<MaterialModel> CopyMaterialsByIds(List<MaterialModel> materials, IEnumerable<string> ids)
        {
            // Results follow the order of ids; unknown ids are skipped and repeated ids yield
            // repeated entries.
            var materialModels = new List<MaterialModel>();
            foreach (var id in ids)
            {
                var material = materials.FirstOrDefault(m => m.ID == id);
                if (material != null)
                {
                    materialModels.Add(material.DeepCopy<MaterialModel>());
                }
            }
            return materialModels;
        }
        private void SortConfigContent(ConfigContentEntity configContent)
        {
            // List.Sort is not stable, so items with equal SortOrder may change relative order;
            // lists of zero or one item are left alone.
            if (configContent.Categories.Count > 1)
            {
                configContent.Categories.Sort(delegate (ElementCategoryEntity a, ElementCategoryEntity b)
                {
                    return a.SortOrder.CompareTo(b.SortOrder);
                });
            }
            if (configContent.Elements.Count > 1)
            {
                configContent.Elements.Sort(delegate (ElementEntity a, ElementEntity b)
                {
                    return a.SortOrder.CompareTo(b.SortOrder);
                });
            }
        }

        public virtual List<ICategory> MaterialCategoryAdapter()
        {
            List<ICategory> materialCategories = new List<ICategory>();
            // Top-level categories keep the order set by SortConfigContent; nested levels are
            // reordered in LoadCategoryChildren.
            if (ConfigContent != null && ConfigContent.Categories.Count > 0)
            {
                // A category with a blank name is dropped together with its whole subtree.
                ConfigContent.Categories.ForEach(t => {
                    var categoryModel = ConvertToCategory(t);
                    if (categoryModel != null)
                    {
                        categoryModel.Children = LoadCategoryChildren(t);
                        materialCategories.Add(categoryModel);
                    }
                });
            }
            return materialCategories;
        }

        public List<MaterialModel> MaterialModelAdapter()
        {
            var materialModels = new List<MaterialModel>();
            if (ConfigContent != null && ConfigContent.Elements.Count > 0)
            {
                ConfigContent.Elements.ForEach(t => {
                    // Disabled elements, elements in no category, elements whose thumbnail file
                    // doesn't exist and nameless elements are all skipped.
                    if (t.Enable == false)
                        return;
                    var materialModel = ResolveMaterialBase(t);

                    // ProcessingElementExtra runs first because subclasses fill fields there, such
                    // as paths and path keys, that resource resolution reads; the resolve result
                    // does not decide inclusion.
                    if (materialModel != null && ProcessingElementExtra(t, materialModel))
                    {
                        ResolveMaterialResource(materialModel);
                        materialModels.Add(materialModel);
                    }
                });
            }
            return materialModels;
        }

        public virtual MaterialModel GetMaterialById(string Id)
        {
            if (ConfigContent == null || ConfigContent.Elements.Count <= 0)
                return null;

            // This matches the GUID's default lowercase hyphenated string form. Category lookup
            // and ProcessingElementExtra are skipped, leaving Category empty.
            var element = ConfigContent.Elements.FirstOrDefault(t => t.ID.ToString() == Id);
            if (element == null)
                return null;

            MaterialModel materialModel = CreateMaterial(element, String.Empty);
            ResolveMaterialResource(materialModel);
            return materialModel;
        }

        /// <summary>
        /// 处理且验证素材资源
        /// </summary>
        /// <param name="materialModel"></param>
        /// <returns>如果不通过，则返回false</returns>
        public virtual bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return true;
        }

        /// <summary>
        /// The flag starts true and is only stored here for callers to read back through
        /// GetDownloadResourceState.
        /// </summary>
        public void SetDownloadResourceState(bool downloadResource)
        {
            this.isResourceComplete = downloadResource;
        }

        public Boolean GetDownloadResourceState()
        {
            return this.isResourceComplete;
        }

        protected virtual MaterialModel ResolveMaterialBase(ElementEntity elementEntity)
        {
            ElementCategoryEntity categoryEntity;
            string categoryPathName = "";
            // An element listed in several categories lands in the first one found, in depth-first
            // order.
            categoryEntity = GetElementCategory(ConfigContent.Categories, elementEntity.ID, out categoryPathName);

            if (categoryEntity == null)
            {
                return null;
            }

            // Category holds only the innermost name, while categoryPathName holds the dotted path
            // from the top.
            string category = categoryEntity.ToString().Trim();

            return CreateMaterial(elementEntity, category, categoryPathName);
        }

        private ElementCategoryEntity GetElementCategory(List<ElementCategoryEntity> categorys, Guid elementId, out string categoryPath)
        {
            categoryPath = "";
            if (categorys == null || categorys.Count <= 0)
            {
                return null;
            }
            ElementCategoryEntity category = null;
            foreach (var categoryItem in categorys)
            {
                // Checks the category's own element IDs before searching its children, building
                // the path on the way back up; e.g. an element in child Sub of Root gives
                // "Root.Sub".
                if (categoryItem.Elements.Contains(elementId))
                {
                    category = categoryItem;
                    categoryPath = categoryItem.ToString().Trim();
                    break;
                }
                else
                {
                    if (categoryItem.Children != null && categoryItem.Children.Any())
                    {
                        string categoryPathName = "";
                        category = GetElementCategory(categoryItem.Children, elementId, out categoryPathName);
                        if (category != null)
                        {
                            categoryPath = categoryItem.ToString().Trim() + "." + categoryPathName;
                            break;
                        }
                    }
                }
            }
            return category;
        }

        private MaterialModel CreateMaterial(ElementEntity elementEntity, String category, string categoryPathName = "")
        {
            string material_path = ParseResourcePath(elementEntity);
            string thumbimageSource = ParseImage(elementEntity);
            // The thumbnail file must exist, and a null path also fails, so an element without its
            // image on disk is left out.
            if (!File.Exists(thumbimageSource))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(categoryPathName))
            {
                categoryPathName = category;
            }

            MaterialModel materialModel = new MaterialModel(elementEntity.ID)
            {
                Category = category,
                CategoryPathName = categoryPathName,
                DisplayName = elementEntity.ToString(),
                SortIndex = elementEntity.SortOrder,
                ThumImagePath = thumbimageSource,
                IsAdded = false,
                IsAudio = false,
                _Type = Type,
                IsDownload = ElementUtl.IsDownloadOfElement(material_path),
                IsSystem = true,
                MaterialPath = material_path,
                MaterialDownLoadUrl = elementEntity.File_Url,
                IsNew = elementEntity.IsNewElement,
                IconPreviewUrl = elementEntity.Preview_Url,
                FileHashCode = elementEntity.File_MD5,
                EffectType = elementEntity.EffectType
            };
            // The download state mirrors whether ElementUtl judges the resource path as already
            // downloaded.
            materialModel.DnldState = materialModel.IsDownload ? DownloadStates.Finished : DownloadStates.Unfinished;
            // The name check comes after construction, so a blank display name still returns null.
            if (string.IsNullOrWhiteSpace(materialModel.DisplayName))
            {
                return null;
            }
            return materialModel;
        }

        protected virtual void DeserializationConfig(string configPath)
        {
            try
            {
                // Cleared first so a failed parse leaves ConfigContent null rather than keeping
                // the previous config.
                ConfigContent = null;
                using (StreamReader file = File.OpenText(configPath))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    ConfigContent = (ConfigContentEntity)serializer.Deserialize(file, typeof(ConfigContentEntity));
                }
            }
            catch (Exception ex)
            {
                // The unreadable config file is deleted before the wrapped exception is thrown, so
                // the next load cannot reuse it.
                if (File.Exists(configPath))
                {
                    File.Delete(configPath);
                }
                throw new Exception("JsonSerializer error：" + configPath, ex);
            }

        }

        /// <summary>
        /// Unlike the non-generic overload, a parse error here propagates unwrapped and the file is
        /// kept.
        /// </summary>
        protected virtual T DeserializationConfig<T>(string configPath)
        {
            T result = default(T);
            using (StreamReader file = File.OpenText(configPath))
            {
                JsonSerializer serializer = new JsonSerializer();
                result = (T)serializer.Deserialize(file, typeof(T));
            }
            return result;
        }

        protected virtual void ProcessingConfigExtra()
        {
        }

        protected virtual bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // The default hook accepts any non-null model; subclasses return false to drop an
            // element.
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
                var local_file = elementEntity.Local_File.TrimStart(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
                var data_element_directory = Path.Combine(PathUtils.AppPath, local_file);
                // Picks the first .png or .jpg in the folder, case-insensitively;
                // Directory.GetFiles gives no guaranteed order, and a missing folder throws.
                return Directory.GetFiles(data_element_directory)
                    .FirstOrDefault(t => (t.ToLower().EndsWith(".png") || t.ToLower().EndsWith(".jpg")));
            }
            // Downloaded thumbnails share one images folder and are named by element ID.
            return Path.Combine(PathUtils.LocalConfigsPath, "images", string.Format("{0}.png", elementEntity.ID));
        }

        protected string ParseResourcePath(ElementEntity elementEntity)
        {

            if (elementEntity.IsLocalElement)
            {
                // Leading separators are trimmed so Path.Combine keeps AppPath instead of treating
                // the rest as rooted.
                var local_file = elementEntity.Local_File.TrimStart(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
                return Path.Combine(PathUtils.AppPath, local_file);
            }
            // Downloaded resources live in a folder named after the element ID, e.g.
            // LocalConfigsPath\<ID>.
            return Path.Combine(PathUtils.LocalConfigsPath, string.Format("{0}", elementEntity.ID));
        }


        private List<ICategory> LoadCategoryChildren(ElementCategoryEntity parentCategory)
        {
            List<ICategory> materialCategories = new List<ICategory>();
            if (parentCategory.Children == null || parentCategory.Children.Count <= 0)
            {
                return materialCategories;
            }
            foreach (var item in parentCategory.Children)
            {
                var categoryModel = ConvertToCategory(item);
                if (categoryModel != null)
                {
                    // Children record their parent's trimmed name and are sorted by SortOrder with
                    // a stable OrderBy at every level.
                    categoryModel.ParentCategoryName = parentCategory.ToString().Trim();
                    categoryModel.Children = LoadCategoryChildren(item);
                    materialCategories.Add(categoryModel);
                }
            }
            return materialCategories.OrderBy(t => t.SortOrder).ToList();
        }

        private ICategory ConvertToCategory(ElementCategoryEntity t)
        {
            string category_name = t.ToString();
            if (string.IsNullOrWhiteSpace(category_name))
            {
                return null;
            }
            category_name = category_name.Trim();
            // Null element and child lists are replaced with empty ones, modifying the entity in
            // place; the element count covers only direct elements, not those of children.
            if (t.Elements == null)
            {
                t.Elements = new List<Guid>();
            }
            if (t.Children == null)
            {
                t.Children = new List<ElementCategoryEntity>();
            }
            var categoryModel = new MaterialModelCategory(category_name, t.Default, t.SortOrder, t.Icon, t.Elements.Count, t.IsNew)
            {
                Default = t.Default,
            };
            return categoryModel;
        }


    }
}
