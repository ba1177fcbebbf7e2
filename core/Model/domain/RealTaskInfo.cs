using System;

namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// 出入库任务：taskType 1 入库、2 出库；taskStatus 1 等待、2 执行、3 完成
    /// </summary>
    public class RealTaskInfo
    {
        public int objId { get; set; }
        public string taskCode { get; set; }
        public int taskType { get; set; }
        public int taskStatus { get; set; }
        public string storeCode { get; set; }
        public string spaceCode { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string materialCode { get; set; }
        /// <summary>
        /// 物料编码
        /// </summary>
        public string materialType { get; set; }
        /// <summary>
        /// 执行计划编号
        /// </summary>
        public string planCode { get; set; }
        public DateTime createTime { get; set; }
    }
}
