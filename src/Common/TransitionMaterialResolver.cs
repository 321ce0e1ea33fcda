/*
 * Resolves transitions from DisplayName.xml in MaterialPath. An item is kept only when that file
 * exists and its root has an effect child with a name attribute, whose trimmed value becomes
 * EffectName.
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
    public class TransitionMaterialResolver : AbsMaterialResolver
    {
        protected override MaterialType Type => MaterialType.Transition;

        public TransitionMaterialResolver(ILog in_logger)
            : base(in_logger)
        {
            m_logger = in_logger;
        }

        protected override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            // SourceFileAddress is assigned before the existence check, so a rejected model still
            // carries it.
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");
            if (File.Exists(materialModel.SourceFileAddress))
            {
                // XElement.Load throws on malformed XML, which the data set's catch turns into a
                // null list.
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
                            // Named properties become dictionary entries with trimmed values. A
                            // repeated name keeps its last value, and unnamed properties are
                            // skipped.
                            dic[name.Value.Trim()] = element.Value.Trim();
                        }
                    }
                }
                materialModel.EffectJson = dic;
                // The thumbnail doubles as the preview image.
                materialModel.PreviewPath = materialModel.ThumImagePath;
                return true;
            }
            return false;
        }
    }
}
