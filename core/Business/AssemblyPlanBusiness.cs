/*
 * Turns production plans into execute plans and manages the queue of execute plans. A new execute
 * plan is created at status 1 (waiting) and takes the next executeOrder. Reordering swaps the
 * executeOrder values of neighbouring plans. Passing a plan sets it to status 2 (executing) and
 * asks OutStoreBusiness to create its out-store tasks; OutStoreBusiness.UpdatePlanInfo later sets
 * status 3 (complete). Every changing method then re-reads the plans through
 * GetEexecutePlanInfosByProductLineCode, which raises RefreshExecutePlanInfoEvent.
 * AutomaticDownpass is a blocking loop that passes a waiting plan whenever none is executing, for
 * as long as autoFlag stays true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HighWayIot.Log4net;
using HighWayIot.Repository.service;
using Talberio.Scada.Model.domain;

namespace Talberio.Scada.Business
{
    /// <summary>
    /// 装配计划业务：生产计划下达为执行计划，执行计划排序、下发与自动下发
    /// </summary>
    public sealed class AssemblyPlanBusiness
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates the single instance on first access to Instance, and its default
        /// mode makes that creation thread-safe.
        /// </summary>
        private static readonly Lazy<AssemblyPlanBusiness> lazy = new Lazy<AssemblyPlanBusiness>(() => new AssemblyPlanBusiness());

        public static AssemblyPlanBusiness Instance
        {
            get { return lazy.Value; }
        }

        public delegate void RefreshExecutePlanInfo(List<ExecutePlanInfo> executePlanInfos);
        /// <summary>
        /// Raised with the full plan list each time plans are read through
        /// GetEexecutePlanInfosByProductLineCode, which includes after every add, swap, delete and
        /// pass.
        /// </summary>
        public event RefreshExecutePlanInfo RefreshExecutePlanInfoEvent;

        /// <summary>
        /// 自动下发开关
        /// </summary>
        public bool autoFlag { get; set; }

        private LogHelper logHelper = LogHelper.Instance;
        /// <summary>
        /// Each service is resolved from RegisterServices only once, when the singleton is
        /// constructed.
        /// </summary>
        private IProductPlanInfoService productPlanInfoService = RegisterServices.Instance.GetService<IProductPlanInfoService>();
        private IExecutePlanInfoService executePlanInfoService = RegisterServices.Instance.GetService<IExecutePlanInfoService>();
        private IBaseBomInfoService bomInfoService = RegisterServices.Instance.GetService<IBaseBomInfoService>();
        private IBaseSpaceInfoService spaceInfoService = RegisterServices.Instance.GetService<IBaseSpaceInfoService>();
        private ICodeBindingRecordServices codeBindingRecordServices = RegisterServices.Instance.GetService<ICodeBindingRecordServices>();

        private AssemblyPlanBusiness() { }

        /// <summary>
        /// 产线的生产计划，产线为空时返回全部
        /// </summary>
        public List<ProductPlanInfo> GetProductPlanInfosByProductLineCode(string productLineCode)
        {
            return productPlanInfoService.GetProductPlanInfos(productLineCode);
        }

        /// <summary>
        /// 产品BOM中该小类的物料在仓库货道中的库存是否够数量
        /// </summary>
        public bool JudgmentStock(ProductPlanInfo planInfo, int amount, string materialSubclass, string storeCode)
        {
            // If the product's BOM has no material of this subclass, the stock counts as
            // insufficient and no space is read.
            BaseMaterialInfo materialInfo = bomInfoService.GetBomMaterial(planInfo.materialCode, materialSubclass);
            if (materialInfo == null)
            {
                return false;
            }
            // Stock is summed over every space in the store that holds the material, so stock
            // split across spaces counts together. For example, spaces holding 3 and 4 against an
            // amount of 6 give true. Open out-store tasks are not subtracted.
            int stock = spaceInfoService.GetSpaceInfosByStoreCode(storeCode).Where(x => x.HoldsMaterial(materialInfo.MaterialCode)).Sum(x => x.spaceStock);
            return stock >= amount;
        }

        /// <summary>
        /// 生产计划下达：新建一个等待中的执行计划，排在最后
        /// </summary>
        public bool PlanTransmitByProductPlan(string planCode, int amount)
        {
            // An unknown plan code returns false and adds nothing.
            ProductPlanInfo productPlanInfo = productPlanInfoService.GetProductPlanInfoByPlanCode(planCode);
            if (productPlanInfo == null)
            {
                return false;
            }
            // The plans are read before the add, so the new plan goes after all existing ones,
            // completed plans included. For example, orders 1, 2 and 5 give 6, and an empty table
            // starts at 1.
            List<ExecutePlanInfo> planInfos = executePlanInfoService.GetExecutePlanInfos();
            bool result = executePlanInfoService.AddExecutePlanInfo(new ExecutePlanInfo
            {
                executePlanCode = Guid.NewGuid().ToString("N"),
                planCode = productPlanInfo.planCode,
                orderCode = productPlanInfo.orderCode,
                materialCode = productPlanInfo.materialCode,
                materialName = productPlanInfo.materialName,
                planAmount = amount,
                completeAmount = 0,
                executeOrder = planInfos.Count == 0 ? 1 : planInfos.Max(x => x.executeOrder) + 1,
                executeStatus = 1
            });
            // The refresh runs whether or not the add succeeded.
            GetEexecutePlanInfosByProductLineCode();
            return result;
        }

        /// <summary>
        /// 执行计划，按执行顺序；同时通知界面刷新
        /// </summary>
        public List<ExecutePlanInfo> GetEexecutePlanInfosByProductLineCode()
        {
            List<ExecutePlanInfo> planInfos = executePlanInfoService.GetExecutePlanInfos();
            RefreshExecutePlanInfoEvent?.Invoke(planInfos);
            return planInfos;
        }

        /// <summary>
        /// 与列表中的上一个计划交换执行顺序
        /// </summary>
        public bool ExecutePlanInfo_MoveUp(List<ExecutePlanInfo> planInfos, string executePlanCode)
        {
            // Works on the order of the list passed in, not on the executeOrder values. Not found
            // (-1) or already first (0) returns false without touching storage.
            int index = planInfos.FindIndex(x => x.executePlanCode == executePlanCode);
            return index > 0 && SwapExecuteOrder(planInfos[index], planInfos[index - 1]);
        }

        /// <summary>
        /// 与列表中的下一个计划交换执行顺序
        /// </summary>
        public bool ExecutePlanInfo_MoveDown(List<ExecutePlanInfo> planInfos, string executePlanCode)
        {
            int index = planInfos.FindIndex(x => x.executePlanCode == executePlanCode);
            // Not found, or already last, returns false without touching storage.
            return index >= 0 && index < planInfos.Count - 1 && SwapExecuteOrder(planInfos[index], planInfos[index + 1]);
        }

        /// <summary>
        /// Each plan receives the other's executeOrder from the in-memory objects, so orders 3 and
        /// 4 become 4 and 3. The second update is skipped if the first fails. The caller's list
        /// objects keep their old values until the refresh event delivers a new list.
        /// </summary>
        private bool SwapExecuteOrder(ExecutePlanInfo planInfo, ExecutePlanInfo otherPlanInfo)
        {
            bool result = executePlanInfoService.UpdateExecuteOrder(planInfo.executePlanCode, otherPlanInfo.executeOrder)
                && executePlanInfoService.UpdateExecuteOrder(otherPlanInfo.executePlanCode, planInfo.executeOrder);
            GetEexecutePlanInfosByProductLineCode();
            return result;
        }

        public bool ExecutePlanInfo_Delete(string executePlanCode)
        {
            // The refresh below runs even if the delete fails.
            bool result = executePlanInfoService.DeleteExecutePlanInfoByCode(executePlanCode);
            GetEexecutePlanInfosByProductLineCode();
            return result;
        }

        /// <summary>
        /// 下发执行计划：当前计划改回等待，所选计划开始执行并生成出库任务；计划不存在时返回null
        /// </summary>
        public ExecutePlanInfo ExecutePlanInfo_NextPass(string executePlanCode, string currentPlanCode)
        {
            // A missing selected plan returns null before the current plan is touched.
            ExecutePlanInfo planInfo = executePlanInfoService.GetExecutePlanInfoByCode(executePlanCode);
            if (planInfo == null)
            {
                return null;
            }
            ExecutePlanInfo currentPlanInfo = executePlanInfoService.GetExecutePlanInfoByCode(currentPlanCode);
            // Only a current plan that is executing goes back to waiting; if the lookup finds
            // nothing, this step is skipped.
            if (currentPlanInfo != null && currentPlanInfo.executeStatus == 2)
            {
                currentPlanInfo.executeStatus = 1;
                executePlanInfoService.UpdateExecutePlanInfo(currentPlanInfo);
            }
            planInfo.executeStatus = 2;
            // beginTime is overwritten on every pass, so a plan that is passed again gets a new
            // start time.
            planInfo.beginTime = DateTime.Now;
            executePlanInfoService.UpdateExecutePlanInfo(planInfo);
            // OutStoreByExecutePlan counts the tasks that already exist for this plan per store,
            // so passing the same plan again adds only the missing tasks.
            OutStoreBusiness.Instance.OutStoreByExecutePlan(planInfo);
            GetEexecutePlanInfosByProductLineCode();
            return planInfo;
        }

        /// <summary>
        /// 自动下发：开关打开期间，没有执行中的计划时下发下一个等待的计划，没有等待的计划时关闭开关
        /// </summary>
        public void AutomaticDownpass()
        {
            // Loops every second, blocking its caller until autoFlag becomes false, so it belongs
            // on its own thread.
            while (autoFlag)
            {
                try
                {
                    List<ExecutePlanInfo> planInfos = executePlanInfoService.GetExecutePlanInfos();
                    // Nothing is passed while any plan has status 2. A plan leaves that status
                    // when UpdatePlanInfo completes it or when another pass sets it back to 1.
                    if (!planInfos.Any(x => x.executeStatus == 2))
                    {
                        // Takes the first waiting plan in the order the service returns.
                        ExecutePlanInfo planInfo = planInfos.FirstOrDefault(x => x.executeStatus == 1);
                        if (planInfo == null)
                        {
                            // With no waiting plan left, the loop ends after this round, and the
                            // notification below reports 2 (off).
                            autoFlag = false;
                        }
                        else
                        {
                            ExecutePlanInfo_NextPass(planInfo.executePlanCode, null);
                        }
                        // Sent in every round where nothing is executing, carrying the current
                        // value of autoFlag.
                        OutStoreBusiness.Instance.NotifyAssemblyPlanInit();
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged and the loop keeps polling.
                    logHelper.Error("自动下发执行计划异常", ex);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 各物料完成数量：MATERIAL_NAME, PRODUCT_AMOUNT
        /// </summary>
        public List<dynamic> GetMaterialStats()
        {
            return executePlanInfoService.GetMaterialStats();
        }

        /// <summary>
        /// 当日每小时绑定数量：PRODUCT_HOUR, PRODUCT_AMOUNT
        /// </summary>
        public List<dynamic> GetHourAmount()
        {
            return codeBindingRecordServices.GetHourAmount();
        }
    }
}
