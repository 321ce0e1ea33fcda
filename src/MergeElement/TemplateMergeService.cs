/*
 * Template merge service: MergeService bound to two separate TemplateElementRepository instances,
 * online and offline, with no behaviour of its own.
 */
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.LogFactory.Factory;
using MovieMaker.Models.Interfaces;

namespace MovieMaker.ElementsManager.MergeElement
{
    /// <summary>
    /// 模板归并服务
    /// </summary>
    class TemplateMergeService : MergeService
    {
        public TemplateMergeService(ILog in_logger, string in_strConfigAppPath)
            : base(in_strConfigAppPath)
        {
            onlineRepository = new TemplateElementRepository(in_logger);
            offlineRepository = new TemplateElementRepository(in_logger);
        }
    }
}
