/*
 * Motion merge service: MergeService bound to two separate MotionElementRepository instances.
 */
using MovieMaker.LogFactory.ITF;
using MovieMaker.LogFactory.Factory;

namespace MovieMaker.ElementsManager.MergeElement
{
    /// <summary>
    /// 素材动态效果资源归并服务
    /// </summary>
    class MotionMergeService : MergeService
    {
        public MotionMergeService(ILog in_logger, string in_strConfigAppPath)
            : base(in_strConfigAppPath)
        {
            onlineRepository = new MotionElementRepository(in_logger);
            offlineRepository = new MotionElementRepository(in_logger);
        }
    }
}
