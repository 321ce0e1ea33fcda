/*
 * Resolves text templates. Each one gets a demo type and, when the element names a language, a
 * list of font families built from the CNFontFamilys and ENFontFamilys lists. ProcessingFontFamily
 * expands each configured font name through the m_fileOpration helper before the lists are merged
 * and de-duplicated.
 */
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MovieMaker.ElementsManager.Common
{
    public partial class TextMaterialResolver : AbsMaterialResolver
    {
        private const string Text_Demo_Type_Key = "TxtType";

        private string[] CNFontFamilys;
        private string[] ENFontFamilys;

        /// <summary>
        /// 获取素材Model基础数据信息
        /// </summary>
        protected override MaterialModel ResolveMaterialBase(ElementEntity elementEntity, string category)
        {
            // This override keeps elements with no category, a missing thumbnail or a blank name.
            // It judges download state with File.Exists on the resource path rather than with
            // ElementUtl.
            var resourcePath = ParseResourcePath(elementEntity);//资源本地文件夹路径
            var image = ParseImage(elementEntity);//素材图片路径
            MaterialModel materialModel = new MaterialModel(elementEntity.ID)
            {
                Category = category,
                DisplayName = elementEntity.ToString(),
                SortIndex = elementEntity.SortOrder,
                ThumImagePath = image,
                IsAdded = false,
                _Type = this.Type,
                IsDownload = File.Exists(resourcePath),
                IsSystem = true,
                MaterialPath = resourcePath,
                MaterialDownLoadUrl = elementEntity.File_Url,
                IsNew = elementEntity.IsNewElement,
                FileHashCode = elementEntity.File_MD5,
                EffectType = elementEntity.EffectType
            };
            materialModel.DnldState = materialModel.IsDownload
                ? Models.Model.ResourceUpdateModels.DownloadStates.Succeed
                : Models.Model.ResourceUpdateModels.DownloadStates.NotDownload;
            return materialModel;
        }

        protected override bool ProcessingElementExtra(ElementEntity element, MaterialModel materialModel)
        {
            #region 指定字体
            List<string> appointFonts = null;
            // With no Lang entry AppointFonts stays null. An unlisted language such as "de" gives
            // an empty, non-null array.
            if (element != null && element.Extra?.Count > 0 && element.Extra.ContainsKey("Lang"))
            {
                var value = element.Extra["Lang"].ToString();

                //字体
                appointFonts = new List<string>();
                // Both lists are expanded even when only the EN one is used.
                var tCNFontFamilys = ProcessingFontFamily(CNFontFamilys);
                var tENFontFamilys = ProcessingFontFamily(ENFontFamilys);
                if (value.ToLower() == "cn")
                {
                    // For "cn" the CN families come first, then the EN ones. The language
                    // comparison ignores letter case through ToLower.
                    appointFonts.AddRange(tCNFontFamilys);
                    appointFonts.AddRange(tENFontFamilys);
                }
                else if (value.ToLower() == "en" || value.ToLower() == "fr" || value.ToLower() == "ru")
                {
                    appointFonts.AddRange(tENFontFamilys);
                }
            }
            #endregion
            bool hasTxtType = false;
            if (element != null && element.Extra?.Count > 0 && element.Extra.ContainsKey(Text_Demo_Type_Key))
            {
                var typeValue = element.Extra[Text_Demo_Type_Key].ToString();
                if (!string.IsNullOrEmpty(typeValue))
                {
                    materialModel.DemoType = typeValue;
                    hasTxtType = true;
                }
            }
            // A missing or empty TxtType falls back to "Caption".
            if (!hasTxtType)
            {
                materialModel.DemoType = "Caption";
            }
            // Distinct keeps the first occurrence of a family named in both lists, so the order is
            // preserved.
            materialModel.AppointFonts = appointFonts?.Distinct().ToArray();
            return base.ProcessingElementExtra(element, materialModel);
        }

        private string[] ProcessingFontFamily(string[] allFonts)
        {
            List<string> appointFonts = new List<string>();
            // Null or empty input gives an empty array.
            if (allFonts?.Length > 0)
            {
                foreach (var item in allFonts.Distinct())
                {
                    // Each distinct name is replaced by the families m_fileOpration reports for
                    // every entry InFonts returns. A name with no entries is kept as written.
                    var locals = m_fileOpration.InFonts(item);
                    if (locals.Length > 0)
                    {
                        foreach (var font in locals)
                        {
                            appointFonts.AddRange(m_fileOpration.GetFontFamiles(font));
                        }
                    }
                    else
                    {
                        appointFonts.Add(item);
                    }
                }
            }

            return appointFonts.ToArray();
        }
    }
}
