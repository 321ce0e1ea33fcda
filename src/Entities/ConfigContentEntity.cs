/*
 * Defines the JSON shape of one downloaded resource config: a root with an ID, a version, a
 * preview-icon URL, a category tree and a flat element list, where categories refer to elements by
 * Guid. Newtonsoft builds the root through the constructor marked with the attribute. That
 * constructor chains to the private one, so Categories, Elements and Extra are never null before
 * deserialization fills them. A category picks its display title from the current UI language and
 * falls back to English.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MovieMaker.ElementsManager.Entities
{
    public class ConfigContentEntity
    {
        public Guid ID { get; private set; }
        public string Version { get; private set; }
        public string Preview_Icons { get; set; }



        /// <summary>
        /// ID and Version have private setters, so they can only be set here, either by Newtonsoft
        /// or by a caller that supplies both.
        /// </summary>
        [JsonConstructorAttribute]
        public ConfigContentEntity(Guid id, string version) : this()
        {
            this.ID = id;
            this.Version = version;
        }

        private ConfigContentEntity() {
            Categories = new List<ElementCategoryEntity>();
            Elements = new List<ElementEntity>();
            Extra = new Dictionary<string, object>();
        }

        /// <summary>
        /// 分类列表
        /// </summary>
        public List<ElementCategoryEntity> Categories { get; set; }
        /// <summary>
        /// 资源列表
        /// </summary>
        public List<ElementEntity> Elements { get; set; }

        public Dictionary<string, object> Extra { get; set; }
    }

    public class ElementCategoryEntity {
        public Dictionary<string, string> Titles { get; set; }
        public bool Default { get; set; }
        public int SortOrder { get; set; }

        public string Icon { get; set; }



        /// <summary>
        /// 子分类列表
        /// </summary>
        public List<ElementCategoryEntity> Children { get; set; }

        /// <summary>
        /// 元素(ID)列表
        /// </summary>
        public List<Guid> Elements { get; set; }

        /// <summary>
        /// 是否是new
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Only Elements is created here; Titles and Children stay null unless the JSON supplies
        /// them, which is why ToString reaches Titles through ?.
        /// </summary>
        public ElementCategoryEntity()
        {
            Elements = new List<Guid>();
        }

        public override string ToString()
        {
            string title = null;
            string cul_title = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            // On a dictionary, FirstOrDefault returns a default KeyValuePair whose Value is null
            // when no key matches. For example, with culture "fr" and Titles {en: "Music"}, this
            // lookup gives null and the fallback gives "Music". With no match at all, or Titles
            // null, the result is null.
            title = Titles?.FirstOrDefault(t => t.Key.Equals(cul_title, StringComparison.OrdinalIgnoreCase)).Value;
            if (string.IsNullOrWhiteSpace(title))
                title = Titles?.FirstOrDefault(t => t.Key.Equals("en", StringComparison.OrdinalIgnoreCase)).Value;

            return title;
        }
    }
}
