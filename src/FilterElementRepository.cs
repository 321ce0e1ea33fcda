/*
 * Builds filter materials from an XML effect file named after each material.
 * ProcessingElementExtra merges each element's ResourcePathKey names into a list kept for the
 * instance. ResolveMaterialResource loads the XML and prefixes the XML's folder onto the values of
 * any listed property. A material resolves only when the XML yields a non-empty effect name.
 */
using MovieMaker.ElementsManager.Entities;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MovieMaker.ElementsManager
{
    [Obsolete("请使用 MovieMaker.ElementsManager.Repositories.EffectMaterialRepository")]
    public class FilterElementRepository : ElementRepository
    {
        private const string Extra_Path_Key = "ResourcePathKey";
        public override MaterialType Type { get { return MaterialType.Filter; } }

        /// <summary>
        /// Shared across elements and never cleared, so keys from earlier elements also apply to
        /// later XML files.
        /// </summary>
        private List<string> keys = new List<string>();

        public FilterElementRepository(ILog in_logger) : base(in_logger)
        {
        }

        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, $"{materialModel.DisplayName}.xml");
            string effect_name = string.Empty;
            var effect_json = LoadEffectXml(materialModel.SourceFileAddress, keys, ref effect_name);
            materialModel.EffectName = effect_name;
            materialModel.EffectJson = effect_json;
            materialModel.PreviewPath = materialModel.ThumImagePath;
            // A missing XML file leaves the name empty, so this returns false.
            return (!string.IsNullOrEmpty(materialModel.EffectName));
        }

        private Dictionary<string, string> LoadEffectXml(string xmlPath, List<string> keys, ref string effect_name)
        {
            var effect_json = new Dictionary<string, string>();
            if (File.Exists(xmlPath))
            {
                var element = XElement.Load(xmlPath).XPathSelectElement("effect");
                if (element != null)
                {
                    // A missing name attribute on the effect element throws.
                    effect_name = element.Attribute("name").Value.Trim();
                    var list = element.XPathSelectElements("property");
                    foreach (var item in list)
                    {
                        var attribute = item.Attribute("name");

                        if (attribute != null)
                        {
                            string attribute_value = item.Value.Trim();
                            // Every listed property is rebased onto the XML folder whatever its
                            // value; an empty value becomes the folder path itself.
                            if (keys != null && keys.Contains(attribute.Value.Trim()))
                            {
                                attribute_value = Path.Combine(new FileInfo(xmlPath).Directory.FullName, attribute_value);
                            }

                            // Duplicate property names make Dictionary.Add throw.
                            effect_json.Add(attribute.Value.Trim(), attribute_value);
                        }


                    }
                }
            }
            return effect_json;
        }

        private string[] GetReplacePathKeys(ElementEntity element)
        {
            if (element?.Extra?.Count > 0 && element.Extra.ContainsKey(Extra_Path_Key))
            {
                var value = element.Extra[Extra_Path_Key];
                if (value != null)
                {
                    // Expects a JSON string array; malformed JSON throws from JsonConvert.
                    return JsonConvert.DeserializeObject<string[]>(value.ToString());
                }
            }
            return null;
        }


        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            string[] path_keys = GetReplacePathKeys(element);
            if (path_keys != null)
            {
                foreach (var item in path_keys)
                {
                    if (!keys.Contains(item))
                    {
                        keys.Add(item);
                    }
                }
            }
            // Accepts the element unless the base rejects a null model.
            return base.ProcessingElementExtra(element, materialModel);
        }

    }
}
