/*
 * Execution plan create, read, update and delete keyed by executePlanCode, a narrower update of
 * the execution order only, and per-material completion totals returned as dynamic rows.
 */
using System.Collections.Generic;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service
{
    public interface IExecutePlanInfoService
    {
        /// <summary>
        /// 执行计划，按执行顺序排序
        /// </summary>
        List<ExecutePlanInfo> GetExecutePlanInfos();

        ExecutePlanInfo GetExecutePlanInfoByCode(string executePlanCode);

        bool AddExecutePlanInfo(ExecutePlanInfo planInfo);

        bool UpdateExecutePlanInfo(ExecutePlanInfo planInfo);

        /// <summary>
        /// 只改执行顺序，完成数量与状态保持库中的值
        /// </summary>
        bool UpdateExecuteOrder(string executePlanCode, int executeOrder);

        bool DeleteExecutePlanInfoByCode(string executePlanCode);

        /// <summary>
        /// 各物料完成数量：MATERIAL_NAME, PRODUCT_AMOUNT
        /// </summary>
        List<dynamic> GetMaterialStats();
    }
}
