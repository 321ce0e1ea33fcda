/*
 * Combines an online and an offline ElementRepository of the same kind into one category tree and
 * one material list. A subclass constructor assigns both repository fields, and LoadConfig feeds a
 * config file to one side. LoadMaterials then unions the category trees, concatenates the
 * materials, adds a Trending child per top-level category from config_trending.json, and reorders
 * the materials to follow the tree while recounting each category. Lookups by id prefer the
 * offline side. Resource resolution, download state and the config properties use the online side
 * only.
 */
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Model.ResourceUpdateModels;

namespace MovieMaker.ElementsManager.MergeElement
{
    /// <summary>
    /// 样本归并服务
    /// 每个样本均有在线和离线之分，需要把两个样本进行归并。
    /// </summary>
    public abstract class MergeService
    {
        /// <summary>
        /// Null until a subclass constructor assigns them.
        /// </summary>
        protected ElementRepository onlineRepository;
        protected ElementRepository offlineRepository;
        /// <summary>
        /// Folder that holds config_trending.json for LoadMaterials.
        /// </summary>
        protected string configAppPath;

        public MergeService(string configAppPath)
        {
            this.configAppPath = configAppPath;
        }

        #region 方法

        /// <summary>
        /// 获取加载得到的素材信息
        /// </summary>
        /// <param name="resourceTypes">素材类型</param>
        /// <returns></returns>
        public virtual Tuple<List<ICategory>, List<MaterialModel>> LoadMaterials(ResourceTypes resourceTypes)
        {
            var categorys = LoadCategorys(resourceTypes);
            var materials = LoadElements(resourceTypes);
            var configTrendingPath = Path.Combine(configAppPath, "config_trending.json");
            foreach (var category in categorys)
            {
                // A top-level category that already has a child named exactly "Trending" gets no
                // second one.
                var trendingCategory = category.Children.FirstOrDefault(c => c.CategoryName == "Trending");
                //目前本地不支持热门资源，与服务器统一
                if (trendingCategory == null)
                {
                    // Trending entries are keyed by the repository type and by the category name
                    // with spaces removed. For example, "Sound Effects" under Audio looks up
                    // "SoundEffects".
                    var resourceName = category.CategoryName.Replace(" ", "");
                    var trending = onlineRepository.LoadTrending(configTrendingPath, onlineRepository.Type.ToString(), resourceName);
                    List<MaterialModel> trendingResource;
                    if (trending != null)
                    {
                        // The merged online-plus-offline list is passed in, so trending ids can
                        // refer to materials from either side.
                        trendingResource = onlineRepository.CopyMaterialsByIds(materials, trending.Trending.Select(t => t.ToString()));
                        if (trendingResource.Any())
                        {
                            // Created from the count before the none item is appended and placed
                            // first among the children. MaterialSortByCategory recomputes its
                            // Count later.
                            trendingCategory = new MaterialModelCategory("Trending", 0, trendingResource.Count);
                            trendingCategory.ParentCategoryName = category.CategoryName;
                            category.Children.Insert(0, trendingCategory);
                            if (trending.NoneId != null)
                            {
                                // The none entry is looked up offline first, gets SortIndex 9999
                                // and is appended after the trending items.
                                var noneElement = GetMaterialById(trending.NoneId.Value.ToString());
                                if (noneElement != null)
                                {
                                    noneElement.SortIndex = 9999;
                                    trendingResource.Add(noneElement);
                                }
                            }
                            // Retagging makes MaterialSortByCategory file these entries under the
                            // Trending child's path instead of their own category.
                            trendingResource.ForEach(c =>
                            {
                                c.Category = trendingCategory.CategoryName;
                                c.CategoryPathName = trendingCategory.PathName;
                            });
                            materials.InsertRange(0, trendingResource);
                        }
                    }
                }
            }

            return LoadMaterialComplete(categorys, materials);
        }

        /// <summary>
        /// 加载资源配置
        /// </summary>
        /// <param name="configPath">配置文件路径</param>
        /// <param name="isOnline">在线资源</param>
        public virtual void LoadConfig(string configPath, bool isOnline)
        {
            // Blank paths throw ArgumentNullException and missing files throw
            // FileNotFoundException; EffectMergeService relaxes the latter.
            if (string.IsNullOrWhiteSpace(configPath))
            {
                throw new ArgumentNullException(nameof(configPath));
            }
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException();
            }
            //已下载完成的Config文件读取方式一致，统一方式
            if (isOnline)
            {
                onlineRepository.ResolveConfig(configPath);
            }
            else
            {
                offlineRepository.ResolveConfig(configPath);
            }
        }
        public virtual void SetDownloadResourceState(bool downloadResource)
        {
            onlineRepository.SetDownloadResourceState(downloadResource);
        }
        #endregion

