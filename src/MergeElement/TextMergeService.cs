/*
 * Text merge service: MergeService bound to two TextElementRepository instances that share the
 * given file-operation helper and logger.
 */
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory.Factory;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.ElementsManager.MergeElement
{
    /// <summary>
    /// 文本资源归并服务
    /// </summary>
    class TextMergeService : MergeService
    {
        public TextMergeService(IFileOpration in_fileOpration, ILog in_logger,
            string in_strConfigAppPath) : base(in_strConfigAppPath)
        {
            onlineRepository = new TextElementRepository(in_logger, in_fileOpration);
            offlineRepository = new TextElementRepository(in_logger, in_fileOpration);
        }
    }
}
