/*
 * Resolves user elements, whose playable file is a video stored next to the item and defaults to
 * .webm. ProcessingElementExtra fills in playback metadata from the element's Extra and sets
 * SourceFileAddress. ResolveMaterialResource then keeps the item only if that file exists.
 */
using System.IO;
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using System.Linq;

namespace MovieMaker.ElementsManager.Common
{
    public class ElementMaterialResolver : AbsMaterialResolver
    {
        private const string Frame_Length_Key = "Length";
        private const string Element_Duration_Key = "Duration";
        private const string Element_Type_Key = "Type";
		private const string Element_Width_Key = "Width";
        private const string Element_Height_Key = "Height";
        private const string Element_ThumbPosition_Key = "Position";
        private const string Element_Loop_Key = "Loop";
        private const string Default_Element_Type = "webm";
        protected override MaterialType Type => MaterialType.UserElement;

        public ElementMaterialResolver(ILog in_logger)
            : base(in_logger)
        {
            m_logger = in_logger;
        }

        protected override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return File.Exists(materialModel.SourceFileAddress);
        }

        /// <summary>
        /// A local element's thumbnail must be named exactly after the element's ToString with a
        /// .png or .jpg extension, compared case-sensitively, rather than being any image in the
        /// folder.
        /// </summary>
        protected override string ParseImage(ElementEntity elementEntity)
        {
            if (elementEntity.IsLocalElement)
            {
                var path = elementEntity.Local_File.TrimStart(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                var files = Directory.GetFiles(Path.Combine(PathUtils.AppPath, path));
                return files.FirstOrDefault(t => Path.GetFileName(t) == $"{elementEntity}.png"
                        || Path.GetFileName(t) == $"{elementEntity}.jpg");
            }
            return Path.Combine(PathUtils.LocalConfigsPath, "images", $"{elementEntity.ID}.png");
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // This default is used unchanged when Extra lacks Length or Duration, or when Length
            // is not an integer.
            var sourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".webm");
            if (element != null && element.Extra?.Count > 0
                && element.Extra.ContainsKey(Frame_Length_Key)
                && element.Extra.ContainsKey(Element_Duration_Key))
            {
                if (int.TryParse(element.Extra[Frame_Length_Key]?.ToString(), out int fpslength))
                {
                    materialModel.FpsLength = fpslength;
                    materialModel.Duration = element.Extra[Element_Duration_Key]?.ToString();
					// Width and Height go through int.Parse, which throws on text that is not a
					// whole number. Any exception reaches the data set's catch, which returns null
					// for the whole list.
					materialModel.Width = int.Parse(element.Extra[Element_Width_Key].ToString());
                    materialModel.Height = int.Parse(element.Extra[Element_Height_Key].ToString());
                    if (element.Extra.ContainsKey(Element_ThumbPosition_Key))
                    {
                        materialModel.ThumbPosition = int.Parse(element.Extra[Element_ThumbPosition_Key].ToString());
                    }
                    if (element.Extra.ContainsKey(Element_Loop_Key))
                    {
                        // bool.Parse accepts only "True" or "False", in any letter case.
                        materialModel.Loop = bool.Parse(element.Extra[Element_Loop_Key].ToString());
                    }

                    // For example, Type "gif" and DisplayName "Balloon" give Balloon.gif; without
                    // a Type entry it is Balloon.webm.
                    string extension = Default_Element_Type;
                    if (element.Extra.ContainsKey(Element_Type_Key))
                    {
                        extension = element.Extra[Element_Type_Key].ToString();
                    }
                    if (element.IsLocalElement)
                    {
                        sourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + "." + extension);
                    }
                    else
                    {
                        // For an online element, MaterialPath is already the ID folder under
                        // LocalConfigsPath and DisplayName is the element's ToString, so this
                        // yields the same path as the local branch.
                        sourceFileAddress = Path.Combine(
                             Path.Combine(PathUtils.LocalConfigsPath, element.ID.ToString()),
                                $"{element}.{extension}");
                    }
                }
            }
            materialModel.SourceFileAddress = sourceFileAddress;
            // The video itself serves as the preview. Returning true defers the existence check to
            // ResolveMaterialResource.
            materialModel.PreviewPath = sourceFileAddress;
            return true;
        }
    }
}
