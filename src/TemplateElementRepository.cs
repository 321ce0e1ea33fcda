/*
 * Template repository: only fixes Type to MaterialType.Template and inherits everything else from
 * ElementRepository.
 */
using System;
using MovieMaker.Models;
using MovieMaker.LogFactory.Factory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.ElementsManager.Entities;

namespace MovieMaker.ElementsManager
{
    /// <summary>
    /// 模板管理器
    /// </summary>
    [Obsolete("请使用 MovieMaker.ElementsManager.Repositories.TemplateMaterialRepository")]
    public class TemplateElementRepository : ElementRepository
    {
        public TemplateElementRepository(ILog in_logger)
            : base(in_logger)
        {
        }
        public override MaterialType Type => MaterialType.Template;
    }
}
