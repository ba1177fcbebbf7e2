/*
 * Drives the in-store business end to end against the shared test database and PLC pool. Lanes and
 * materials are seeded through the TestDb helpers, and barcodes arrive in one of two ways: as TCP
 * lines from a client bound to a scanner's address, or through direct InStore calls. Results are
 * read back from REAL_TASK_INFO, BASE_SPACE_INFO, BASE_SPACE_DETAIL and PLC addresses. The
 * business classes are singletons with events, so each test subscribes its handlers and removes
 * them in a finally block, which keeps later tests from receiving them. Socket work runs on server
 * threads, so those results are polled with WaitFor instead of asserted at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using HighWayIot.TouchSocket;
using Talberio.Scada.Business;
using Talberio.Scada.Model.domain;
using Xunit;

namespace Talberio.Scada.Tests
{
    /// <summary>
    /// The in-store side: scanners over loopback TCP, lane choice, the PLC finish, manual finish,
    /// lane flags and details, the task list and the binding-station gun.
    /// </summary>
    public class InStoreTests : TestDb
    {
        /// <summary>
        /// Guards serverStarted so the TouchSocket server is started only once for the whole test
        /// run, by whichever test connects first, and then stays up.
        /// </summary>
        private static readonly object serverLock = new object();
        private static bool serverStarted;
        /// <summary>
        /// Every test uses this same singleton, which is why handlers attached to its events are
        /// detached again in finally.
        /// </summary>
        private readonly InStoreBusiness inStore = InStoreBusiness.Instance;

        /// <summary>
        /// Connects to the scanner server from the given loopback address, as a scanner would.
        /// </summary>
        private static TcpClient Scanner(string ip)
        {
            // The client's local end is bound to ip with port 0 (any free port) before connecting,
            // so the server sees the connection come from that address. The scanner role is chosen
            // by passing Config.shellHikRobotIp, linerHikRobotIp or bindingGunIp, and the state
            // event reports the same address.
            lock (serverLock)
            {
                if (!serverStarted)
                {
                    TouchSocketBusiness.Instance.StartTouchSocket();
                    serverStarted = true;
                }
            }
            TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(ip), 0));
            client.Connect(IPAddress.Loopback, int.Parse(Config.scannerPort));
            return client;
        }

        private static void Send(TcpClient client, string line)
        {
            // AutoFlush pushes the line out at once. The writer is left undisposed because
            // disposing a StreamWriter closes the network stream beneath it. Each line ends in
            // CRLF.
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            writer.Write(line + "\r\n");
        }

        /// <summary>
        /// Connects a shell scanner and then a liner scanner. It checks that each barcode yields a
        /// status-2 task on its store's lane and that the lane id is written to that store's
        /// in_store_space. It also checks the connect and disconnect state events and the scan
        /// event. Only the shell material is seeded, yet the liner scan still yields a status-2
        /// task.
        /// </summary>
        [Fact]
        public void ScannerBarcode_GivesAnExecutingTaskOnTheLaneOfItsStore()
        {
            int shellLane = AddLane(Shell, "XK01", 10, 0, "S000000001");
            int linerLane = AddLane(Liner, "ND01", 10, 0, "L000000001");
            AddMaterial("S000000001", "箱壳,M1,壳", "200");
            List<(string, bool)> states = new List<(string, bool)>();
            // The handler runs on a server thread, so the list is locked both here and in the
            // polling lambdas.
            TouchSocketBusiness.RefreshState onState = (ip, flag) => { lock (states) states.Add((ip, flag)); };
            TouchSocketBusiness.RefreshStateEvent += onState;
            List<string> scans = new List<string>();
            InStoreBusiness.RefreshScanMateriaCode onScan = (code, name, space, store) => scans.Add(code + "|" + name + "|" + space + "|" + store);
            inStore.RefreshScanMateriaCodeEvent += onScan;
            try
            {
                using (TcpClient shellScanner = Scanner(Config.shellHikRobotIp))
                {
                    // Sending waits until the server has reported this address as connected (flag
                    // true).
                    Assert.True(WaitFor(() => { lock (states) return states.Contains((Config.shellHikRobotIp, true)); }));
                    Send(shellScanner, Barcode("S000000001", 1));
                    Assert.True(WaitFor(() => TaskOf(Shell, 1) != null));
                }
                // Disposing the client must produce an (ip, false) state event for the same
                // address.
                Assert.True(WaitFor(() => { lock (states) return states.Contains((Config.shellHikRobotIp, false)); }));
                using (TcpClient linerScanner = Scanner(Config.linerHikRobotIp))
                {
                    Send(linerScanner, Barcode("L000000001", 2));
                    Assert.True(WaitFor(() => TaskOf(Liner, 1)?.taskStatus == 2));
                }
            }
            finally
            {
                TouchSocketBusiness.RefreshStateEvent -= onState;
                inStore.RefreshScanMateriaCodeEvent -= onScan;
            }

            RealTaskInfo shellTask = TaskOf(Shell, 1);
            // The task stores the whole 21-character barcode as materialCode and the ten-character
            // material code as materialType; for example, Barcode("S000000001", 1) gives
            // materialType "S000000001".
            Assert.Equal(("XK01", 2, Barcode("S000000001", 1), "S000000001"), (shellTask.spaceCode, shellTask.taskStatus, shellTask.materialCode, shellTask.materialType));
            // in_store_space receives the lane's OBJ_ID as returned by AddLane, not its space
            // code.
            Assert.Equal(shellLane, PlcOf(Shell).readInt32ByAddress(Plc.in_store_space));
            Assert.Equal(("ND01", 2), (TaskOf(Liner, 1).spaceCode, TaskOf(Liner, 1).taskStatus));
            Assert.Equal(linerLane, PlcOf(Liner).readInt32ByAddress(Plc.in_store_space));
            // The scan event carries the barcode, the material name, the lane's SPACE_NAME (space
            // code plus 货道, as AddLane builds it) and the store code. Only the first entry, from
            // the shell scan, is checked.
            Assert.Equal(Barcode("S000000001", 1) + "|箱壳,M1,壳|XK01货道|" + Shell, scans[0]);
            // Neither task has been finished, so both still appear in the in-store task list.
            Assert.Equal(2, inStore.GetInStoreTask().Count);
        }

        /// <summary>
        /// Finishes one shell task and one liner task by writing the lane id to in_store_finish,
        /// calling HandleTask after each write. The shell lane goes from stock 1 to 2 of capacity 3
        /// and raises the capacity alarm. The liner lane goes from 0 to 1 of 10 and raises none.
        /// </summary>
        [Fact]
        public void PlcFinish_RaisesStockAndRecordsTheBarcode()
        {
            int laneNo = AddLane(Shell, "XK01", 3, 1, "S000000001");
            AddLane(Liner, "ND01", 10, 0, "L000000001");
            inStore.InStore(Barcode("S000000001", 7), Config.shellHikRobotIp);
            inStore.InStore(Barcode("L000000001", 8), Config.linerHikRobotIp);
            InStoreTaskHandle handle = InStoreTaskHandle.Instance;
            int shellStock = 0, linerStock = 0;
            List<string> alarms = new List<string>();
            List<bool> finished = new List<bool>();
            InStoreTaskHandle.RefreshShellStock onShell = () => { shellStock++; return Task.CompletedTask; };
            InStoreTaskHandle.RefreshLinerStock onLiner = () => { linerStock++; return Task.CompletedTask; };
            InStoreTaskHandle.SpaceCapacityAlarm onAlarm = (store, space) => alarms.Add(store + space);
            InStoreBusiness.RefreshInStoreTask onTask = (task, isFinish) => finished.Add(isFinish);
            handle.RefreshShellStockEvent += onShell;
            handle.RefreshLinerStockEvent += onLiner;
            handle.SpaceCapacityAlarmEvent += onAlarm;
            inStore.RefreshInStoreTaskEvent += onTask;
            try
            {
                PlcOf(Shell).writeInt32ByAddress(Plc.in_store_finish, laneNo);
                handle.HandleTask();
                PlcOf(Liner).writeInt32ByAddress(Plc.in_store_finish, Lane(Liner, "ND01").objId);
                handle.HandleTask();
            }
            finally
            {
                handle.RefreshShellStockEvent -= onShell;
                handle.RefreshLinerStockEvent -= onLiner;
                handle.SpaceCapacityAlarmEvent -= onAlarm;
                inStore.RefreshInStoreTaskEvent -= onTask;
            }

            Assert.Equal(2, Lane(Shell, "XK01").spaceStock);
            Assert.Equal(1, Lane(Liner, "ND01").spaceStock);
            Assert.Equal(3, TaskOf(Shell, 1).taskStatus);
            // Finishing writes a BASE_SPACE_DETAIL row that holds the full barcode for the lane.
            Assert.Equal(Barcode("S000000001", 7), QueryOne<string>("SELECT MATERIAL_CODE FROM BASE_SPACE_DETAIL WHERE SPACE_CODE = 'XK01'"));
            // After handling, in_store_finish has been reset to 0.
            Assert.Equal(0, PlcOf(Shell).readInt32ByAddress(Plc.in_store_finish));
            Assert.Equal((1, 1), (shellStock, linerStock));
            // Each finished task raised RefreshInStoreTask once, with isFinish true.
            Assert.Equal(new[] { true, true }, finished);
            Assert.Equal(new[] { Shell + "XK01货道" }, alarms);
            // Finished tasks drop out of the in-store list.
            Assert.Empty(inStore.GetInStoreTask());
        }

        /// <summary>
        /// Each of the six shell lanes tests one rule. XK01 is closed to in-store and XK02 is
        /// flagged unusual. XK03 is full at 5 of 5 and XK04 holds another material. XK05 and XK06
        /// accept the material through typeB and typeC. The first scan must go to XK06 (stock 2)
        /// rather than XK05 (stock 1).
        /// </summary>
        [Fact]
        public void LaneChoice_PassesOverUnfitLanes_AndLogsWhenNoneIsLeft()
        {
            AddLane(Shell, "XK01", 10, 5, "S000000001", inFlag: 1);
            AddLane(Shell, "XK02", 10, 5, "S000000001", unusual: 1);
            AddLane(Shell, "XK03", 5, 5, "S000000001");
            AddLane(Shell, "XK04", 10, 8, "S000000009");
            AddLane(Shell, "XK05", 10, 1, "S000000009", typeB: "S000000001");
            AddLane(Shell, "XK06", 10, 2, "S000000009", typeC: "S000000001");
            List<string> logs = new List<string>();
            InStoreBusiness.RefreshLogMessage onLog = message => logs.Add(message);
            inStore.RefreshLogMessageEvent += onLog;
            try
            {
                inStore.InStore(Barcode("S000000001", 1), Config.shellHikRobotIp);
                Assert.Equal("XK06", TaskOf(Shell, 1).spaceCode);

                // Filling XK05 and XK06 leaves no fitting lane, so the second scan creates no task
                // and logs the no-lane message. logs is cleared first so only that one message is
                // counted.
                Execute("UPDATE BASE_SPACE_INFO SET SPACE_STOCK = SPACE_CAPACITY WHERE SPACE_CODE IN ('XK05', 'XK06')");
                logs.Clear();
                inStore.InStore(Barcode("S000000001", 2), Config.shellHikRobotIp);
            }
            finally
            {
                inStore.RefreshLogMessageEvent -= onLog;
            }

            Assert.Single(inStore.GetInStoreTask());
            Assert.Contains("没有可入库的货道", Assert.Single(logs));

            // the empty-pallet window sends a fixed code, whose material code is 1111111111, once per
            // pallet; the open tasks of a lane count against its room
            AddLane(Shell, "XK07", 5, 0, "1111111111");
            AddLane(Shell, "XK08", 5, 0, "1111111111");
            // Seven scans across two empty lanes of capacity 5 give 5 tasks on XK07 and 2 on XK08.
            // XK07 takes no more than its capacity even though its stock stays 0.
            for (int i = 0; i < 7; i++)
            {
                inStore.InStore("1111111111111111111111", Config.shellHikRobotIp);
            }
            var perLane = inStore.GetInStoreTask().GroupBy(x => x.spaceCode).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal((5, 2), (perLane["XK07"], perLane["XK08"]));
        }

        /// <summary>
        /// Two liner tasks are created on a lane at stock 4. Deleting the first with finish true
        /// raises stock to 5 and writes its barcode as a detail row, as the PLC finish does.
        /// Deleting the second with finish false only removes the task, so stock stays 5. An
        /// unknown task code returns false. tasks[0] is taken to be the first barcode's task.
        /// </summary>
        [Fact]
        public void DeleteTask_WithFinishActsAsThePlc_WithoutOnlyDeletes()
        {
            AddLane(Liner, "ND01", 10, 4, "L000000001");
            inStore.InStore(Barcode("L000000001", 1), Config.linerHikRobotIp);
            inStore.InStore(Barcode("L000000001", 2), Config.linerHikRobotIp);
            List<RealTaskInfo> tasks = inStore.GetInStoreTask();

            Assert.True(inStore.DeleteTaskInfoByTaskCode(tasks[0].taskCode, true));
            Assert.Equal(5, Lane(Liner, "ND01").spaceStock);
            Assert.Equal(Barcode("L000000001", 1), QueryOne<string>("SELECT MATERIAL_CODE FROM BASE_SPACE_DETAIL"));

            Assert.True(inStore.DeleteTaskInfoByTaskCode(tasks[1].taskCode, false));
            Assert.Equal(5, Lane(Liner, "ND01").spaceStock);
            Assert.Null(TaskOf(Liner, 1));
            Assert.False(inStore.DeleteTaskInfoByTaskCode("NONE", true));
        }

        /// <summary>
        /// Each call to a flag method toggles its flag, so inStoreFlag goes 0 to 1 and then back to
        /// 0. UpdateSpaceStatus sets all three flags to 0, and an unknown lane returns false.
        /// GetSpaceInfos lists lanes by space code even though XK02 was inserted first.
        /// </summary>
        [Fact]
        public void Inventory_FlagsToggleAndReset_DetailsOldestFirst_TasksByType()
        {
            InventoryInfoBusiness inventory = InventoryInfoBusiness.Instance;
            AddLane(Shell, "XK02", 10, 2, "S000000001");
            AddLane(Shell, "XK01", 10, 0, "S000000001");

            Assert.True(inventory.UpdateInStoreFlag(Shell, "XK02"));
            Assert.True(inventory.UpdateOutStoreFlag(Shell, "XK02"));
            Assert.True(inventory.UpdateUnusualFlag(Shell, "XK02"));
            Assert.Equal((1, 1, 1), (Lane(Shell, "XK02").inStoreFlag, Lane(Shell, "XK02").outStoreFlag, Lane(Shell, "XK02").unusualFlag));
            Assert.True(inventory.UpdateInStoreFlag(Shell, "XK02"));
            Assert.Equal(0, Lane(Shell, "XK02").inStoreFlag);
            Assert.True(inventory.UpdateSpaceStatus(Shell, "XK02"));
            Assert.Equal((0, 0, 0), (Lane(Shell, "XK02").inStoreFlag, Lane(Shell, "XK02").outStoreFlag, Lane(Shell, "XK02").unusualFlag));
            Assert.False(inventory.UpdateUnusualFlag(Shell, "XK99"));
            Assert.Equal(new[] { "XK01", "XK02" }, inventory.GetSpaceInfos(Shell).Select(x => x.spaceCode));

            // Details are inserted newest first but come back oldest first, and the same two-item
            // list is passed to RefreshSpaceDetails.
            AddDetail(Shell, "XK02", Barcode("S000000001", 2), DateTime.Now);
            AddDetail(Shell, "XK02", Barcode("S000000001", 1), DateTime.Now.AddHours(-1));
            List<BaseSpaceDetail> raised = null;
            InventoryInfoBusiness.RefreshSpaceDetails onDetails = details => raised = details;
            inventory.RefreshSpaceDetailsEvent += onDetails;
            try
            {
                Assert.Equal(new[] { Barcode("S000000001", 1), Barcode("S000000001", 2) },
                    inventory.GetBaseSpaceDetails(Shell, "XK02").Select(x => x.materialCode));
            }
            finally
            {
                inventory.RefreshSpaceDetailsEvent -= onDetails;
            }
            Assert.Equal(2, raised.Count);

            // Creates one in-store task (type 1) and one out-store task from XK02 (type 2);
            // GetTaskInfos returns only the tasks of the given type.
            inStore.InStore(Barcode("S000000001", 3), Config.shellHikRobotIp);
            Assert.True(OutStoreBusiness.Instance.OutOnlyOneBySpaceCode(Shell, "XK02"));
            Assert.Equal(new[] { 1 }, TaskInfoBusiness.Instance.GetTaskInfos(1).Select(x => x.taskType));
            Assert.Equal(new[] { 2 }, TaskInfoBusiness.Instance.GetTaskInfos(2).Select(x => x.taskType));
        }

        /// <summary>
        /// A binding-gun line carrying a shell code and a liner code joined by a comma raises the
        /// gun event with both codes and creates no in-store task.
        /// </summary>
        [Fact]
        public void BindingStationLine_RaisesTheGunEventWithBothCodes()
        {
            List<string> received = new List<string>();
            GunBusiness.RefreshMaterialCodeStr onCodes = (shell, liner) => { lock (received) received.Add(shell + "/" + liner); };
            GunBusiness.RefreshMaterialCodeStrEvent += onCodes;
            try
            {
                using (TcpClient gun = Scanner(Config.bindingGunIp))
                {
                    // This line has no comma; the single entry in received shows it raised no
                    // event.
                    Send(gun, "BADLINE");
                    Send(gun, Barcode("S000000001", 1) + "," + Barcode("L000000001", 1));
                    Assert.True(WaitFor(() => { lock (received) return received.Count > 0; }));
                }
            }
            finally
            {
                GunBusiness.RefreshMaterialCodeStrEvent -= onCodes;
            }

            Assert.Equal(Barcode("S000000001", 1) + "/" + Barcode("L000000001", 1), Assert.Single(received));
            Assert.Null(TaskOf(Shell, 1));
        }
    }
}
