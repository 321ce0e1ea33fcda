/*
 * Animation merge service: pairs MergeService with two separate AnimarionElementRepository
 * instances, one for online and one for offline configs, and inherits all merging behaviour.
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
    /// 动画效果 资源归并服务
    /// </summary>
    class AnimarionMergeService : MergeService
    {
        public AnimarionMergeService(ILog in_logger, string in_strConfigAppPath)
            : base(in_strConfigAppPath)
        {
            onlineRepository = new AnimarionElementRepository(in_logger);
            offlineRepository = new AnimarionElementRepository(in_logger);
        }
    }
}
