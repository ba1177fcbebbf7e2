/*
 * Completes in-store tasks that the PLCs report as finished. Start hands HandleTask to
 * PlcTaskPolling, and each round passes every store's PLC, the in_store_finish address, task type
 * 1 and FinishTask to PlcTaskPolling.FinishTaskByPlc. InStoreBusiness.DeleteTaskInfoByTaskCode
 * also calls FinishTask when a task is deleted as finished. After each completion, the class
 * refreshes the stock view of the matching store and raises an alarm when the space is nearly
 * full.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using HighWayIot.Config;
using HighWayIot.Repository.service;
using Talberio.Scada.Model.domain;

namespace Talberio.Scada.Business
{
    /// <summary>
    /// 入库完成处理：轮询各仓库PLC的入库完成货道，完成该货道执行中的入库任务
    /// </summary>
    public sealed class InStoreTaskHandle
    {
        private static readonly Lazy<InStoreTaskHandle> lazy = new Lazy<InStoreTaskHandle>(() => new InStoreTaskHandle());

        public static InStoreTaskHandle Instance
        {
            get { return lazy.Value; }
        }

        public delegate Task RefreshShellStock();
        public event RefreshShellStock RefreshShellStockEvent;

        public delegate Task RefreshLinerStock();
        public event RefreshLinerStock RefreshLinerStockEvent;

        public delegate void SpaceCapacityAlarm(string storeCode, string spaceName);
        public event SpaceCapacityAlarm SpaceCapacityAlarmEvent;

        private AppConfig appConfig = AppConfig.Instance;
        private PlcConfig plcConfig = PlcConfig.Instance;
        private InStoreBusiness inStoreBusiness = InStoreBusiness.Instance;
        private IRealTaskInfoService taskInfoService = RegisterServices.Instance.GetService<IRealTaskInfoService>();
        private IBaseSpaceInfoService spaceInfoService = RegisterServices.Instance.GetService<IBaseSpaceInfoService>();
        private IBaseSpaceDetailService spaceDetailService = RegisterServices.Instance.GetService<IBaseSpaceDetailService>();
        /// <summary>
        /// Serializes the read-increment-write of spaceStock, so a polling completion and a manual
        /// one do not lose an increment. It guards only this class; OutStoreBusiness uses its own
        /// lock.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Keeping the reference stops the System.Threading.Timer from being garbage-collected
        /// while polling runs.
        /// </summary>
        private Timer timer;

        private InStoreTaskHandle() { }

        /// <summary>
        /// 轮询：每轮结束1秒后开始下一轮
        /// </summary>
        public void Start()
        {
            timer = PlcTaskPolling.Start(HandleTask);
        }

        /// <summary>
        /// 读取各仓库PLC的入库完成货道号，完成该货道执行中的入库任务后将地址复位为0
        /// </summary>
        public void HandleTask()
        {
            PlcTaskPolling.ForEachStore((storeCode, plc) =>
                PlcTaskPolling.FinishTaskByPlc(storeCode, plc, plcConfig.in_store_finish, 1, FinishTask), "入库完成处理异常");
        }

        /// <summary>
        /// 完成入库任务：货道库存加1，记录货道明细，任务状态置为完成
        /// </summary>
        public void FinishTask(RealTaskInfo taskInfo)
        {
            BaseSpaceInfo spaceInfo;
            lock (locker)
            {
                // There is no null check, so a missing space throws to the caller before the task
                // is marked complete.
                spaceInfo = spaceInfoService.GetSpaceInfoBySpaceCode(taskInfo.storeCode, taskInfo.spaceCode);
                spaceInfo.spaceStock++;
                spaceInfoService.UpdateSpaceInfo(spaceInfo);
                // One detail row is added per stored item, holding the full barcode;
                // OutStoreBusiness consumes these rows oldest first.
                spaceDetailService.AddSpaceDetail(new BaseSpaceDetail
                {
                    storeCode = taskInfo.storeCode,
                    spaceCode = taskInfo.spaceCode,
                    materialCode = taskInfo.materialCode,
                    materialType = taskInfo.materialType,
                    materialName = inStoreBusiness.GetMaterialName(taskInfo.materialType),
                    createTime = DateTime.Now
                });
                taskInfo.taskStatus = 3;
                taskInfoService.UpdateTaskInfo(taskInfo);
            }

            // Any store other than the shell store refreshes the liner stock.
            if (taskInfo.storeCode == appConfig.shellStoreCode)
            {
                RefreshShellStockEvent?.Invoke();
            }
            else
            {
                RefreshLinerStockEvent?.Invoke();
            }
            inStoreBusiness.OnRefreshInStoreTask(taskInfo, true);
            // Alarms when one or no slot is left; for example, capacity 10 and stock 9 leave 1,
            // which raises it.
            if (spaceInfo.spaceCapacity - spaceInfo.spaceStock <= 1)
            {
                SpaceCapacityAlarmEvent?.Invoke(taskInfo.storeCode, spaceInfo.spaceName);
            }
        }
    }
}
