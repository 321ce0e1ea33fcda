/*
 * Resolves a motion material by reading its XML description into the model: the effect name and a
 * name-to-value map of its properties. ResolveMaterialResource reports false when the XML file,
 * its effect element or that element's name attribute is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using MovieMaker.Models;
using MovieMaker.LogFactory.Factory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.ElementsManager.Entities;

namespace MovieMaker.ElementsManager
{
    /// <summary>
    /// 素材动态效果资源管理器
    /// </summary>
    [Obsolete("请使用 MovieMaker.ElementsManager.Repositories.MotionMaterialRepository")]
    public class MotionElementRepository : ElementRepository
    {
        public MotionElementRepository(ILog in_logger)
            : base(in_logger)
        {
        }
        public override MaterialType Type => MaterialType.Motion;
        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            // Set before the existence check, so the model keeps this path even when the method
            // returns false.
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            if (!File.Exists(materialModel.SourceFileAddress))
            {
                return false;
            }
            XElement doc = XElement.Load(materialModel.SourceFileAddress);
            // Looks for an effect element directly under the root. For example, <root><effect
            // name="zoom"><property name="scale"> 1.2 </property></effect></root> yields
            // EffectName "zoom" and EffectJson {scale: "1.2"}.
            var effectEle = doc.XPathSelectElement("effect");
            if (effectEle == null)
            {
                return false;
            }
            XAttribute e_name = effectEle.Attribute("name");
            if (e_name == null)
            {
                return false;
            }
            materialModel.EffectName = e_name.Value.Trim();
            IEnumerable<XElement> properties = effectEle.XPathSelectElements("property");
            Dictionary<string, string> effectJson = new Dictionary<string, string>();
            if (properties != null)
            {
                foreach (XElement property in properties)
                {
                    // Properties without a name attribute are skipped; a repeated name keeps its
                    // last value.
                    XAttribute attr_name = property.Attribute("name");
                    if (attr_name != null)
                    {
                        effectJson[attr_name.Value.Trim()] = property.Value.Trim();
                    }
                }
            }
            materialModel.EffectJson = effectJson;
            return true;
        }
    }
}
