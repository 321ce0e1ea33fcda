/*
 * Effect merge service: uses two EffectElementRepository instances and overrides LoadConfig. A
 * missing config file is skipped here, where the base version raises FileNotFoundException.
 */
using System;
using MovieMaker.LogFactory.ITF;
using System.IO;
using MovieMaker.LogFactory.Factory;
using MovieMaker.Models.Interfaces;
using MovieMaker.Models;
using MovieMaker.ElementsManager.Entities;
using MovieMaker.Models.Model.ResourceUpdateModels;

namespace MovieMaker.ElementsManager.MergeElement
{
    /// <summary>
    /// 滤镜 资源归并服务
    /// </summary>
    public class EffectMergeService : MergeService
    {

        public EffectMergeService(ILog in_logger, string in_strConfigAppPath)
            : base(in_strConfigAppPath)
        {
            onlineRepository = new EffectElementRepository(in_logger);
            offlineRepository = new EffectElementRepository(in_logger);
        }

        /// <summary>
        /// 加载资源配置
        /// </summary>
        /// <param name="configPath">配置文件路径</param>
        /// <param name="isOnline">在线资源</param>
        public override void LoadConfig(string configPath, bool isOnline)
        {
            // Blank or whitespace paths still throw, as in the base method.
            if (string.IsNullOrWhiteSpace(configPath))
            {
                throw new ArgumentNullException(nameof(configPath));
            }
            // A config file that is not on disk is ignored without calling ResolveConfig, so
            // neither repository is touched.
            if (!File.Exists(configPath))
            {
                return;
            }
            //已下载完成的Config文件读取方式一致，统一方式
            if (isOnline)
            {
                onlineRepository.ResolveConfig(configPath);
            }
            else
            {
                offlineRepository.ResolveConfig(configPath);
            }
        }
    }
}
