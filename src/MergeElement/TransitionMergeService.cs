/*
 * Transition merge service: MergeService bound to two separate TransitionElementRepository
 * instances, one per online and offline config, with all merging inherited.
 */
using MovieMaker.LogFactory.Factory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.Interfaces;
using MovieMaker.Common.Utls;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.Models.Model.ResourceUpdateModels;

namespace MovieMaker.ElementsManager.MergeElement
{
    /// <summary>
    /// 转场资源归并服务
    /// </summary>
    public class TransitionMergeService : MergeService
    {
        public TransitionMergeService(ILog in_logger, string in_strConfigAppPath)
            : base(in_strConfigAppPath)
        {
            onlineRepository = new TransitionElementRepository(in_logger);
            offlineRepository = new TransitionElementRepository(in_logger);
        }
    }
}
