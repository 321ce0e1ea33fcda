/*
 * Builds animation materials from config elements. The base repository supplies the thumbnail and
 * the model. This subclass then reads clip metadata from the element's Extra dictionary and picks
 * the clip file path. A local element's thumbnail is looked up by exact name in its own folder,
 * while a downloaded one uses the shared images folder. The material counts as resolved only when
 * the chosen clip file exists on disk.
 */
using MovieMaker.ElementsManager.Common;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Model.EnumType;
using System;
using System.IO;
using System.Linq;
using System.Xml.XPath;

namespace MovieMaker.ElementsManager
{
    [Obsolete("请使用 MovieMaker.ElementsManager.Repositories.ElementMaterialRepository")]
    public class AnimarionElementRepository : ElementRepository
    {
        public override MaterialType Type { get { return MaterialType.Animation; } }

        private const string Frame_Length_Key = "Length";
        private const string Element_Duration_Key = "Duration";
        private const string Element_Type_Key = "Type";
        private const string Element_Width_Key = "Width";
        private const string Element_Height_Key = "Height";
        private const string Element_ThumbPosition_Key = "Position";
        private const string Element_Loop_Key = "Loop";
        private const string Default_Element_Type = "webm";

        public AnimarionElementRepository(ILog in_logger) : base(in_logger)
        {
        }

        /// <summary>
        /// Runs after ProcessingElementExtra has set SourceFileAddress, so the answer reflects the
        /// path chosen there.
        /// </summary>
        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return File.Exists(materialModel.SourceFileAddress);
        }

        protected override string ParseImage
            (
                ElementEntity elementEntity
            )
        {
            if (elementEntity.IsLocalElement)
            {
                // Leading separators are trimmed because Path.Combine discards AppPath when its
                // second argument is rooted; for example "/Elements/Cat" becomes
                // AppPath\Elements\Cat.
                var local_file = elementEntity.Local_File.TrimStart(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
                var data_element_directory = Path.Combine(MovieMaker.Common.Utls.PathUtils.AppPath, local_file);
                // The match is exact and case-sensitive, so only "<element>.png" or
                // "<element>.jpg" qualify; with no match the result is null and CreateMaterial's
                // File.Exists check drops the element.
                return Directory.GetFiles(data_element_directory)
                    .FirstOrDefault(t => (Path.GetFileName(t) == string.Format("{0}.png", elementEntity)) || (Path.GetFileName(t) == string.Format("{0}.jpg", elementEntity)));
            }
            return Path.Combine(MovieMaker.Common.Utls.PathUtils.LocalConfigsPath, "images", string.Format("{0}.png", elementEntity.ID));
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // This fallback path is kept when Extra lacks Length or Duration, or when Length isn't
            // an integer.
            var destPath = Path.Combine(materialModel.MaterialPath, $"{materialModel.DisplayName}.webm");
            if (element?.Extra?.Count > 0 && element.Extra.ContainsKey(Frame_Length_Key) && element.Extra.ContainsKey(Element_Duration_Key))
            {
                if (int.TryParse(element.Extra[Frame_Length_Key]?.ToString(), out int fpsLength))
                {
                    materialModel.FpsLength = fpsLength;
                    materialModel.Duration = element.Extra[Element_Duration_Key]?.ToString();
                    // Width and Height are required once Length parses: a missing key or
                    // non-numeric text throws here.
                    materialModel.Width = int.Parse(element.Extra[Element_Width_Key].ToString());
                    materialModel.Height = int.Parse(element.Extra[Element_Height_Key].ToString());

                    if (element.Extra.ContainsKey(Element_ThumbPosition_Key))
                    {
                        materialModel.ThumbPosition = int.Parse(element.Extra[Element_ThumbPosition_Key].ToString());
                    }

                    if (element.Extra.ContainsKey(Element_Loop_Key))
                    {
                        materialModel.Loop = bool.Parse(element.Extra[Element_Loop_Key].ToString());
                    }

                    // With no Type entry the extension stays webm, so a downloaded element
                    // resolves to LocalConfigsPath\<ID>\<element>.webm.
                    var element_file_type = Default_Element_Type;
                    if (element.Extra.ContainsKey(Element_Type_Key))
                    {
                        element_file_type = element.Extra[Element_Type_Key].ToString();
                    }
                    if (element.IsLocalElement)
                    {
                        destPath = Path.Combine(materialModel.MaterialPath, $"{materialModel.DisplayName}.{element_file_type}");
                    }
                    else
                    {
                        destPath = Path.Combine(Path.Combine(MovieMaker.Common.Utls.PathUtils.LocalConfigsPath, element.ID.ToString()), string.Format("{0}.{1}", element, element_file_type));
                    }
                }
            }
            // The preview plays the clip file itself rather than the thumbnail.
            materialModel.SourceFileAddress = destPath;
            materialModel.PreviewPath = destPath;
            return true;
        }
    }
}