        #region 属性

        public string ConfigPreviewIcons_Url => onlineRepository.ConfigPreviewIcons_Url;

        public ConfigContentEntity ConfigContent => onlineRepository.ConfigContent;

        #endregion

        #region 素材,分类信息来源，需要统一占位符

        protected virtual List<ICategory> LoadCategorys(ResourceTypes materialType)
        {
            // materialType is not used; the result depends only on what each repository's config
            // produced.
            var offlineCategory = offlineRepository.MaterialCategoryAdapter();
            var onlineCategory = onlineRepository.MaterialCategoryAdapter();
            return UnionCategorys(offlineCategory, onlineCategory);
        }

        protected virtual List<MaterialModel> LoadElements(ResourceTypes materialType)
        {
            //归并样本
            var localMaterials = offlineRepository.MaterialModelAdapter();
            // Online materials come first and offline ones are appended after them. When ids
            // repeat, both copies remain in the list.
            var onlineMaterials = onlineRepository.MaterialModelAdapter();
            onlineMaterials.AddRange(localMaterials);
            return onlineMaterials;
        }

        /// <summary>
        /// 归并分类
        /// </summary>
        protected List<ICategory> UnionCategorys(List<ICategory> local_categorys, List<ICategory> online_categorys)
        {
            // Categories match by exact, case-sensitive CategoryName at every level. A matched
            // online category keeps its object and gets its Children replaced by the merged
            // children. A local-only category is appended, and its children are merged with
            // themselves, which returns them sorted by SortOrder. Example: online [A, B] and local
            // [B, C] give [A, B, C], with B holding the union of both B children.
            List<ICategory> union_categorys = new List<ICategory>();
            //以在线类别为基准
            union_categorys.AddRange(online_categorys);
            foreach (var localCategoryItem in local_categorys)
            {
                var onlineCategoryItem = online_categorys.FirstOrDefault(o => o.CategoryName == localCategoryItem.CategoryName);
                if (onlineCategoryItem == null)
                {
                    //本地特有的分类
                    onlineCategoryItem = localCategoryItem;
                    union_categorys.Add(localCategoryItem);
                }
                //并集二级结构
                onlineCategoryItem.Children = UnionCategorys(localCategoryItem.Children, onlineCategoryItem.Children);
            }
            // OrderBy is stable, so categories with equal SortOrder keep the online-first order.
            return union_categorys.OrderBy(t => t.SortOrder).ToList();
        }

        protected virtual MaterialModel GetMaterialById(string Id)
        {
            //离线信息为主，本地优先
            var materialModel = offlineRepository.GetMaterialById(Id);
            if (materialModel != null)
            {
                return materialModel;
            }
            materialModel = onlineRepository.GetMaterialById(Id);
            return materialModel;
        }
        /// <summary>
        /// 处理资源路径
        /// </summary>
        /// <param name="materialModel"></param>
        /// <returns></returns>
        public virtual bool ResolveMaterialResource(MaterialModel materialModel)
        {
            //只做在线化处理，分清在线还是离线样本请调用
            return onlineRepository.ResolveMaterialResource(materialModel);
        }

        private Tuple<List<ICategory>, List<MaterialModel>> LoadMaterialComplete(List<ICategory> categories, List<MaterialModel> materials)
        {
            //分类排序
            List<MaterialModel> materialSortList = MaterialSortByCategory(categories, materials);
            return Tuple.Create(categories, materialSortList);
        }

        protected List<MaterialModel> MaterialSortByCategory(List<ICategory> categories, List<MaterialModel> materials)
        {
            // Walks each top-level category's direct children in tree order and collects the
            // materials whose CategoryPathName equals that child's PathName. The output therefore
            // follows the tree, and a material matching no child is left out. Each child's Count
            // becomes its match count. The parent's Count sums the non-Trending children: Trending
            // 3, Pop 5 and Rock 2 give 7.
            List<MaterialModel> materialSortList = new List<MaterialModel>();
            //统一分类并排序
            foreach (var category in categories)
            {
                // Reset because the counts are accumulated below.
                category.Count = 0;
                foreach (var categoryItem in category.Children)
                {
                    var prefabricateMaterials = materials.Where(m => m.CategoryPathName == categoryItem.PathName).ToList();
                    prefabricateMaterials.ForEach(t =>
                    {
                        materialSortList.Add(t);
                    });
                    categoryItem.Count = prefabricateMaterials.Count;
                    if (categoryItem.CategoryName != "Trending")//热门不需要添加总数
                    {
                        category.Count += categoryItem.Count;
                    }
                }
            }
            return materialSortList;
        }
        #endregion
    }
}
