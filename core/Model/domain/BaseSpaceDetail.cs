/*
 * One material unit stored in a space; BaseSpaceDetailServiceImpl reads these rows oldest first,
 * adds them and removes them by objId.
 */
using System;

namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// 货道内的物料，先进先出
    /// </summary>
    public class BaseSpaceDetail
    {
        public int objId { get; set; }
        public string storeCode { get; set; }
        public string spaceCode { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string materialCode { get; set; }
        public string materialType { get; set; }
        public string materialName { get; set; }
        public DateTime createTime { get; set; }
    }
}
