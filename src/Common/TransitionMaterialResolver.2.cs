using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MovieMaker.ElementsManager.Common
{
    /// <summary>
    /// 转场素材解析
    /// </summary>
    public class TransitionMaterialResolver : AbsMaterialResolver
    {

        protected override MaterialType Type => MaterialType.AudioVideoTransition;

        public TransitionMaterialResolver(ILog in_logger) : base(in_logger)
        {
            m_logger = in_logger;
        }

        /// <summary>
        /// Returns false only when the XML settings file is missing. A file without an effect
        /// element still succeeds, with an empty name and an empty property set.
        /// </summary>
        protected override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");

            if (!File.Exists(materialModel.SourceFileAddress))
            {
                return false;
            }

            //-. 效果
            string effect_name = string.Empty;
            Dictionary<string, string> dicEffectJson = LoadTransitionXml(materialModel.SourceFileAddress, ref effect_name);

            materialModel.EffectName = effect_name;
            materialModel.EffectJson = dicEffectJson;
            // Transitions have no preview clip, so the thumbnail image is used as the preview.
            materialModel.PreviewPath = materialModel.ThumImagePath;
            return true;
        }

        /// <summary>
		/// 加载 file 类型的后加特效配置
		/// </summary>
		/// <returns></returns>
		private Dictionary<string, string> LoadTransitionXml(string xmlPath, ref string effect_name)
        {
            Dictionary<string, string> dicEffectJson = new Dictionary<string, string>();

            if (File.Exists(xmlPath))
            {
                XElement doc = XElement.Load(xmlPath);
                XElement effectEle = doc.XPathSelectElement("effect");
                if (effectEle != null)
                {
                    // If the effect element has no name attribute, this throws instead of
                    // returning false.
                    effect_name = effectEle.Attribute("name").Value.Trim();
                    IEnumerable<XElement> paraVarLst = effectEle.XPathSelectElements("property");
                    foreach (XElement item in paraVarLst)
                    {
                        XAttribute nameAtt = item.Attribute("name");
                        if (nameAtt == null)
                            continue;
                        string strValue = item.Value.Trim();
                        // Add throws on a repeated property name, unlike the text resolver, which
                        // keeps the last value.
                        dicEffectJson.Add(nameAtt.Value.Trim(), strValue);
                    }
                }
            }


            return dicEffectJson;
        }
    }
}
