/*
 * Resolves a text material into playable resources: a .webm preview, HTML pages for play, edit and
 * full screen, and an XML description with the effect name, an optional text type and a property
 * map. For video-head and video-tail text types it also finds a resource video. It fills frame
 * count, frame rate, duration and an audio flag from a .property file or, if there is none, from
 * the file-operation helper. ProcessingConfigExtra stores an optional resource folder that later
 * resolutions use, so that config must be processed before the materials it should affect.
 */
using MovieMaker.Common.Base;
using MovieMaker.Common.Factory;
using MovieMaker.Common.Model;
using MovieMaker.Common.Utls;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.Models;
using MovieMaker.Models.Model;
using MovieMaker.Models.Model.Text;
using MovieMaker.LogFactory.Factory;
using MovieMaker.LogFactory.ITF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using MovieMaker.ElementsManager.Entities;

namespace MovieMaker.ElementsManager
{
    /// <summary>
    /// 文本资源管理器
    /// </summary>
    [Obsolete("请使用 MovieMaker.ElementsManager.Repositories.TextMaterialRepository")]
    public class TextElementRepository : ElementRepository
    {
        /// <summary>
        /// Folder combined with AppPath for head and tail resource videos. It is empty until a
        /// config with a "resource" extra is processed, and it keeps its value when later configs
        /// lack the key.
        /// </summary>
        private string _textResourcePath;
        private ISerializer _serializer;
        private IFileOpration m_fileOpration;
        public override MaterialType Type => MaterialType.Text;

        public TextElementRepository(ILog in_logger, IFileOpration in_fileOpration)
            : base(in_logger)
        {
            m_fileOpration = in_fileOpration;

            // XML serializer used to read .property files.
            _serializer = SerializerFactory.GetSerilizer(SerializerProviderType.XmlSerializer, in_logger);
        }


        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            // The .webm is checked first, so a material without it fails before any URL or
            // SourceFileAddress is set.
            string webmPath = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".webm");
            if (string.IsNullOrEmpty(webmPath) || !File.Exists(webmPath))
            {
                return false;
            }
            materialModel.TextVideoPath = webmPath;
            // Page paths are assigned without checking that the files exist.
            materialModel.PlayUrl = Path.Combine(materialModel.MaterialPath, "play.html");
            materialModel.EditUrl = Path.Combine(materialModel.MaterialPath, "edit.html");
            materialModel.FullScreenUrl = Path.Combine(materialModel.MaterialPath, "fullscreen.html");
            materialModel.SourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".xml");

            // Without its ".xml" description the material is not usable.
            if (!File.Exists(materialModel.SourceFileAddress))
            {
                return false;
            }
            XElement doc = XElement.Load(materialModel.SourceFileAddress);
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
            // textType is optional; without it, TextType keeps whatever value the model already
            // had.
            XAttribute attr_textType = effectEle.Attribute("textType");
            if (attr_textType != null)
            {
                materialModel.TextType = attr_textType.Value.Trim();
            }
            IEnumerable<XElement> properties = effectEle.XPathSelectElements("property");
            Dictionary<string, string> effectJson = new Dictionary<string, string>();
            if (properties != null)
            {
                foreach (XElement property in properties)
                {
                    XAttribute attr_name = property.Attribute("name");
                    if (attr_name != null)
                    {
                        effectJson[attr_name.Value.Trim()] = property.Value.Trim();
                    }
                }
            }
            materialModel.EffectJson = effectJson;

            // A case-insensitive match against the head and tail constants decides whether a
            // resource video is needed.
            if (materialModel.TextType.Equals(TextConstant._VideoHead, StringComparison.OrdinalIgnoreCase)
                || materialModel.TextType.Equals(TextConstant._VideoTail, StringComparison.OrdinalIgnoreCase))
            {
                // The default location is a resource subfolder of the material. A configured
                // _textResourcePath replaces it with AppPath\<path>\<DisplayName>.webm, and
                // Path.Combine drops AppPath when that path is rooted.
                var resourcePath = Path.Combine(materialModel.MaterialPath, "resource", materialModel.DisplayName + ".webm");
                if (!string.IsNullOrWhiteSpace(_textResourcePath))
                {
                    resourcePath = Path.Combine(PathUtils.AppPath, _textResourcePath, materialModel.DisplayName + ".webm");
                }
                if (!File.Exists(resourcePath))
                {
                    return false;
                }
                string propertyPath = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".property");
                PropertiesInfo propertiesInfo = null;
                // A .property file beside the material takes precedence over probing the video.
                if (File.Exists(propertyPath))
                {
                    propertiesInfo = _serializer.DeSerialize<PropertiesInfo>(propertyPath);
                }
                else
                {
                    propertiesInfo = m_fileOpration.GetProperties(resourcePath, "");
                }
                materialModel.FpsLength = propertiesInfo.Video.Length;
                materialModel.Fps = propertiesInfo.Video.FrameRate;
                materialModel.Duration = propertiesInfo.Video.Time;
                materialModel.PreviewPath = resourcePath;
                // BarFile only signals whether the properties include audio: "NoEmpty" when they
                // do, empty otherwise.
                materialModel.BarFile = propertiesInfo.Audio != null ? "NoEmpty" : string.Empty;
            }
            return true;
        }

        protected override void ProcessingConfigExtra()
        {
            // The key match ignores case, and only a non-null value replaces _textResourcePath.
            var resource = ConfigContent.Extra.FirstOrDefault(t => t.Key.Equals("resource", StringComparison.OrdinalIgnoreCase));
            if (resource.Value != null)
            {
                _textResourcePath = resource.Value.ToString();
            }
            base.ProcessingConfigExtra();
        }

    }
}
