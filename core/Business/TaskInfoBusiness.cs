/*
 * Lazily created singleton that lists inbound or outbound tasks by passing the type straight to
 * the task repository service.
 */
using System;
using System.Collections.Generic;
using HighWayIot.Repository.service;
using Talberio.Scada.Model.domain;

namespace Talberio.Scada.Business
{
    /// <summary>
    /// 任务查询
    /// </summary>
    public sealed class TaskInfoBusiness
    {
        private static readonly Lazy<TaskInfoBusiness> lazy = new Lazy<TaskInfoBusiness>(() => new TaskInfoBusiness());

        public static TaskInfoBusiness Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// Resolved once when the singleton is first built, so every later query goes through this
        /// same service instance.
        /// </summary>
        private IRealTaskInfoService taskInfoService = RegisterServices.Instance.GetService<IRealTaskInfoService>();

        private TaskInfoBusiness() { }

        /// <summary>
        /// 该类型的全部任务：1 入库，2 出库
        /// </summary>
        public List<RealTaskInfo> GetTaskInfos(int taskType)
        {
            return taskInfoService.GetTaskInfosByTaskType(taskType);
        }
    }
}
