/*
 * Read-only access to production plans, listed by product line or fetched by plan code.
 */
using System.Collections.Generic;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service
{
    public interface IProductPlanInfoService
    {
        /// <summary>
        /// 产线的生产计划，产线为空时返回全部
        /// </summary>
        List<ProductPlanInfo> GetProductPlanInfos(string productLineCode);

        ProductPlanInfo GetProductPlanInfoByPlanCode(string planCode);
    }
}
