using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using System.Collections.Generic;

namespace MovieMaker.ElementsManager.ITF
{
    public interface IMediaService
    {
        /// <summary>
        /// 加载素材数据
        /// </summary>
        /// <returns></returns>
        List<MaterialModel> LoadData();

        /// <summary>
        /// 保存本地素材数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        bool SaveData(List<MaterialModel> data);

        /// <summary>
        /// 获取素材分类
        /// </summary>
        /// <returns></returns>
        List<ICategory> GetMaterialCategorys();

        /// <summary>
        /// 清除所有本地素材
        /// </summary>
        void Clear();
    }
}
