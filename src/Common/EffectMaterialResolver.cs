/*
 * Resolves effect materials by reading each item's XML description into an effect name and a
 * property dictionary. MaterialModelAdapter runs ProcessingElementExtra before
 * ResolveMaterialResource, and that hook merges the element's path keys into the shared keys list.
 * LoadEffectXml then turns the values of properties named in that list into full paths under the
 * XML file's folder.
 */
using MovieMaker.ElementsManager.Entities;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MovieMaker.ElementsManager.Common
{
    /// <summary>
    /// Effects need an XML file named after the item in its folder, whose "effect" element under
    /// the root carries a non-empty name.
    /// </summary>
    public class EffectMaterialResolver : AbsMaterialResolver
    {
        protected override MaterialType Type => MaterialType.Effect;
        /// <summary>
        /// Names of the properties whose values are made absolute. The list grows with every
        /// element processed and is never cleared, so keys from earlier elements also apply to
        /// later ones.
        /// </summary>
        private List<string> keys = new List<string>();
        public EffectMaterialResolver(ILog in_logger)
            : base(in_logger)
        {
            m_logger = in_logger;
        }
        protected override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            // The XML file is DisplayName.xml inside MaterialPath. With no such file the
            // dictionary is empty and the name stays empty, so the item is rejected.
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            string effect_name = string.Empty;
            var effectJson = LoadEffectXml(materialModel.SourceFileAddress, keys, ref effect_name);
            materialModel.EffectName = effect_name;
            materialModel.EffectJson = effectJson;
            materialModel.PreviewPath = materialModel.ThumImagePath;
            return !string.IsNullOrEmpty(materialModel.EffectName);
        }

        private Dictionary<string, string> LoadEffectXml(string xmlPath, List<string> keys, ref string effect_name)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (File.Exists(xmlPath))
            {
                var doc = XElement.Load(xmlPath);
                var effectEle = doc.XPathSelectElement("effect");
                if (effectEle != null)
                {
                    // Only the first effect child of the root is read.
                    effect_name = effectEle.Attribute("name").Value.Trim();
                    var items = effectEle.XPathSelectElements("property");
                    foreach (var item in items)
                    {
                        var name = item.Attribute("name");
                        if (name != null)
                        {
                            var value = item.Value.Trim();
                            if (keys != null && keys.Contains(name.Value.Trim()))
                                value = Path.Combine(new FileInfo(xmlPath).Directory.FullName, value);
                            // Dictionary.Add throws on a repeated property name.
                            dic.Add(name.Value.Trim(), value);
                        }
                    }
                }
            }
            return dic;
        }

        private const string Extra_Path_Key = "ResourcePathKey";
        /// <summary>
        /// The ResourcePathKey entry holds a JSON string array, for example ["mask","texture"];
        /// when there is no such entry this returns null.
        /// </summary>
        private string[] GetReplacePathKeys(ElementEntity element)
        {
            if (element != null && element.Extra?.Count > 0 && element.Extra.ContainsKey(Extra_Path_Key))
            {
                var keysJsonString = element.Extra[Extra_Path_Key];
                if (keysJsonString != null)
                {
                    return JsonConvert.DeserializeObject<string[]>(keysJsonString.ToString());
                }
            }
            return null;
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            var pathKeys = GetReplacePathKeys(element);
            if (pathKeys != null)
            {
                foreach (var key in pathKeys)
                {
                    // Duplicates are skipped so each key is listed once.
                    if (!keys.Contains(key)) keys.Add(key);
                }
            }
            return base.ProcessingElementExtra(element, materialModel);
        }
    }
}
