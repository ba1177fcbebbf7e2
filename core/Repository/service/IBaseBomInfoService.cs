/*
 * BOM and work time queries: getWorkTime returns a task, while GetBomMaterial blocks while it
 * finds the child material of one subclass under a parent product.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service
{
    public interface IBaseBomInfoService
    {
        /// <summary>
        /// 工作时段，按开始时间排序
        /// </summary>
        Task<List<WorkTime>> getWorkTime();

        /// <summary>
        /// 产品BOM中指定物料小类的子物料
        /// </summary>
        BaseMaterialInfo GetBomMaterial(string materialCode, string materialSubclass);
    }
}
