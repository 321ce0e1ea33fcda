/*
 * Maps an audio element's extra data onto a MaterialModel and then checks it.
 * ProcessingElementExtra picks the source file path and the timing fields. ResolveMaterialResource
 * accepts the material only if that stored path exists on disk. ParseImage gives every audio
 * element the same icon under AppPath. Because the path is shared state between the two calls,
 * ProcessingElementExtra has to run first for the existence check to test the right file.
 */
using MovieMaker.Models;
using MovieMaker.Common.Utls;
using MovieMaker.LogFactory.Factory;
using MovieMaker.LogFactory.ITF;
using System;
using System.IO;
using System.Xml.XPath;
using MovieMaker.ElementsManager.Entities;

namespace MovieMaker.ElementsManager
{
    /// <summary>
    /// 背景音乐资源管理器
    /// </summary>
    [Obsolete("请使用 MovieMaker.ElementsManager.Repositories.MediaMaterialRepository")]
    public class AudioElementRepository : ElementRepository
    {
        #region const string

        /// <summary>
        /// Extra keys read by ProcessingElementExtra. Length and Duration must both be present
        /// before Type is looked at.
        /// </summary>
        private const string Frame_Length_Key = "Length";
        private const string Music_Duration_Key = "Duration";
        private const string Music_Type_Key = "Type";
        private const string Default_Music_Type = "mp3";

        #endregion

        public override MaterialType Type => MaterialType.Audio;

        public AudioElementRepository(ILog in_logger)
            : base(in_logger)
        { }


        public override bool ResolveMaterialResource(MaterialModel materialModel)
        {
            return File.Exists(materialModel.SourceFileAddress);
        }

        protected override string ParseImage(ElementEntity elementEntity)
        {
            return Path.Combine(PathUtils.AppPath, "Images\\defult\\music-icon.png");
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            // Fallback path when the extras are missing, lack a key, or Length is not an integer.
            // For DisplayName "Rain" it is MaterialPath\Rain.mp3, and FpsLength and Duration stay
            // untouched.
            var musicPath = Path.Combine(materialModel.MaterialPath, materialModel.DisplayName + ".mp3");
            if (element != null && element.Extra?.Count > 0)
            {
                if (element.Extra.ContainsKey(Frame_Length_Key) && element.Extra.ContainsKey(Music_Duration_Key))
                {
                    if (int.TryParse(element.Extra[Frame_Length_Key]?.ToString(), out int length))
                    {
                        materialModel.FpsLength = length;
                        materialModel.Duration = element.Extra[Music_Duration_Key]?.ToString();
                        var musicType = Default_Music_Type;
                        if (element.Extra.ContainsKey(Music_Type_Key))
                        {
                            musicType = element.Extra[Music_Type_Key].ToString();
                        }
                        // Non-local elements live in a folder named after the element ID under
                        // LocalConfigsPath, with a file named by element.ToString(). Local ones
                        // stay next to the material. Example: a local element with Type "wav" and
                        // DisplayName "Rain" gives MaterialPath\Rain.wav.
                        if (!element.IsLocalElement)
                        {
                            musicPath = Path.Combine(Path.Combine(PathUtils.LocalConfigsPath, element.ID.ToString()),
                                              $"{element.ToString()}.{musicType}");
                        }
                        else
                        {
                            musicPath = Path.Combine(materialModel.MaterialPath, $"{materialModel.DisplayName}.{musicType}");
                        }
                    }
                }
            }
            materialModel.SourceFileAddress = musicPath;
            materialModel.PreviewPath = musicPath;
            materialModel.IsAudio = true;
            // Reports success whether or not the file exists; the existence check happens in
            // ResolveMaterialResource.
            return true;
        }
    }
}
