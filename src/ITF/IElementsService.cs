using MovieMaker.Common.WebService;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models.Model.ResourceUpdateModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MovieMaker.ElementsManager.ITF
{
    public interface IElementsService
    {
        /// <summary>
        /// 初始化在线素材
        /// </summary>
        /// <param name="url"></param>
        /// <param name="app_version"></param>
        Task InitiateOnlineVersion(string url, string app_version);

        /// <summary>
        /// 加载素材数据
        /// 首先加载压缩包抑制的基础素材，然后在加载编辑素材
        /// </summary>
        /// <returns></returns>
        Tuple<List<ICategory>, List<MaterialModel>> LoadMaterials(ResourceTypes resourceTypes);

        /// <summary>
        /// 解析素材资源状态
        /// </summary>
        /// <param name="materialModel"></param>
        /// <returns></returns>
        bool ResolveMaterialResource(MaterialModel materialModel, ResourceTypes materialType);

        /// <summary>
        /// 下载素材资源
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<bool> DownLoadAsync(IWebService webService, MaterialModel material, Action<int, int> progressAction, CancellationToken token = default);
    }
}
