/*
 * Runs the shared polling loop for inbound and outbound work. Start runs a caller-supplied round
 * once a second, and rounds never overlap. ForEachStore applies a handler to every pooled PLC,
 * keyed by store code. FinishTaskByPlc is a handler step: it turns a space number reported by a
 * PLC into a finished task through the repository services, then clears the address so the same
 * report is not handled again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HighWayIot.Log4net;
using HighWayIot.Plc;
using HighWayIot.Repository.service;
using Talberio.Scada.Model.domain;

namespace Talberio.Scada.Business
{
    /// <summary>
    /// 出入库共用的PLC轮询：每轮处理各仓库PLC，按PLC上报的完成货道号完成任务
    /// </summary>
    internal static class PlcTaskPolling
    {
        /// <summary>
        /// 每轮结束1秒后开始下一轮；返回的定时器须由调用方持有
        /// </summary>
        internal static Timer Start(Action handleTask)
        {
            // Declared before assignment so the lambda can capture it; the first callback fires
            // after 1000 ms, by which time the variable is set.
            Timer timer = null;
            timer = new Timer(state =>
            {
                handleTask();
                // The one-shot timer is re-armed only after handleTask returns, so rounds never
                // overlap and the 1 s gap counts from the end of the previous round.
                timer.Change(1000, Timeout.Infinite);
            }, null, 1000, Timeout.Infinite);
            return timer;
        }

        /// <summary>
        /// 对每个仓库的PLC执行一次处理，异常记录日志后继续下一个仓库
        /// </summary>
        internal static void ForEachStore(Action<string, IPlc> handle, string errorMessage)
        {
            foreach (KeyValuePair<string, IPlc> item in PlcPool.Instance.GetAll())
            {
                try
                {
                    handle(item.Key, item.Value);
                }
                catch (Exception ex)
                {
                    // Catching here keeps one failing PLC from stopping the rest of the round; the
                    // logged message is the same for every store.
                    LogHelper.Instance.Error(errorMessage, ex);
                }
            }
        }

        /// <summary>
        /// 读取完成地址上的货道号，完成该货道执行中的该类型任务后将地址复位为0
        /// </summary>
        internal static void FinishTaskByPlc(string storeCode, IPlc plc, string address, int taskType, Action<RealTaskInfo> finishTask)
        {
            int spaceNo = plc.readInt32ByAddress(address);
            // Zero or negative means no completion is pending, because the address is written back
            // to 0 after each handled report.
            if (spaceNo <= 0)
            {
                return;
            }
            // Maps the PLC number to a space by objId; for example, a report of 3 picks the space
            // in this store whose objId is 3.
            BaseSpaceInfo spaceInfo = RegisterServices.Instance.GetService<IBaseSpaceInfoService>().GetSpaceInfosByStoreCode(storeCode)
                .FirstOrDefault(x => x.objId == spaceNo);
            // Status 2 is executing; the service returns the earliest-created task first, so when
            // several executing tasks share the space, the oldest one is finished.
            RealTaskInfo taskInfo = spaceInfo == null ? null : RegisterServices.Instance.GetService<IRealTaskInfoService>()
                .GetTaskInfosByTaskStatus(new string[] { storeCode }, taskType, 2).FirstOrDefault(x => x.spaceCode == spaceInfo.spaceCode);
            if (taskInfo != null)
            {
                finishTask(taskInfo);
            }
            else
            {
                LogHelper.Instance.Info("仓库" + storeCode + "货道" + spaceNo + "完成，但没有执行中的" + (taskType == 1 ? "入库" : "出库") + "任务");
            }
            // The reset runs whether or not a task was found, so an unmatched report is logged
            // once rather than every round; if finishTask throws, the reset is skipped and the
            // report is handled again next round.
            plc.writeInt32ByAddress(address, 0);
        }
    }
}
