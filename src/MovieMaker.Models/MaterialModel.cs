/*
 * Holds the data of one material, which the catalogue loaders fill and the editor reads. It is a
 * plain property bag except for the EffectJson pair. XmlSerializer skips the dictionary and reads
 * and writes it through EffectJsonEntries, which copies it to and from an array of Key and Value
 * attribute pairs. Json.NET writes the dictionary itself.
 */
using MovieMaker.Models.Model.EnumType;
using MovieMaker.Models.Model.ResourceUpdateModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MovieMaker.Models
{
    /// <summary>
    /// One material as the editor shows it. XmlSerializer cannot write a Dictionary, so EffectJson
    /// is written to XML through EffectJsonEntries.
    /// </summary>
    public class MaterialModel
    {
        /// <summary>
        /// Lets XmlSerializer and Json.NET create instances; ID stays null.
        /// </summary>
        public MaterialModel()
        {
        }

        /// <summary>
        /// The Guid's default format, such as 32 hex digits in five hyphen-separated groups.
        /// </summary>
        public MaterialModel(Guid id)
        {
            ID = id.ToString();
        }

        public string ID { get; set; }
        public string Category { get; set; }
        public string CategoryPathName { get; set; }
        public string DisplayName { get; set; }
        public int SortIndex { get; set; }
        public string ThumImagePath { get; set; }
        public bool IsAdded { get; set; }
        public bool IsAudio { get; set; }
        public MaterialType _Type { get; set; }
        public bool IsDownload { get; set; }
        public bool IsSystem { get; set; }
        public string MaterialPath { get; set; }
        public string MaterialDownLoadUrl { get; set; }
        public bool IsNew { get; set; }
        public string IconPreviewUrl { get; set; }
        public string FileHashCode { get; set; }
        public EffectType EffectType { get; set; }
        public DownloadStates DnldState { get; set; }
        public string SourceFileAddress { get; set; }
        public string PreviewPath { get; set; }
        public int FpsLength { get; set; }
        public string Duration { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int ThumbPosition { get; set; }
        public bool Loop { get; set; }
        public string EffectName { get; set; }

        [XmlIgnore]
        public Dictionary<string, string> EffectJson { get; set; }

        [XmlArray("EffectJson")]
        public EffectJsonEntry[] EffectJsonEntries
        {
            // Each get builds a new array, so editing an entry of it leaves EffectJson unchanged.
            // A null dictionary gives null.
            get { return EffectJson?.Select(t => new EffectJsonEntry { Key = t.Key, Value = t.Value }).ToArray(); }
            // Duplicate keys in the array make ToDictionary throw ArgumentException. A null array
            // sets EffectJson to null.
            set { EffectJson = value?.ToDictionary(t => t.Key, t => t.Value); }
        }

        public VideoEffectType VideoEffectType { get; set; }
        public string TransitionType { get; set; }
        public string TextVideoPath { get; set; }
        public string PlayUrl { get; set; }
        public string EditUrl { get; set; }
        public string FullScreenUrl { get; set; }

        /// <summary>
        /// Starts empty: the text loaders compare it before any textType is read.
        /// </summary>
        public string TextType { get; set; } = string.Empty;

        public double Fps { get; set; }
        public string BarFile { get; set; }
        public string DemoType { get; set; }
        public string[] AppointFonts { get; set; }
    }

    public class EffectJsonEntry
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
