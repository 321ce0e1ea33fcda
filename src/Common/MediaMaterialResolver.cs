/*
 * Resolves music tracks, each shown with one shared icon and kept only when its audio file exists.
 * The file's path and timing come from the element's Extra.
 */
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using System.IO;

namespace MovieMaker.ElementsManager.Common
{
    public class MediaMaterialResolver : AbsMaterialResolver
    {
        private const string Frame_Length_Key = "Length";
        private const string Music_Duration_Key = "Duration";
        private const string Music_Type_Key = "Type";
        private const string Default_Music_Type = "mp3";

        protected override MaterialType Type => MaterialType.CommonMusic;

        public MediaMaterialResolver(ILog in_logger)
            : base(in_logger)
        {
            m_logger = in_logger;
        }

        /// <summary>
        /// Runs after ProcessingElementExtra has set SourceFileAddress, so tracks not yet
        /// downloaded are left out of the list.
        /// </summary>
        protected override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return File.Exists(materialModel.SourceFileAddress);
        }

        protected override string ParseImage(ElementEntity elementEntity)
        {
            // Every track gets the same icon under AppPath. Since ResolveMaterialBase requires the
            // thumbnail to exist, a missing icon drops every track.
            return Path.Combine(PathUtils.AppPath, @"Images\defult\music-icon.png");
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // .mp3 unless Extra gives Length, Duration and a "Type", which sets the extension of
            // built-in and online tracks alike.
            var sourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".mp3");
            if (element != null
                && element.Extra?.Count > 0
                && element.Extra.ContainsKey(Frame_Length_Key)
                && element.Extra.ContainsKey(Music_Duration_Key))
            {
                // A Length that is not an integer leaves the default .mp3 path and sets no timing.
                // Duration is stored as text, unparsed.
                if (int.TryParse(element.Extra[Frame_Length_Key]?.ToString(), out int fpslength))
                {
                    materialModel.FpsLength = fpslength;
                    materialModel.Duration = element.Extra[Music_Duration_Key]?.ToString();
                    string extension = Default_Music_Type;
                    if (element.Extra.ContainsKey(Music_Type_Key))
                    {
                        extension = element.Extra[Music_Type_Key].ToString();
                    }
                    if (!element.IsLocalElement)
                    {
                        // Online tracks live in the ID folder under LocalConfigsPath, which is
                        // also their MaterialPath, so both branches name the same file; for
                        // DisplayName "Rain" and Type "wav" it is Rain.wav.
                        sourceFileAddress = Path.Combine(
                            Path.Combine(PathUtils.LocalConfigsPath, element.ID.ToString()),
                                $"{element}.{extension}");
                    }
                    else
                    {
                        sourceFileAddress = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + "." + extension);
                    }
                }
            }
            materialModel.SourceFileAddress = sourceFileAddress;
            // PreviewPath points at the audio file itself.
            materialModel.PreviewPath = sourceFileAddress;
            return true;
        }
    }
}
