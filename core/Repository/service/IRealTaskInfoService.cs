/*
 * Storage for inbound and outbound tasks; PlcTaskPolling depends on GetTaskInfosByTaskStatus
 * listing the earliest-created task first so that it finishes the oldest executing task.
 */
using System.Collections.Generic;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service
{
    public interface IRealTaskInfoService
    {
        /// <summary>
        /// 指定仓库、任务类型与状态的任务，最早创建的在前
        /// </summary>
        List<RealTaskInfo> GetTaskInfosByTaskStatus(string[] storeCodes, int taskType, int taskStatus);

        /// <summary>
        /// TaskInfoBusiness calls this with 1 for inbound and 2 for outbound tasks.
        /// </summary>
        List<RealTaskInfo> GetTaskInfosByTaskType(int taskType);

        RealTaskInfo GetTaskInfoByTaskCode(string taskCode);

        bool AddTaskInfo(RealTaskInfo taskInfo);

        bool UpdateTaskInfo(RealTaskInfo taskInfo);

        bool DeleteTaskInfoById(int objId);
    }
}
