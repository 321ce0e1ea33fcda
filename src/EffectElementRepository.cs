/*
 * Builds effect materials whose parameters live in an XML file beside each element's resources.
 * While elements are processed, ProcessingElementExtra reads the effect type and duration from
 * Extra. It also merges each element's resource path keys into a list shared by the instance.
 * ResolveMaterialResource then loads <DisplayName>.xml into a name-to-value map, turning the
 * values of listed path properties into absolute paths. Keys gathered from earlier elements stay
 * in effect for later ones.
 */
using MovieMaker.ElementsManager.Entities;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Model.EnumType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MovieMaker.ElementsManager
{
    public class EffectElementRepository : ElementRepository
    {
        private const string Extra_Path_VideoEffectType = "EffectType";
        private const string Extra_Path_DurationKey = "Duration";
        private const string Extra_Path_ResourcePathKey = "ResourcePathKey";




        public override MaterialType Type { get { return MaterialType.Effect; } }

        /// <summary>
        /// This list grows across elements and is never cleared, so LoadEffectXml sees the union of
        /// keys from every element processed so far.
        /// </summary>
        private List<string> keys = new List<string>();
        public EffectElementRepository(ILog in_logger) : base(in_logger)
        {
        }

        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return LoadEffect(materialModel);
        }

        private bool LoadEffect(MaterialModel materialModel)
        {
            // SourceFileAddress is set even when the XML is missing; the method then returns false
            // and the map stays empty.
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, $"{materialModel.DisplayName}.xml");
            string effect_name = string.Empty;
            var effect_json = LoadEffectXml(materialModel.SourceFileAddress, keys, ref effect_name);
            materialModel.EffectName = effect_name;
            materialModel.EffectJson = effect_json;
            materialModel.PreviewPath = materialModel.ThumImagePath;
            return File.Exists(materialModel.SourceFileAddress);
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // Reset here so an element without Extra still ends up with a defined type.
            materialModel.VideoEffectType = VideoEffectType.Unknown;
            LoadVideoEffectExtra(element, materialModel);
            List<string> path_keys = GetPathKeys(element);
            if (path_keys != null && path_keys.Any())
            {
                foreach (var item in path_keys)
                {
                    if (!keys.Contains(item))
                    {
                        keys.Add(item);
                    }
                }
            }
            return true;
        }


        private Dictionary<string, string> LoadEffectXml(string xmlPath, List<string> keys, ref string effect_name)
        {
            var effect_json = new Dictionary<string, string>();
            if (File.Exists(xmlPath))
            {
                var element = XElement.Load(xmlPath).XPathSelectElement("effect");
                if (element != null)
                {
                    // The XML root must have an effect child, and its name attribute is required
                    // here.
                    effect_name = element.Attribute("name").Value.Trim();
                    var list = element.XPathSelectElements("property");
                    foreach (var item in list)
                    {
                        var attribute = item.Attribute("name");

                        if (attribute != null)
                        {
                            string attribute_name = attribute.Value.Trim();
                            string attribute_value = item.Value.Trim();

                            if (keys != null && keys.Contains(attribute_name) && !string.IsNullOrWhiteSpace(attribute_value))
                            {
                                // && binds tighter than ||, so resource and parameterjson are made
                                // absolute, while imagepath is made absolute only when its value
                                // doesn't start with ResCache; e.g. "a.png" becomes <xml
                                // folder>\a.png.
                                if (attribute_name == "resource" || attribute_name == "imagepath" && attribute_value.IndexOf("ResCache") != 0 || attribute_name == "parameterjson")
                                {
                                    attribute_value = Path.Combine(new FileInfo(xmlPath).Directory.FullName, attribute_value);
                                }
                            }

                            // A repeated property name makes Dictionary.Add throw.
                            effect_json.Add(attribute.Value.Trim(), attribute_value);
                        }


                    }
                }
            }
            return effect_json;
        }

        private void LoadVideoEffectExtra(ElementEntity element, MaterialModel materialModel)
        {
            // A null or empty Extra leaves the type Unknown.
            if (!(element?.Extra?.Count > 0))
            {
                return;
            }

            materialModel.VideoEffectType = VideoEffectType.Unknown;
            if (element.Extra.TryGetValue(Extra_Path_VideoEffectType, out object value_VideoEffectType))
            {
                // Enum.TryParse accepts a member name or a numeric string; anything else keeps
                // Unknown.
                if (Enum.TryParse(value_VideoEffectType.ToString(), out VideoEffectType effect_type))
                {
                    materialModel.VideoEffectType = effect_type;
                }
            }
            if (materialModel.VideoEffectType == VideoEffectType.Unknown)
            {
                return;
            }

            // Duration is read only for a recognized effect type.
            if (element.Extra.ContainsKey(Extra_Path_DurationKey))
            {
                materialModel.Duration = element.Extra[Extra_Path_DurationKey]?.ToString();
            }
        }


        private List<string> GetPathKeys(ElementEntity element)
        {
            if (element?.Extra?.Count > 0 && element.Extra.ContainsKey(Extra_Path_ResourcePathKey))
            {
                var value = element.Extra[Extra_Path_ResourcePathKey];
                if (value != null)
                {
                    // The value is expected to be a JSON array of property names, such as
                    // ["resource","imagepath"].
                    return JsonConvert.DeserializeObject<List<string>>(value.ToString());
                }
            }
            return null;
        }

    }
}
