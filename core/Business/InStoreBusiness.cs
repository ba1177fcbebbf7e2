/*
 * Handles a scanned in-store barcode. It picks the store from the scanner IP, cuts the material
 * code out of the barcode, chooses a space, and stores a type-1 task. It then writes the space
 * objId to that store's PLC, raising the task to status 2 if the write succeeds.
 * InStoreTaskHandle.FinishTask later sets status 3. Events pass the scan, the task and log text to
 * the UI. GetMaterialName is also used by InStoreTaskHandle and OutStoreBusiness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HighWayIot.Config;
using HighWayIot.Log4net;
using HighWayIot.Plc;
using HighWayIot.Repository.service;
using Talberio.Scada.Model.domain;

namespace Talberio.Scada.Business
{
    /// <summary>
    /// 入库业务：扫码分配货道并生成入库任务
    /// </summary>
    public sealed class InStoreBusiness
    {
        private static readonly Lazy<InStoreBusiness> lazy = new Lazy<InStoreBusiness>(() => new InStoreBusiness());

        public static InStoreBusiness Instance
        {
            get { return lazy.Value; }
        }

        public delegate void RefreshInStoreTask(RealTaskInfo taskInfo, bool isFinish = false);
        public event RefreshInStoreTask RefreshInStoreTaskEvent;

        public delegate void RefreshScanMateriaCode(string materialCode, string materialName, string spaceName, string storeCode);
        public event RefreshScanMateriaCode RefreshScanMateriaCodeEvent;

        public delegate void RefreshLogMessage(string message);
        public event RefreshLogMessage RefreshLogMessageEvent;

        private AppConfig appConfig = AppConfig.Instance;
        private PlcConfig plcConfig = PlcConfig.Instance;
        private LogHelper logHelper = LogHelper.Instance;
        private PlcPool plcPool = PlcPool.Instance;
        private IRealTaskInfoService taskInfoService = RegisterServices.Instance.GetService<IRealTaskInfoService>();
        private IBaseSpaceInfoService spaceInfoService = RegisterServices.Instance.GetService<IBaseSpaceInfoService>();
        private IBaseMaterialInfoService materialInfoService = RegisterServices.Instance.GetService<IBaseMaterialInfoService>();

        private InStoreBusiness() { }

        /// <summary>
        /// 扫码入库：按扫码器确定仓库，条码第8位起10位为物料编码，选该物料可入的最满货道（库存加未完成的入库任务）
        /// </summary>
        public void InStore(string code, string ip)
        {
            try
            {
                // Any IP other than the shell scanner's maps to the liner store.
                string storeCode = ip == appConfig.shellHikRobotIp ? appConfig.shellStoreCode : appConfig.linerStoreCode;
                // Needs at least 17 characters; for example, "ABCDEFG0123456789XY" yields
                // "0123456789". A shorter code throws ArgumentOutOfRangeException, which the catch
                // below logs, and no task is created.
                string materialCode = code.Substring(7, 10);
                List<RealTaskInfo> openTasks = GetInStoreTask();
                // Load is stock plus the open in-store tasks already aimed at the space, so
                // repeated scans before completion do not overfill it. For example, stock 8, one
                // open task and capacity 10 give load 9, which still qualifies; the next scan then
                // sees 10 and skips the space.
                Func<BaseSpaceInfo, int> load = x => x.spaceStock + openTasks.Count(t => t.storeCode == x.storeCode && t.spaceCode == x.spaceCode);
                // Of the spaces that are not locked for in-store use and not abnormal, the fullest
                // is taken, so one space fills before another starts. Ties keep the order the
                // service returns.
                BaseSpaceInfo spaceInfo = spaceInfoService.GetSpaceInfosByStoreCode(storeCode)
                    .Where(x => x.HoldsMaterial(materialCode) && load(x) < x.spaceCapacity && x.inStoreFlag == 0 && x.unusualFlag == 0)
                    .OrderByDescending(load)
                    .FirstOrDefault();
                if (spaceInfo == null)
                {
                    PrintLog("条码" + code + "：物料" + materialCode + "没有可入库的货道，未生成入库任务");
                    return;
                }

                // materialCode holds the whole barcode, and materialType holds the 10-character
                // code cut out of it.
                RealTaskInfo taskInfo = new RealTaskInfo
                {
                    taskCode = Guid.NewGuid().ToString("N"),
                    taskType = 1,
                    taskStatus = 1,
                    storeCode = storeCode,
                    spaceCode = spaceInfo.spaceCode,
                    materialCode = code,
                    materialType = materialCode,
                    planCode = string.Empty,
                    createTime = DateTime.Now
                };
                // The task is saved before the PLC write, so a failed write leaves a status-1 task
                // that still counts in the load.
                taskInfoService.AddTaskInfo(taskInfo);
                // A store with no PLC in the pool, or a failed write, keeps the task at status 1,
                // and the log line below says so.
                if (plcPool.GetAll().TryGetValue(storeCode, out IPlc plc) && plc.writeInt32ByAddress(plcConfig.in_store_space, spaceInfo.objId))
                {
                    taskInfo.taskStatus = 2;
                    taskInfoService.UpdateTaskInfo(taskInfo);
                }

                RefreshScanMateriaCodeEvent?.Invoke(code, GetMaterialName(materialCode), spaceInfo.spaceName, storeCode);
                OnRefreshInStoreTask(taskInfo, false);
                PrintLog("条码" + code + "入库，分配货道" + spaceInfo.spaceName + (taskInfo.taskStatus == 2 ? "" : "，货道下发PLC失败"));
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the barcode, and nothing is rethrown.
                logHelper.Error("条码" + code + "入库异常", ex);
            }
        }

        /// <summary>
        /// 未完成的入库任务
        /// </summary>
        public List<RealTaskInfo> GetInStoreTask()
        {
            // Status 1 and 2 tasks both count as unfinished.
            return taskInfoService.GetTaskInfosByTaskType(1).Where(x => x.taskStatus != 3).ToList();
        }

        /// <summary>
        /// 全部货道库存
        /// </summary>
        public List<BaseSpaceInfo> GetStock()
        {
            return spaceInfoService.GetSpaceInfos();
        }

        public BaseSpaceInfo getSpaceBySpaceCode(string storeCode, string spaceCode)
        {
            return spaceInfoService.GetSpaceInfoBySpaceCode(storeCode, spaceCode);
        }

        /// <summary>
        /// 物料编码对应的物料名称，未知编码返回空
        /// </summary>
        public string GetMaterialName(string materialCode)
        {
            BaseMaterialInfo materialInfo = materialInfoService.GetMaterialInfoByType(materialCode);
            // An unknown code gives an empty string instead of null.
            return materialInfo == null ? string.Empty : materialInfo.MaterialName;
        }

        /// <summary>
        /// 删除入库任务；isFinish为true时先按PLC完成的方式完成该任务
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
                // Finishing runs the same stock increment and detail record as a PLC completion. A
                // task already at status 3 is not finished twice.
                if (isFinish && taskInfo.taskStatus != 3)
                {
                    InStoreTaskHandle.Instance.FinishTask(taskInfo);
                }
                // The row is deleted whether or not it was finished first.
                return taskInfoService.DeleteTaskInfoById(taskInfo.objId);
            }
            catch (Exception ex)
            {
                logHelper.Error("删除入库任务" + taskCode + "异常", ex);
                return false;
            }
        }

        /// <summary>
        /// Internal so that InStoreTaskHandle can raise the UI event after a PLC completion.
        /// </summary>
        internal void OnRefreshInStoreTask(RealTaskInfo taskInfo, bool isFinish)
        {
            RefreshInStoreTaskEvent?.Invoke(taskInfo, isFinish);
        }

        /// <summary>
        /// Writes to the log and also forwards the text to the UI log event.
        /// </summary>
        private void PrintLog(string message)
        {
            logHelper.Info(message);
            RefreshLogMessageEvent?.Invoke(message);
        }
    }
}
