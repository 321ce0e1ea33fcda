/*
 * Resolves motion materials by reading DisplayName.xml in MaterialPath into an effect name and a
 * property dictionary. An item is kept only when that file exists and its root has an effect child
 * with a name attribute.
 */
using MovieMaker.ElementsManager.Entities;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MovieMaker.ElementsManager.Common
{
    public class MotionMaterialResolver : AbsMaterialResolver
    {
        protected override MaterialType Type => MaterialType.Motion;

        public MotionMaterialResolver(ILog in_logger)
            : base(in_logger)
        {
            m_logger = in_logger;
        }

        protected override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            if (File.Exists(materialModel.SourceFileAddress))
            {
                // XElement.Load throws on malformed XML, which ends the whole resolve in the data
                // set's catch.
                var doc = XElement.Load(materialModel.SourceFileAddress);
                var effectEle = doc.XPathSelectElement("effect");
                if (effectEle == null)
                {
                    return false;
                }
                var attribute = effectEle.Attribute("name");
                if (attribute == null)
                {
                    return false;
                }
                // The name is trimmed but may be empty; an empty name is still accepted here.
                materialModel.EffectName = attribute.Value.Trim();
                var elements = effectEle.XPathSelectElements("property");
                Dictionary<string, string> dic = new Dictionary<string, string>();
                if (elements != null)
                {
                    foreach (var element in elements)
                    {
                        var name = element.Attribute("name");
                        if (name != null)
                        {
                            // Properties without a name are skipped, and a repeated name keeps its
                            // last value.
                            dic[name.Value.Trim()] = element.Value.Trim();
                        }
                    }
                }
                materialModel.EffectJson = dic;
                return true;
            }
            return false;
        }
    }
}
