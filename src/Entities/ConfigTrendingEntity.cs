/*
 * Holds, for each material type, an ordered list of trending element IDs, a category label and an
 * optional ID that stands for "no material". The root and each entry start with empty lists, so
 * code can append to new or deserialized instances without null checks, unless the JSON sets a
 * list to null explicitly.
 */
using MovieMaker.Models;
using System;
using System.Collections.Generic;

namespace MovieMaker.ElementsManager.Entities
{
    public class ConfigTrendingEntity
    {
        public ConfigTrendingEntity()
        {
            Materials = new List<MaterialTrending>();
        }

        public List<MaterialTrending> Materials { get; set; }
    }

    /// <summary>
    /// 素材热门类型
    /// </summary>
    public class MaterialTrending
    {
        public MaterialTrending()
        {
            Trending = new List<Guid>();
        }

        public MaterialType MaterialType { get; set; }

        /// <summary>
        /// 类型：All是全部（针对全部素材有效）
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// 无素材对应的ID
        /// </summary>
        public Guid? NoneId { get; set; }

        /// <summary>
        /// 素材ID列表（排序）
        /// </summary>
        public List<Guid> Trending { get; set; }
    }
}
