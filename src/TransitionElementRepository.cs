/*
 * Resolves a transition material from its XML description into an effect name, a transition type
 * and a property map. Selected properties in that map are turned into absolute paths beside the
 * XML file. Their names come from a JSON string array under the element's ResourcePathKey extra.
 * ProcessingElementExtra stores them in the keys field and ResolveMaterialResource reads it, so
 * each resolution uses the keys from the most recent ProcessingElementExtra call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using MovieMaker.Models;
using MovieMaker.LogFactory.Factory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.ElementsManager.Entities;
using Newtonsoft.Json;

namespace MovieMaker.ElementsManager
{
    /// <summary>
    /// 转场资源管理器
    /// </summary>
    [Obsolete("请使用 MovieMaker.ElementsManager.Repositories.TransitionMaterialRepository")]
    public class TransitionElementRepository : ElementRepository
    {
        private const string Extra_Path_Key = "ResourcePathKey";
        public override MaterialType Type => MaterialType.Transition;

        /// <summary>
        /// Shared by ProcessingElementExtra and ResolveMaterialResource; cleared and refilled on
        /// every ProcessingElementExtra call.
        /// </summary>
        private List<string> keys = new List<string>();

        public TransitionElementRepository(ILog in_logger)
            : base(in_logger)
        {
        }

        #region 方法

        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            if (!File.Exists(materialModel.SourceFileAddress))
            {
                return false;
            }
            string effectName = string.Empty;
            // Default type used when the XML has no effect element or the effect has no type
            // attribute.
            string transType = "transition";
            Dictionary<string, string> effJson = LoadTransitionXml(materialModel.SourceFileAddress, keys, ref effectName, ref transType);
            materialModel.TransitionType = transType;
            materialModel.EffectName = effectName;
            materialModel.EffectJson = effJson;
            // The preview is the thumbnail image rather than a media file.
            materialModel.PreviewPath = materialModel.ThumImagePath;
            return true;
        }

        /// <summary>
        /// Returns an empty map when the file is missing or has no effect element under the root.
        /// effect_name and transition_type change only when the matching attribute exists.
        /// </summary>
        private Dictionary<string, string> LoadTransitionXml(string xmlPath, List<string> keys, ref string effect_name, ref string transition_type)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            if (File.Exists(xmlPath))
            {
                XElement doc = XElement.Load(xmlPath);
                var effectEle = doc.XPathSelectElement("effect");
                if (effectEle != null)
                {
                    effect_name = effectEle.Attribute("name")?.Value.Trim() ?? effect_name;
                    transition_type = effectEle.Attribute("type")?.Value.Trim() ?? transition_type;
                    foreach (var property in effectEle.XPathSelectElements("property"))
                    {
                        XAttribute attr_name = property.Attribute("name");
                        if (attr_name != null)
                        {
                            string value = property.Value.Trim();
                            // Values of listed properties are rebased on the XML file's folder.
                            // For example, key "mask" with value "a.png" in C:\m\x.xml becomes
                            // C:\m\a.png, while Path.Combine keeps a rooted value as it is.
                            if (keys != null && keys.Contains(attr_name.Value.Trim()))
                            {
                                value = Path.Combine(new FileInfo(xmlPath).Directory.FullName, value);
                            }
                            // A repeated property name keeps the last value.
                            res[attr_name.Value.Trim()] = value;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// 获取关键的路径
        /// </summary>
        private string[] GetReplacePathKeys(ElementEntity element)
        {
            // Returns null when the element, its extras or the key is missing, or when the value
            // is null. A value that is not a JSON string array makes JsonConvert throw.
            if (element != null && element.Extra?.Count > 0 && element.Extra.ContainsKey(Extra_Path_Key))
            {
                var tempValue = element.Extra[Extra_Path_Key];
                if (tempValue != null)
                {
                    return JsonConvert.DeserializeObject<string[]>(tempValue.ToString());
                }
            }
            return null;
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            var replacePathKeys = GetReplacePathKeys(element);
            keys.Clear();
            if (replacePathKeys != null)
            {
                foreach (var item in replacePathKeys)
                {
                    // Duplicate names in the JSON array are dropped.
                    if (!keys.Contains(item))
                    {
                        keys.Add(item);
                    }
                }
            }
            // The base processing still runs after the keys are stored.
            return base.ProcessingElementExtra(element, materialModel);
        }
        #endregion
    }
}
