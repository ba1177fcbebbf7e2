/*
 * Reads, adds and deletes the material rows inside one space; add and delete report whether a row
 * changed.
 */
using System.Collections.Generic;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service
{
    public interface IBaseSpaceDetailService
    {
        /// <summary>
        /// 货道内物料，最早入库的在前
        /// </summary>
        List<BaseSpaceDetail> GetSpaceDetails(string storeCode, string spaceCode);

        bool AddSpaceDetail(BaseSpaceDetail spaceDetail);

        bool DeleteSpaceDetailById(int objId);
    }
}
