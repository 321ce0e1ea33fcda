/*
 * Audio merge service: binds MergeService to two separate AudioElementRepository instances, one
 * online and one offline, and adds no behaviour of its own.
 */
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Common.Utls;
using MovieMaker.LogFactory.Factory;
using MovieMaker.Models.Interfaces;
using MovieMaker.ElementsManager.Entities;

namespace MovieMaker.ElementsManager.MergeElement
{
    /// <summary>
    /// 音效资源归并服务
    /// </summary>
    class AudioMergeService : MergeService
    {
        public AudioMergeService(ILog in_logger, string in_strConfigAppPath)
            : base(in_strConfigAppPath)
        {
            onlineRepository = new AudioElementRepository(in_logger);
            offlineRepository = new AudioElementRepository(in_logger);
        }
    }
}
