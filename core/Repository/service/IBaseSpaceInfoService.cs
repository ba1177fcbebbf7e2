/*
 * Space queries by store and space code, by store or across all spaces, plus an update that
 * reports success as a bool.
 */
using System.Collections.Generic;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service
{
    public interface IBaseSpaceInfoService
    {
        BaseSpaceInfo GetSpaceInfoBySpaceCode(string storeCode, string spaceCode);

        /// <summary>
        /// 仓库的货道，按货道编码排序
        /// </summary>
        List<BaseSpaceInfo> GetSpaceInfosByStoreCode(string storeCode);

        List<BaseSpaceInfo> GetSpaceInfos();

        bool UpdateSpaceInfo(BaseSpaceInfo spaceInfo);
    }
}
