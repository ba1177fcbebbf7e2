/*
 * Execution plan row that references a production plan by planCode and holds its planned and
 * completed amounts, its place in the execution order and its status; begin and end times are null
 * when not recorded.
 */
using System;

namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// 执行计划：executeStatus 1 等待、2 执行、3 完成
    /// </summary>
    public class ExecutePlanInfo
    {
        public int objId { get; set; }
        public string executePlanCode { get; set; }
        public string planCode { get; set; }
        public string orderCode { get; set; }
        public string materialCode { get; set; }
        public string materialName { get; set; }
        public int planAmount { get; set; }
        public int completeAmount { get; set; }
        public int executeOrder { get; set; }
        public int executeStatus { get; set; }
        public DateTime? beginTime { get; set; }
        public DateTime? endTime { get; set; }
    }
}
