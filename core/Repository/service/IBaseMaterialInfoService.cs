/*
 * Material lookups: one material by its code, or every material whose subclass is the configured
 * shell or liner subclass.
 */
using System.Collections.Generic;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service
{
    public interface IBaseMaterialInfoService
    {
        /// <summary>
        /// 按物料编码查询
        /// </summary>
        BaseMaterialInfo GetMaterialInfoByType(string materialCode);

        /// <summary>
        /// 箱壳(200)与内胆(500)物料
        /// </summary>
        List<BaseMaterialInfo> getShellAndLiner();
    }
}
