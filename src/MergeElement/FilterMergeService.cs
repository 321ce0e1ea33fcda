/*
 * Filter merge service: pairs MergeService with two separate FilterElementRepository instances,
 * one fed online configs and one offline, and inherits all merging logic.
 */
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Common.Utls;
using MovieMaker.LogFactory.Factory;
using MovieMaker.Models.Interfaces;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.Models.CustomerListBoxModel;
using MovieMaker.Models.Model.ResourceUpdateModels;

namespace MovieMaker.ElementsManager.MergeElement
{
    /// <summary>
    /// 滤镜 资源归并服务
    /// </summary>
    class FilterMergeService : MergeService
    {
        public FilterMergeService(ILog in_logger, string in_strConfigAppPath)
            : base(in_strConfigAppPath)
        {
            onlineRepository = new FilterElementRepository(in_logger);
            offlineRepository = new FilterElementRepository(in_logger);
        }
    }
}
