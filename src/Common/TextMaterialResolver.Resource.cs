/*
 * Resolves a text material from its folder. It derives the video, page and XML settings paths from
 * MaterialPath and DisplayName, then reads the effect name, the optional text type and the named
 * property values from the XML. For intro and outro templates it also records the preview clip's
 * frame count, frame rate, duration and whether it has audio. ProcessingConfigExtra keeps the
 * config's "resource" folder, which ResolveMaterialResource then uses in place of each material's
 * own resource subfolder, and reads the CNSupport and ENSupport font lists before handing on to
 * the base class.
 */
using MovieMaker.Common.Factory;
using MovieMaker.Common.Model;
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.Text;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MovieMaker.ElementsManager.Common
{
    /// <summary>
    /// 文字素材解析
    /// </summary>
    public partial class TextMaterialResolver : AbsMaterialResolver
    {
        /// <summary>
        /// Null until ProcessingConfigExtra finds a "resource" entry; once set, it persists across
        /// materials and is combined under PathUtils.AppPath.
        /// </summary>
        private string _textResourcePath = null;

        /// <summary>
        /// Only used to probe the preview clip's media properties when no serialized .property file
        /// exists beside the material.
        /// </summary>
        private IFileOpration m_fileOpration;

        protected override MaterialType Type => MaterialType.Text;

        public TextMaterialResolver(ILog in_logger, IFileOpration in_fileOpration) : base(in_logger)
        {
            m_logger = in_logger;
            m_fileOpration = in_fileOpration;
        }

        /// <summary>
        /// Fills the paths, effect name, effect properties and, for intro and outro templates, the
        /// preview clip's timing. Returns false when the settings file is missing or has no effect
        /// element or effect name, or when an intro or outro template has no preview clip.
        /// </summary>
        protected override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            string textVideoPath = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".webm");

            if (string.IsNullOrEmpty(textVideoPath))
            {
                return false;
            }

            materialModel.TextVideoPath = textVideoPath;
            materialModel.PlayUrl = Path.Combine(materialModel.MaterialPath, "play.html");
            materialModel.EditUrl = Path.Combine(materialModel.MaterialPath, "edit.html");
            materialModel.FullScreenUrl = Path.Combine(materialModel.MaterialPath, "fullscreen.html");

            //-. from xml
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");

            //-. 效果
            if (!File.Exists(materialModel.SourceFileAddress))
                return false;
            // Loads the settings root; "effect" is matched as a direct child of that root, and
            // only the first match is used.
            XElement doc = XElement.Load(materialModel.SourceFileAddress);
            XElement effectEle = doc.XPathSelectElement("effect");
            if (effectEle == null)
                return false;

            XAttribute nameAttribute = effectEle.Attribute("name");
            if (nameAttribute == null)
                return false;

            materialModel.EffectName = nameAttribute.Value.Trim();

            XAttribute textTypeAttribute = effectEle.Attribute("textType");
            if (textTypeAttribute != null)
            {
                materialModel.TextType = textTypeAttribute.Value.Trim();
            }

            IEnumerable<XElement> paraVarLst = effectEle.XPathSelectElements("property");
            Dictionary<string, string> dicEffectJson = new Dictionary<string, string>();
            if (paraVarLst != null)
            {
                foreach (XElement item in paraVarLst)
                {
                    // Unnamed property elements are skipped, so they never reach EffectJson.
                    XAttribute nameAtt = item.Attribute("name");
                    if (nameAtt == null)
                        continue;
                    string strValue = item.Value.Trim();

                    // Names and values are trimmed, and a later duplicate overwrites an earlier
                    // one: two "color" properties valued "red" then "blue" leave "blue".
                    dicEffectJson[nameAtt.Value.Trim()] = strValue;
                }

            }

            materialModel.EffectJson = dicEffectJson;

            if (materialModel.TextType.Equals(TextConstant._VideoHead, StringComparison.OrdinalIgnoreCase)
              || materialModel.TextType.Equals(TextConstant._VideoTail, StringComparison.OrdinalIgnoreCase))
            {
                // For DisplayName "Intro1", the default is MaterialPath/resource/Intro1.webm; with
                // a configured resource "res/text" it becomes AppPath/res/text/Intro1.webm.
                string previewPath = Path.Combine(materialModel.MaterialPath, "resource", materialModel.DisplayName + ".webm");

                if (!string.IsNullOrWhiteSpace(_textResourcePath))
                {
                    previewPath = Path.Combine(PathUtils.AppPath, _textResourcePath, materialModel.DisplayName + ".webm");
                }

                if (!File.Exists(previewPath))
                {
                    return false;
                }

                string propertyPath = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".property");
                PropertiesInfo propertiesInfo = null;
                // A .property file beside the material is preferred, so its stored values win over
                // probing the clip.
                if (File.Exists(propertyPath))
                {
                    ISerializer serializer = SerializerFactory.GetSerilizer(SerializerProviderType.MDProvider, m_logger);
                    propertiesInfo = serializer.DeSerialize<PropertiesInfo>(propertyPath);
                }
                else
                {
                    propertiesInfo = m_fileOpration.GetProperties(previewPath, "");
                }

                materialModel.FpsLength = propertiesInfo.Video.Length;
                materialModel.Fps = propertiesInfo.Video.FrameRate;
                materialModel.Duration = propertiesInfo.Video.Time;
                materialModel.PreviewPath = previewPath;
                // Marks audio presence with a non-empty marker rather than a path: "NoEmpty" when
                // the clip's properties include audio, otherwise empty.
                materialModel.BarFile = propertiesInfo.Audio != null ? "NoEmpty" : string.Empty;
            }

            return true;
        }

        protected override void ProcessingConfigExtra(ConfigContentEntity configContentEntity)
        {
            // The key match ignores case; when no key matches, FirstOrDefault yields a pair with a
            // null Value, so any previously stored path is kept.
            KeyValuePair<string, Object> kv = configContentEntity.Extra.FirstOrDefault(t => t.Key.Equals("resource", StringComparison.OrdinalIgnoreCase));

            if (kv.Value != null)
            {
                _textResourcePath = kv.Value.ToString();
            }

            // The font lists are JSON string arrays; anything else gives null, which
            // ProcessingFontFamily treats as empty.
            CNFontFamilys = (configContentEntity.Extra["CNSupport"] as JArray)?.ToObject<string[]>();
            ENFontFamilys = (configContentEntity.Extra["ENSupport"] as JArray)?.ToObject<string[]>();

            // Runs after the fields above are set, so the base processing sees the updated font
            // lists and resource path.
            base.ProcessingConfigExtra(configContentEntity);
        }
    }
}
