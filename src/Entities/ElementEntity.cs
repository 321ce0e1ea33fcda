/*
 * Models one downloadable element from a resource config: localized titles, remote file and
 * preview URLs, a package checksum and the local path the element occupies once it is installed.
 * Newtonsoft creates it by ID through the public constructor, which chains to the private one so
 * that Extra starts out empty.
 */
using MovieMaker.Models.Model.EnumType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MovieMaker.ElementsManager.Entities
{
    /// <summary>
    /// 元素类型
    /// </summary>
    public class ElementEntity
    {
        public Dictionary<string, string> Titles { get; set; }
        public Guid ID { get; private set; }
        public bool Enable { get; set; }
        public int SortOrder { get; set; }




        /// <summary>
        /// 实体路径
        /// </summary>
        public string File_Url { get; set; }

        /// <summary>
        /// 资源包校验码
        /// </summary>
        public string File_MD5 { get; set; }


        /// <summary>
        /// 最终的文件/路径
        /// </summary>
        public string Local_File { get; set; }

        /// <summary>
        /// Preview图令
        /// </summary>
        public string Preview_Url { get; set; }

        /// <summary>
        /// 是否是新元素
        /// </summary>
        public bool IsNewElement { get; set; }

        /// <summary>
        /// 扩展属性
        /// </summary>
        public Dictionary<string, object> Extra { get; set; }

        /// <summary>
        /// Effect的类型特效
        /// </summary>
        public EffectType EffectType { get; set; }

        private ElementEntity() {
            Extra = new Dictionary<string, object>();
        }

        [JsonConstructorAttribute]
        public ElementEntity(Guid id):this()
        {
            this.ID = id;
        }

        /// <summary>
        /// Becomes true as soon as Local_File holds any non-empty text; whether that path exists on
        /// disk is not checked.
        /// </summary>
        public bool IsLocalElement {
            get {
                return !string.IsNullOrEmpty(Local_File);
            }
        }

        public override string ToString() {
            String title = null;
            String cul_title = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            // Looks for the two-letter code of the current UI culture first, e.g. "de", then falls
            // back to "en". An empty or whitespace-only title also triggers the fallback. A null
            // Titles, or no match for either key, returns null.
            title = Titles?.FirstOrDefault(t => t.Key.Equals(cul_title, StringComparison.OrdinalIgnoreCase)).Value;
            if (string.IsNullOrWhiteSpace(title))
                title = Titles?.FirstOrDefault(t => t.Key.Equals("en", StringComparison.OrdinalIgnoreCase)).Value;

            return title;
        }
    }
}
