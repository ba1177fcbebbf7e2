/*
 * Creates out-store tasks (type 2), either singly for a chosen space or for each outstanding
 * product of an execute plan, and drives them through each store's PLC. Each polling round per
 * store first finishes the tasks the PLC reports at out_store_finish, then dispatches a waiting
 * task only when none is at status 2. A store therefore works on one out-store task at a time.
 * Finishing takes stock down by one and removes the oldest detail row. The class also advances
 * execute-plan completion and notifies the assembly-plan view with the auto-pass state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HighWayIot.Config;
using HighWayIot.Log4net;
using HighWayIot.Plc;
using HighWayIot.Repository.service;
using Talberio.Scada.Model.domain;

namespace Talberio.Scada.Business
{
    /// <summary>
    /// 出库业务：生成出库任务，轮询各仓库PLC下发货道并完成出库
    /// </summary>
    public sealed class OutStoreBusiness
    {
        private static readonly Lazy<OutStoreBusiness> lazy = new Lazy<OutStoreBusiness>(() => new OutStoreBusiness());

        public static OutStoreBusiness Instance
        {
            get { return lazy.Value; }
        }

        public delegate void RefreshOutStoreTask(RealTaskInfo taskInfo);
        public event RefreshOutStoreTask RefreshOutStoreTaskEvent;

        public delegate void RefreshScanMateriaCode(string materialCode, string materialName, string spaceName, string storeCode);
        public event RefreshScanMateriaCode RefreshScanMateriaCodeEvent;

        public delegate void RefreshLogMessage(string message);
        public event RefreshLogMessage RefreshLogMessageEvent;

        public delegate Task RefreshStoreStock();
        public event RefreshStoreStock RefreshStoreStockEvent;

        /// <summary>
        /// isFlag：1 自动下发开启，2 自动下发关闭
        /// </summary>
        public delegate void RefreshAssemblyPlanInit(int isFlag = 0);
        /// <summary>
        /// The argument is 1 when automatic passing is on and 2 when it is off;
        /// NotifyAssemblyPlanInit always passes one of these.
        /// </summary>
        public event RefreshAssemblyPlanInit RefreshAssemblyPlanInitEvent;

        private AppConfig appConfig = AppConfig.Instance;
        private PlcConfig plcConfig = PlcConfig.Instance;
        private LogHelper logHelper = LogHelper.Instance;
        private IRealTaskInfoService taskInfoService = RegisterServices.Instance.GetService<IRealTaskInfoService>();
        private IBaseSpaceInfoService spaceInfoService = RegisterServices.Instance.GetService<IBaseSpaceInfoService>();
        private IBaseSpaceDetailService spaceDetailService = RegisterServices.Instance.GetService<IBaseSpaceDetailService>();
        private IBaseBomInfoService bomInfoService = RegisterServices.Instance.GetService<IBaseBomInfoService>();
        private IExecutePlanInfoService executePlanInfoService = RegisterServices.Instance.GetService<IExecutePlanInfoService>();
        /// <summary>
        /// Keeps the polling round's finish and dispatch from interleaving with a manual finish
        /// from DeleteTaskInfoByTaskCode.
        /// </summary>
        private readonly object locker = new object();
        private Timer timer;

        private OutStoreBusiness() { }

        /// <summary>
        /// 未完成的出库任务
        /// </summary>
        public List<RealTaskInfo> GetOutStoreTask()
        {
            return taskInfoService.GetTaskInfosByTaskType(2).Where(x => x.taskStatus != 3).ToList();
        }

        public string GetMaterialName(string materialCode)
        {
            return InStoreBusiness.Instance.GetMaterialName(materialCode);
        }

        /// <summary>
        /// 货道单个出库：货道库存多于其未完成的出库任务且未锁定出库时生成一个出库任务
        /// </summary>
        public bool OutOnlyOneBySpaceCode(string storeCode, string spaceCode)
        {
            BaseSpaceInfo spaceInfo = spaceInfoService.GetSpaceInfoBySpaceCode(storeCode, spaceCode);
            // Open tasks for the space are counted against its stock, so stock 2 with 2 open tasks
            // refuses a third. A space locked for out-store use also refuses.
            if (spaceInfo == null || spaceInfo.spaceStock <= GetOutStoreTask().Count(x => x.storeCode == storeCode && x.spaceCode == spaceCode) || spaceInfo.outStoreFlag != 0)
            {
                return false;
            }
            // The task is fixed to this space and carries the space's material type and no plan
            // code.
            return AddOutStoreTask(storeCode, spaceCode, spaceInfo.materialType, string.Empty);
        }

        /// <summary>
        /// 下达执行计划的出库任务：每个未完成的产品一个箱壳、一个内胆任务，已有的任务不重复生成
        /// </summary>
        public void OutStoreByExecutePlan(ExecutePlanInfo planInfo)
        {
            AddPlanTasks(planInfo, appConfig.shellMaterialType, appConfig.shellStoreCode);
            AddPlanTasks(planInfo, appConfig.linerMaterialType, appConfig.linerStoreCode);
        }

        private void AddPlanTasks(ExecutePlanInfo planInfo, string materialSubclass, string storeCode)
        {
            BaseMaterialInfo materialInfo = bomInfoService.GetBomMaterial(planInfo.materialCode, materialSubclass);
            if (materialInfo == null)
            {
                PrintLog("执行计划" + planInfo.executePlanCode + "：产品" + planInfo.materialCode + "的BOM中没有小类" + materialSubclass + "的物料");
                return;
            }
            // Existing tasks for this plan in this store are counted. For example, plan 5,
            // complete 1 and 2 existing tasks make the loop run for i = 2 and 3, adding 2 tasks.
            int taskCount = taskInfoService.GetTaskInfosByTaskType(2).Count(x => x.planCode == planInfo.executePlanCode && x.storeCode == storeCode);
            for (int i = taskCount; i < planInfo.planAmount - planInfo.completeAmount; i++)
            {
                AddOutStoreTask(storeCode, string.Empty, materialInfo.MaterialCode, planInfo.executePlanCode);
            }
        }

        /// <summary>
        /// An empty spaceCode leaves the choice of space to DispatchTask. materialCode stays empty
        /// until dispatch records a barcode.
        /// </summary>
        private bool AddOutStoreTask(string storeCode, string spaceCode, string materialType, string planCode)
        {
            RealTaskInfo taskInfo = new RealTaskInfo
            {
                taskCode = Guid.NewGuid().ToString("N"),
                taskType = 2,
                taskStatus = 1,
                storeCode = storeCode,
                spaceCode = spaceCode,
                materialCode = string.Empty,
                materialType = materialType,
                planCode = planCode,
                createTime = DateTime.Now
            };
            bool result = taskInfoService.AddTaskInfo(taskInfo);
            // The UI event is raised even when the add fails.
            RefreshOutStoreTaskEvent?.Invoke(taskInfo);
            return result;
        }

        /// <summary>
        /// 轮询：每轮结束1秒后开始下一轮
        /// </summary>
        public void Start()
        {
            timer = PlcTaskPolling.Start(HandleTask);
        }

        /// <summary>
        /// 各仓库：先处理PLC的出库完成货道，再在没有执行中任务时下发最早的等待任务
        /// </summary>
        public void HandleTask()
        {
            PlcTaskPolling.ForEachStore((storeCode, plc) =>
            {
                lock (locker)
                {
                    // Finishing comes first, so a task the PLC has just completed no longer blocks
                    // DispatchTask in the same round.
                    PlcTaskPolling.FinishTaskByPlc(storeCode, plc, plcConfig.out_store_finish, 2, FinishTask);
                    DispatchTask(storeCode, plc);
                }
            }, "出库任务处理异常");
        }

        /// <summary>
        /// 仓库没有执行中的出库任务时，为最早的等待任务选货道（任务自带的货道，或放该物料、有库存、未锁定出库且无异常的货道）并下发PLC，任务记下将出库的最早物料条码
        /// </summary>
        private void DispatchTask(string storeCode, IPlc plc)
        {
            string[] storeCodes = new string[] { storeCode };
            // Any task of this store already at status 2 stops dispatch, which keeps the PLC on
            // one out-store task at a time.
            if (taskInfoService.GetTaskInfosByTaskStatus(storeCodes, 2, 2).Count > 0)
            {
                return;
            }
            RealTaskInfo taskInfo = taskInfoService.GetTaskInfosByTaskStatus(storeCodes, 2, 1).FirstOrDefault();
            if (taskInfo == null)
            {
                return;
            }
            // A task without a space takes the first matching space in the store's list. A fixed
            // space is used as it stands, with no stock or flag check here.
            BaseSpaceInfo spaceInfo = string.IsNullOrEmpty(taskInfo.spaceCode)
                ? spaceInfoService.GetSpaceInfosByStoreCode(storeCode)
                    .FirstOrDefault(x => x.HoldsMaterial(taskInfo.materialType) && x.spaceStock > 0 && x.outStoreFlag == 0 && x.unusualFlag == 0)
                : spaceInfoService.GetSpaceInfoBySpaceCode(storeCode, taskInfo.spaceCode);
            // With no space, or a failed PLC write, the task stays waiting and is tried again next
            // round.
            if (spaceInfo == null || !plc.writeInt32ByAddress(plcConfig.out_store_space, spaceInfo.objId))
            {
                return;
            }
            // The oldest detail's barcode is recorded as the item expected out; if there is no
            // detail, the task's current code is kept.
            BaseSpaceDetail spaceDetail = spaceDetailService.GetSpaceDetails(storeCode, spaceInfo.spaceCode).FirstOrDefault();
            taskInfo.spaceCode = spaceInfo.spaceCode;
            taskInfo.materialCode = spaceDetail == null ? taskInfo.materialCode : spaceDetail.materialCode;
            taskInfo.taskStatus = 2;
            taskInfoService.UpdateTaskInfo(taskInfo);
            PrintLog("出库任务" + taskInfo.taskCode + "下发货道" + spaceInfo.spaceName);
        }

        /// <summary>
        /// 完成出库任务：货道库存减1，最早入库的物料出库，其条码记为任务条码，任务状态置为完成
        /// </summary>
        private void FinishTask(RealTaskInfo taskInfo)
        {
            // There is no null check, so a missing space throws before the task is completed.
            BaseSpaceInfo spaceInfo = spaceInfoService.GetSpaceInfoBySpaceCode(taskInfo.storeCode, taskInfo.spaceCode);
            spaceInfo.spaceStock--;
            spaceInfoService.UpdateSpaceInfo(spaceInfo);
            // Removing the oldest detail row keeps out-store first-in first-out and matches the
            // barcode recorded at dispatch.
            BaseSpaceDetail spaceDetail = spaceDetailService.GetSpaceDetails(taskInfo.storeCode, taskInfo.spaceCode).FirstOrDefault();
            if (spaceDetail != null)
            {
                spaceDetailService.DeleteSpaceDetailById(spaceDetail.objId);
                taskInfo.materialCode = spaceDetail.materialCode;
            }
            taskInfo.taskStatus = 3;
            taskInfoService.UpdateTaskInfo(taskInfo);

            RefreshScanMateriaCodeEvent?.Invoke(taskInfo.materialCode, GetMaterialName(taskInfo.materialType), spaceInfo.spaceName, taskInfo.storeCode);
            RefreshStoreStockEvent?.Invoke();
            PrintLog("货道" + spaceInfo.spaceName + "出库完成，条码" + taskInfo.materialCode);
        }

        /// <summary>
        /// 删除出库任务；isFinish为true表示货物已出库，先完成该任务再删除
        /// </summary>
        public bool DeleteTaskInfoByTaskCode(string taskCode, bool isFinish)
        {
            try
            {
                RealTaskInfo taskInfo = taskInfoService.GetTaskInfoByTaskCode(taskCode);
                if (taskInfo == null)
                {
                    return false;
                }
                // A task that has no space yet was never dispatched, so it is deleted without any
                // stock change.
                if (isFinish && taskInfo.taskStatus != 3 && !string.IsNullOrEmpty(taskInfo.spaceCode))
                {
                    lock (locker)
                    {
                        FinishTask(taskInfo);
                    }
                }
                bool result = taskInfoService.DeleteTaskInfoById(taskInfo.objId);
                // The notification is sent whenever isFinish is set, even if no finishing happened
                // above.
                if (isFinish)
                {
                    NotifyAssemblyPlanInit();
                }
                return result;
            }
            catch (Exception ex)
            {
                logHelper.Error("删除出库任务" + taskCode + "异常", ex);
                return false;
            }
        }

        /// <summary>
        /// 执行计划完成数量加1，达到计划数量时计划完成；每次都通知装配计划界面刷新
        /// </summary>
        public bool UpdatePlanInfo(string planCode)
        {
            ExecutePlanInfo planInfo = executePlanInfoService.GetExecutePlanInfoByCode(planCode);
            if (planInfo == null)
            {
                return false;
            }
            // For example, plan 3 with complete 2 goes to 3, which marks the plan complete and
            // stamps endTime. Using >= also completes a plan that overshoots.
            planInfo.completeAmount++;
            bool isComplete = planInfo.completeAmount >= planInfo.planAmount;
            if (isComplete)
            {
                planInfo.executeStatus = 3;
                planInfo.endTime = DateTime.Now;
            }
            bool result = executePlanInfoService.UpdateExecutePlanInfo(planInfo);
            NotifyAssemblyPlanInit();
            return result;
        }

        /// <summary>
        /// 通知装配计划界面刷新，并带上自动下发的开关状态
        /// </summary>
        public void NotifyAssemblyPlanInit()
        {
            RefreshAssemblyPlanInitEvent?.Invoke(AssemblyPlanBusiness.Instance.autoFlag ? 1 : 2);
        }

        private void PrintLog(string message)
        {
            logHelper.Info(message);
            RefreshLogMessageEvent?.Invoke(message);
        }
    }
}
