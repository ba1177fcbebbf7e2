/*
 * Exercises the assembly-plan and out-store businesses against the database that TestDb prepares,
 * and plays the PLC by writing its addresses from the test. The constructor seeds product
 * P000000001 with the shell and liner codes that the assertions later expect, plus two product
 * plans of 5 and 3 units on two lines. The businesses are shared Instance objects, so each test
 * subscribes to their events only inside try/finally and always removes its handlers, keeping them
 * out of other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using Xunit;

namespace Talberio.Scada.Tests
{
    /// <summary>
    /// The out-store side and the assembly plans: release, dispatch and finish through the stand-in
    /// PLC, manual finish, plan order, plan progress, automatic release and the statistics rows.
    /// </summary>
    public class AssemblyPlanTests : TestDb
    {
        private readonly AssemblyPlanBusiness plans = AssemblyPlanBusiness.Instance;
        private readonly OutStoreBusiness outStore = OutStoreBusiness.Instance;

        public AssemblyPlanTests()
        {
            AddProduct("P000000001", "S000000001", "L000000001");
            Execute(@"INSERT INTO PRODUCT_PLAN_INFO (PLAN_CODE, ORDER_CODE, MATERIAL_CODE, MATERIAL_NAME, PLAN_AMOUNT, PRODUCT_LINE_CODE)
                      VALUES ('PP1', 'O1', 'P000000001', '冰箱,M1,成品', 5, 'LINE1'), ('PP2', 'O2', 'P000000001', '冰箱,M1,成品', 3, 'LINE2')");
        }

        private List<ExecutePlanInfo> ExecutePlans() => plans.GetEexecutePlanInfosByProductLineCode();

        /// <summary>
        /// Tasks of type 2, which the assertions treat as the out-store tasks.
        /// </summary>
        private List<RealTaskInfo> OutTasks() => TaskInfoBusiness.Instance.GetTaskInfos(2);

        [Fact]
        public void Transmit_AddsAWaitingPlanLast_AndStockIsJudgedThroughTheBom()
        {
            // XK01 holds 2 shell items. XK02 holds 1 item of another material but has the shell
            // code in its type B slot. ND01 holds 4 liner items.
            AddLane(Shell, "XK01", 10, 2, "S000000001");
            AddLane(Shell, "XK02", 10, 1, "S000000009", typeB: "S000000001");
            AddLane(Liner, "ND01", 10, 4, "L000000001");
            ProductPlanInfo plan = plans.GetProductPlanInfosByProductLineCode("LINE1").Single();
            Assert.Equal(2, plans.GetProductPlanInfosByProductLineCode("").Count);

            // For shells, 3 units pass and 4 fail, so both lanes count (2 + 1 = 3). For liners, 4
            // pass and 5 fail against ND01's stock.
            Assert.True(plans.JudgmentStock(plan, 3, Config.shellMaterialType, Shell));
            Assert.False(plans.JudgmentStock(plan, 4, Config.shellMaterialType, Shell));
            Assert.True(plans.JudgmentStock(plan, 4, Config.linerMaterialType, Liner));
            Assert.False(plans.JudgmentStock(plan, 5, Config.linerMaterialType, Liner));

            List<ExecutePlanInfo> raised = null;
            // Keeps the list passed by the last refresh event, which is checked after the
            // releases.
            AssemblyPlanBusiness.RefreshExecutePlanInfo onPlans = list => raised = list;
            plans.RefreshExecutePlanInfoEvent += onPlans;
            try
            {
                Assert.True(plans.PlanTransmitByProductPlan("PP2", 2));
                Assert.True(plans.PlanTransmitByProductPlan("PP1", 3));
                // An unknown plan code releases nothing and returns false.
                Assert.False(plans.PlanTransmitByProductPlan("NONE", 3));
            }
            finally
            {
                plans.RefreshExecutePlanInfoEvent -= onPlans;
            }
            // The event list is in execution order, so PP1, released later, comes after PP2.
            Assert.Equal(new[] { "PP2", "PP1" }, raised.Select(x => x.planCode));
            ExecutePlanInfo last = raised[1];
            // A released plan starts waiting at status 1 with nothing completed, and carries the
            // order and material of its product plan.
            Assert.Equal((3, 0, 1, "O1", "P000000001"), (last.planAmount, last.completeAmount, last.executeStatus, last.orderCode, last.materialCode));
            Assert.True(last.executeOrder > raised[0].executeOrder);
        }

        [Fact]
        public void NextPass_ExecutesThePlan_AndWritesOneShellAndOneLinerTaskPerUnitLeft()
        {
            plans.PlanTransmitByProductPlan("PP1", 3);
            plans.PlanTransmitByProductPlan("PP2", 2);
            // PP1 is released first, so list[0] is its 3-unit plan and list[1] is PP2's 2-unit
            // plan.
            List<ExecutePlanInfo> list = ExecutePlans();
            List<RealTaskInfo> raised = new List<RealTaskInfo>();
            OutStoreBusiness.RefreshOutStoreTask onTask = task => raised.Add(task);
            outStore.RefreshOutStoreTaskEvent += onTask;
            try
            {
                // Starting a plan sets status 2 and a begin time, and raises one event per created
                // task. Its 3 units give 3 shell tasks plus 3 liner tasks, 6 in all.
                ExecutePlanInfo first = plans.ExecutePlanInfo_NextPass(list[0].executePlanCode, null);
                Assert.Equal(2, first.executeStatus);
                Assert.NotNull(first.beginTime);
                Assert.Equal(6, raised.Count);

                // Counts one unit of the first plan as done before the switches below.
                outStore.UpdatePlanInfo(list[0].executePlanCode);
                // Starting the second plan with the first passed as the second argument returns a
                // plan.
                Assert.NotNull(plans.ExecutePlanInfo_NextPass(list[1].executePlanCode, list[0].executePlanCode));
                // An unknown plan code returns null.
                Assert.Null(plans.ExecutePlanInfo_NextPass("NONE", list[1].executePlanCode));
                // Switching back leaves the first plan executing and the second waiting, as the
                // status check below shows.
                plans.ExecutePlanInfo_NextPass(list[0].executePlanCode, list[1].executePlanCode);
            }
            finally
            {
                outStore.RefreshOutStoreTaskEvent -= onTask;
            }

            Assert.Equal(new[] { 2, 1 }, ExecutePlans().Select(x => x.executeStatus));
            var byPlanAndStore = OutTasks().GroupBy(x => (x.planCode, x.storeCode)).ToDictionary(g => g.Key, g => g.Count());
            // The first plan was started twice with one unit counted in between, yet it holds only
            // 3 shell and 3 liner tasks, so starting it again adds no second full set. The second
            // plan keeps its 2 plus 2 tasks after going back to waiting.
            Assert.Equal(3, byPlanAndStore[(list[0].executePlanCode, Shell)]);
            Assert.Equal(3, byPlanAndStore[(list[0].executePlanCode, Liner)]);
            Assert.Equal(2, byPlanAndStore[(list[1].executePlanCode, Shell)]);
            Assert.Equal(2, byPlanAndStore[(list[1].executePlanCode, Liner)]);
            // Each task names the material for its store: the shell code in the shell store and
            // the liner code in the liner store.
            Assert.All(OutTasks().Where(x => x.storeCode == Shell), x => Assert.Equal("S000000001", x.materialType));
            Assert.All(OutTasks().Where(x => x.storeCode == Liner), x => Assert.Equal("L000000001", x.materialType));
        }

        [Fact]
        public void PlcDispatchAndFinish_TakeTheOldestItemOfALaneHoldingTheMaterial()
        {
            // XK01 is empty and XK02 has its out-store flag set, so only XK03, which holds the
            // shell code in its type C slot, can serve the shell task.
            AddLane(Shell, "XK01", 10, 0, "S000000001");
            AddLane(Shell, "XK02", 10, 2, "S000000001", outFlag: 1);
            int laneNo = AddLane(Shell, "XK03", 10, 2, "S000000009", typeC: "S000000001");
            // Barcode 1 is stored five minutes before barcode 2, so it is the older item and must
            // go out first.
            AddDetail(Shell, "XK03", Barcode("S000000001", 2), DateTime.Now);
            AddDetail(Shell, "XK03", Barcode("S000000001", 1), DateTime.Now.AddMinutes(-5));
            plans.PlanTransmitByProductPlan("PP1", 2);
            plans.ExecutePlanInfo_NextPass(ExecutePlans()[0].executePlanCode, null);
            List<string> scans = new List<string>();
            int stockRefreshes = 0;
            OutStoreBusiness.RefreshScanMateriaCode onScan = (code, name, space, store) => scans.Add(code + "|" + space + "|" + store);
            OutStoreBusiness.RefreshStoreStock onStock = () => { stockRefreshes++; return Task.CompletedTask; };
            outStore.RefreshScanMateriaCodeEvent += onScan;
            outStore.RefreshStoreStockEvent += onStock;
            try
            {
                // The first pass writes XK03's lane number to the out-store lane address for the
                // PLC to act on.
                outStore.HandleTask();
                Assert.Equal(laneNo, PlcOf(Shell).readInt32ByAddress(Plc.out_store_space));
                // the executing task shows the barcode of the lane's oldest item, the one that goes out
                Assert.Single(outStore.GetOutStoreTask(), x => x.storeCode == Shell && x.taskStatus == 2 && x.spaceCode == "XK03"
                    && x.materialCode == Barcode("S000000001", 1));
                // No liner lane exists, so the liner tasks stay waiting.
                Assert.All(outStore.GetOutStoreTask().Where(x => x.storeCode == Liner), x => Assert.Equal(1, x.taskStatus));

                // A second pass while the first shell task is still running starts no second shell
                // task.
                outStore.HandleTask();
                Assert.Single(outStore.GetOutStoreTask(), x => x.storeCode == Shell && x.taskStatus == 2);

                // The test plays the PLC reporting that lane as finished by writing its number to
                // the finish address.
                PlcOf(Shell).writeInt32ByAddress(Plc.out_store_finish, laneNo);
                // This pass books the finish. XK03's stock drops from 2 to 1 and the old barcode
                // leaves the lane details. The task is marked done with that barcode and the
                // finish address is reset to 0. One scan event and one stock refresh fire, and the
                // plan's other shell task becomes the executing one.
                outStore.HandleTask();
            }
            finally
            {
                outStore.RefreshScanMateriaCodeEvent -= onScan;
                outStore.RefreshStoreStockEvent -= onStock;
            }

            Assert.Equal(1, Lane(Shell, "XK03").spaceStock);
            Assert.Equal(Barcode("S000000001", 2), QueryOne<string>("SELECT MATERIAL_CODE FROM BASE_SPACE_DETAIL"));
            RealTaskInfo done = OutTasks().Single(x => x.taskStatus == 3);
            Assert.Equal(Barcode("S000000001", 1), done.materialCode);
            Assert.Equal(0, PlcOf(Shell).readInt32ByAddress(Plc.out_store_finish));
            Assert.Equal(new[] { Barcode("S000000001", 1) + "|XK03货道|" + Shell }, scans);
            Assert.Equal(1, stockRefreshes);
            Assert.Single(outStore.GetOutStoreTask(), x => x.storeCode == Shell && x.taskStatus == 2);
        }

        [Fact]
        public void OutOneItem_OnlyFromALaneWithStockLeftOverItsOpenTasksAndNoOutStoreLock()
        {
            AddLane(Liner, "ND01", 10, 1, "L000000001");
            AddLane(Liner, "ND02", 10, 0, "L000000001");
            AddLane(Liner, "ND03", 10, 3, "L000000001", outFlag: 1);

            // ND01 holds one item, so the first manual out claims it. The second request is
            // refused because the open task already covers the lane's whole stock.
            Assert.True(outStore.OutOnlyOneBySpaceCode(Liner, "ND01"));
            Assert.False(outStore.OutOnlyOneBySpaceCode(Liner, "ND01"));
            // Requests are also refused for an empty lane, a lane locked by its out-store flag and
            // an unknown lane code.
            Assert.False(outStore.OutOnlyOneBySpaceCode(Liner, "ND02"));
            Assert.False(outStore.OutOnlyOneBySpaceCode(Liner, "ND03"));
            Assert.False(outStore.OutOnlyOneBySpaceCode(Liner, "ND99"));

            // Only the one accepted request produced a task, waiting at status 1 with the lane's
            // material.
            RealTaskInfo task = Assert.Single(outStore.GetOutStoreTask());
            Assert.Equal(("ND01", "L000000001", 1), (task.spaceCode, task.materialType, task.taskStatus));
        }

        [Fact]
        public void DeleteTask_WithFinishTakesTheGoodsOut_WithoutOnlyDeletes()
        {
            AddLane(Liner, "ND01", 10, 2, "L000000001");
            AddDetail(Liner, "ND01", Barcode("L000000001", 1), DateTime.Now);
            AddDetail(Liner, "ND01", Barcode("L000000001", 2), DateTime.Now);
            outStore.OutOnlyOneBySpaceCode(Liner, "ND01");
            outStore.OutOnlyOneBySpaceCode(Liner, "ND01");
            List<RealTaskInfo> tasks = outStore.GetOutStoreTask();
            List<int> flags = new List<int>();
            OutStoreBusiness.RefreshAssemblyPlanInit onInit = flag => flags.Add(flag);
            outStore.RefreshAssemblyPlanInitEvent += onInit;
            try
            {
                // Deleting with the finish flag books the item as taken. Stock drops from 2 to 1,
                // the first barcode is removed, and a plan-refresh event fires with flag 2.
                Assert.True(outStore.DeleteTaskInfoByTaskCode(tasks[0].taskCode, true));
                Assert.Equal(1, Lane(Liner, "ND01").spaceStock);
                Assert.Equal(Barcode("L000000001", 2), QueryOne<string>("SELECT MATERIAL_CODE FROM BASE_SPACE_DETAIL"));
                Assert.Equal(new[] { 2 }, flags);

                // Deleting without the flag only drops the task: stock and details stay, and no
                // event fires, as the checks after the block show.
                Assert.True(outStore.DeleteTaskInfoByTaskCode(tasks[1].taskCode, false));
                Assert.False(outStore.DeleteTaskInfoByTaskCode("NONE", true));
            }
            finally
            {
                outStore.RefreshAssemblyPlanInitEvent -= onInit;
            }
            Assert.Equal(1, Lane(Liner, "ND01").spaceStock);
            Assert.Empty(OutTasks());
            Assert.Single(flags);
        }

        [Fact]
        public void ExecutePlans_MoveUpMoveDownDelete_AndProgressClosesThePlan()
        {
            plans.PlanTransmitByProductPlan("PP1", 2);
            plans.PlanTransmitByProductPlan("PP2", 1);
            plans.PlanTransmitByProductPlan("PP1", 1);
            // Three waiting plans a, b and c, of 2, 1 and 1 units.
            List<ExecutePlanInfo> list = ExecutePlans();
            string a = list[0].executePlanCode, b = list[1].executePlanCode, c = list[2].executePlanCode;

            // Moving c up swaps it with b above it. Moving the first plan up or the last plan down
            // is refused with false.
            Assert.True(plans.ExecutePlanInfo_MoveUp(ExecutePlans(), c));
            Assert.Equal(new[] { a, c, b }, ExecutePlans().Select(x => x.executePlanCode));
            Assert.False(plans.ExecutePlanInfo_MoveUp(ExecutePlans(), a));
            Assert.True(plans.ExecutePlanInfo_MoveDown(ExecutePlans(), a));
            Assert.Equal(new[] { c, a, b }, ExecutePlans().Select(x => x.executePlanCode));
            Assert.False(plans.ExecutePlanInfo_MoveDown(ExecutePlans(), b));
            // Deleting c leaves a and b in their relative order.
            Assert.True(plans.ExecutePlanInfo_Delete(c));
            Assert.Equal(new[] { a, b }, ExecutePlans().Select(x => x.executePlanCode));

            // This snapshot is read before any unit is counted, so its copy of a still holds
            // completeAmount 0.
            List<ExecutePlanInfo> page = ExecutePlans();
            List<int> flags = new List<int>();
            OutStoreBusiness.RefreshAssemblyPlanInit onInit = flag => flags.Add(flag);
            outStore.RefreshAssemblyPlanInitEvent += onInit;
            try
            {
                // Counting a unit raises completeAmount to 1 but leaves a waiting at status 1, and
                // fires the plan-refresh event with flag 2.
                Assert.True(outStore.UpdatePlanInfo(a));
                Assert.Equal((1, 1), (ExecutePlans()[0].completeAmount, ExecutePlans()[0].executeStatus));
                Assert.Equal(new[] { 2 }, flags);
                // the page's rows were read before that count: a move changes the order only
                Assert.True(plans.ExecutePlanInfo_MoveDown(page, a));
                Assert.Equal((a, 1), (ExecutePlans()[1].executePlanCode, ExecutePlans()[1].completeAmount));
                // The second unit reaches a's amount of 2, which closes the plan with status 3 and
                // an end time. The unknown code that follows returns false and raises no event, so
                // flags ends as [2, 2].
                Assert.True(outStore.UpdatePlanInfo(a));
                Assert.False(outStore.UpdatePlanInfo("NONE"));
            }
            finally
            {
                outStore.RefreshAssemblyPlanInitEvent -= onInit;
            }
            ExecutePlanInfo closed = ExecutePlans()[1];
            Assert.Equal((2, 3), (closed.completeAmount, closed.executeStatus));
            Assert.NotNull(closed.endTime);
            Assert.Equal(new[] { 2, 2 }, flags);
        }

        [Fact]
        public async Task AutomaticRelease_StartsTheNextWaitingPlan_AndTurnsItselfOff()
        {
            plans.PlanTransmitByProductPlan("PP2", 1);
            string code = ExecutePlans()[0].executePlanCode;
            plans.autoFlag = true;
            Task loop = Task.Run(() => plans.AutomaticDownpass());
            try
            {
                // The loop picks up the single waiting PP2 plan and starts it: status 2, with one
                // shell and one liner task for its 1 unit.
                Assert.True(WaitFor(() => ExecutePlans()[0].executeStatus == 2 && OutTasks().Count == 2));
                Assert.Equal(2, OutTasks().Count);
                // Completing the only unit finishes the plan, after which the loop ends without
                // the test clearing the flag.
                outStore.UpdatePlanInfo(code);
                Assert.True(WaitFor(() => loop.IsCompleted));
            }
            finally
            {
                // The flag is cleared and the loop awaited in finally, so the loop has ended
                // before the test returns even after a failed assertion.
                plans.autoFlag = false;
                await loop;
            }
            Assert.Equal(3, ExecutePlans()[0].executeStatus);
        }

        [Fact]
        public void Stats_CompletedAmountPerMaterial_AndTodaysBindingsPerHour()
        {
            Execute(@"INSERT INTO EXECUTE_PLAN_INFO (EXECUTE_PLAN_CODE, MATERIAL_NAME, COMPLETE_AMOUNT) VALUES
                      ('E1', '冰箱,M1,成品', 2), ('E2', '冰箱,M1,成品', 3), ('E3', '冰箱,M2,成品', 4)");
            // Convert.ToInt32 turns each dynamic SUM into an int. M1's rows sum 2 and 3 to 5, and
            // M2's single row gives 4.
            var materials = plans.GetMaterialStats().ToDictionary(x => (string)x.MATERIAL_NAME, x => Convert.ToInt32(x.PRODUCT_AMOUNT));
            Assert.Equal(5, materials["冰箱,M1,成品"]);
            Assert.Equal(4, materials["冰箱,M2,成品"]);

            DateTime nine = DateTime.Today.AddHours(9);
            // 09:05 and 09:50 today fall in hour 9 and 14:00 falls in hour 14. 09:00 yesterday
            // lies outside today's window, which leaves two hour rows.
            Execute("INSERT INTO CODE_BINDING_RECORD (BOX_CODE, RECORD_TIME1) VALUES ('A', @a), ('B', @b), ('C', @c), ('D', @d)",
                new { a = nine.AddMinutes(5), b = nine.AddMinutes(50), c = nine.AddHours(5), d = nine.AddDays(-1) });
            // Hours come back as two-digit text such as "09" and are parsed to int for the keys.
            var hours = plans.GetHourAmount().ToDictionary(x => int.Parse((string)x.PRODUCT_HOUR), x => Convert.ToInt32(x.PRODUCT_AMOUNT));
            Assert.Equal(2, hours[9]);
            Assert.Equal(1, hours[14]);
            Assert.Equal(2, hours.Count);
        }
    }
}
