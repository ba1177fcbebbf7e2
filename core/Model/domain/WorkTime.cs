/*
 * Start and end of one work period, read in order of start time.
 */
using System;

namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// 一天中的工作时段
    /// </summary>
    public class WorkTime
    {
        public DateTime startTime { get; set; }
        public DateTime endTime { get; set; }
    }
}
