/*
 * Calls the repository services through RegisterServices, as the screens do, and checks their
 * results against rows the test writes straight into the SQLite file. Each test covers one
 * service: binding records with today's list and per-name counts, materials, lanes, real tasks,
 * work times, mould status counts, login with user search, and the searchItems setting kept in
 * App.ini. The TestDb constructor empties the tables before each test, so every count starts from
 * zero.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using HighWayIot.Repository.service;
using Talberio.Scada.Model.domain;
using Xunit;

namespace Talberio.Scada.Tests
{
    /// <summary>
    /// The services as the screens call them, on the SQLite file.
    /// </summary>
    public class RepositoryTests : TestDb
    {
        /// <summary>
        /// Resolves T from the RegisterServices singleton.
        /// </summary>
        private static T Service<T>() => RegisterServices.Instance.GetService<T>();

        /// <summary>
        /// Makes three bindings today, two with a material and one with null, plus one raw row
        /// dated yesterday. A null material gives BoxName "" and a material gives its name. A new
        /// record has result 成功 and Position1 1. QueryByTime and QueryCharts count only today's
        /// rows, so OLD is left out: the counts are 2 for the shell name and 1 for "", two keys in
        /// all.
        /// </summary>
        [Fact]
        public async Task Binding_InsertFindUpdateAndTodaysCounts()
        {
            ICodeBindingRecordServices records = Service<ICodeBindingRecordServices>();
            BaseMaterialInfo shell = new BaseMaterialInfo { MaterialCode = "S000000001", MaterialName = "箱壳,M1,壳" };

            Assert.True(records.BindingCode("SHELL-1", "LINER-1", shell));
            Assert.True(records.BindingCode("SHELL-2", "LINER-2", null));
            Assert.True(records.BindingCode("SHELL-3", "LINER-3", shell));
            Execute("INSERT INTO CODE_BINDING_RECORD (BOX_CODE, BOX_NAME, RECORD_TIME1) VALUES ('OLD', '箱壳,M1,壳', @time)",
                new { time = DateTime.Today.AddDays(-1) });

            CodeBindingRecord record = records.QueryByShell("SHELL-1");
            Assert.Equal(("LINER-1", "箱壳,M1,壳", "成功", 1), (record.LinerCode, record.BoxName, record.BindingResult, record.Position1));
            Assert.Equal("", records.QueryByShell("SHELL-2").BoxName);
            Assert.Null(records.QueryByShell("NONE"));

            record.LinerCode = "LINER-9";
            Assert.True(records.Update(record));
            Assert.Equal("LINER-9", records.QueryByShell("SHELL-1").LinerCode);
            // Updating a record whose objId matches no row returns false.
            Assert.False(records.Update(new CodeBindingRecord { objId = 999 }));

            Assert.Equal(new[] { "SHELL-1", "SHELL-2", "SHELL-3" }, records.QueryByTime().Select(x => x.BoxCode));
            var counts = (await records.QueryCharts()).ToDictionary(x => x.BoxName, x => x.Amount);
            Assert.Equal(2, counts["箱壳,M1,壳"]);
            Assert.Equal(1, counts[""]);
            Assert.Equal(2, counts.Count);
        }

        /// <summary>
        /// getShellAndLiner returns the rows with subclass "200" and "500" and leaves out the "100"
        /// row, listing L before S.
        /// </summary>
        [Fact]
        public void Materials_ByCodeAndShellAndLinerBySubclass()
        {
            AddMaterial("S000000001", "箱壳", "200");
            AddMaterial("L000000001", "内胆", "500");
            AddMaterial("P000000001", "成品", "100");
            IBaseMaterialInfoService materials = Service<IBaseMaterialInfoService>();

            Assert.Equal("内胆", materials.GetMaterialInfoByType("L000000001").MaterialName);
            Assert.Null(materials.GetMaterialInfoByType("X000000001"));
            Assert.Equal(new[] { "L000000001", "S000000001" }, materials.getShellAndLiner().Select(x => x.MaterialCode));
        }

        /// <summary>
        /// Both stores have a lane XK01, so lookups and updates must key on store code as well.
        /// Updating the shell row leaves the liner row's typeNameB null. An unknown code gives null
        /// and an unknown objId gives false.
        /// </summary>
        [Fact]
        public void Lanes_GetByStoreAndCodeAndUpdate()
        {
            AddLane(Shell, "XK01", 10, 3, "S000000001");
            AddLane(Liner, "XK01", 10, 5, "L000000001");
            IBaseSpaceInfoService lanes = Service<IBaseSpaceInfoService>();

            BaseSpaceInfo lane = lanes.GetSpaceInfoBySpaceCode(Shell, "XK01");
            Assert.Equal(3, lane.spaceStock);
            lane.typeCodeB = "S000000002";
            lane.typeNameB = "箱壳B";
            Assert.True(lanes.UpdateSpaceInfo(lane));
            Assert.Equal("箱壳B", lanes.GetSpaceInfoBySpaceCode(Shell, "XK01").typeNameB);
            Assert.Null(lanes.GetSpaceInfoBySpaceCode(Liner, "XK01").typeNameB);

            Assert.Null(lanes.GetSpaceInfoBySpaceCode(Shell, "XK99"));
            Assert.False(lanes.UpdateSpaceInfo(new BaseSpaceInfo { objId = 999 }));
        }

        /// <summary>
        /// Of the five tasks, only (Shell,2,3) and (Liner,2,3) match the two stores, type 2 and
        /// status 3; the status-1, type-1 and FP tasks are excluded. Deleting by id returns true
        /// once, then false for the same id.
        /// </summary>
        [Fact]
        public void Tasks_ByStoresTypeAndStatus_AndDeleteById()
        {
            IRealTaskInfoService tasks = Service<IRealTaskInfoService>();
            foreach (var (store, type, status) in new[] { (Shell, 2, 3), (Liner, 2, 3), (Shell, 2, 1), (Shell, 1, 3), ("FP", 2, 3) })
            {
                tasks.AddTaskInfo(new RealTaskInfo { taskCode = Guid.NewGuid().ToString(), storeCode = store, taskType = type, taskStatus = status, createTime = DateTime.Now });
            }

            var found = tasks.GetTaskInfosByTaskStatus(new[] { Shell, Liner }, 2, 3);
            Assert.Equal(new[] { Shell, Liner }, found.Select(x => x.storeCode));
            Assert.Single(tasks.GetTaskInfosByTaskStatus(new[] { Shell }, 2, 3));

            Assert.True(tasks.DeleteTaskInfoById(found[0].objId));
            Assert.Empty(tasks.GetTaskInfosByTaskStatus(new[] { Shell }, 2, 3));
            Assert.False(tasks.DeleteTaskInfoById(found[0].objId));
        }

        /// <summary>
        /// Rows inserted out of order come back sorted by START_TIME as 8, 9, 13, and the last
        /// still ends at hour 14.
        /// </summary>
        [Fact]
        public async Task WorkTimes_OrderedByStart()
        {
            Execute("INSERT INTO BASE_WORK_TIME (START_TIME, END_TIME) VALUES ('13:00:00', '14:00:00'), ('08:00:00', '09:00:00'), ('09:00:00', '10:00:00')");

            var times = await Service<IBaseBomInfoService>().getWorkTime();

            Assert.Equal(new[] { 8, 9, 13 }, times.Select(x => x.startTime.Hour));
            Assert.Equal(14, times[2].endTime.Hour);
        }

        /// <summary>
        /// Two 在用 moulds and one 维修 mould give one row per status, each with its count.
        /// </summary>
        [Fact]
        public async Task MouldStatus_CountedPerStatus()
        {
            Execute("INSERT INTO BASE_MODEL_INFO (MODEL_CODE, MODEL_STATUS) VALUES ('M1', '在用'), ('M2', '维修'), ('M3', '在用')");

            var rows = await Service<ISysUserInfoService>().StatisticalModelStatus();

            Assert.Equal(2, rows.Single(x => x.XValue == "在用").YValue);
            Assert.Equal(1, rows.Single(x => x.XValue == "维修").YValue);
        }

        /// <summary>
        /// Login needs both account and password to match; a wrong password or empty strings give
        /// null. GetUserInfos matches the fragment against the user name (李 finds li) or the
        /// account (zha finds zhang). An empty fragment returns both users.
        /// </summary>
        [Fact]
        public void Login_RightWrongAndEmpty_AndUserSearch()
        {
            Execute(@"INSERT INTO SYS_USER_INFO (ACCOUNT, PASSWORD, USER_NAME, TEAM_CODE, TEAM_NAME)
                      VALUES ('zhang', '123', '张三', 'T1', '甲班'), ('li', '456', '李四', 'T2', '乙班')");
            ISysUserInfoService users = Service<ISysUserInfoService>();

            SysUserInfo user = users.GetUserInfo("zhang", "123");
            Assert.Equal(("张三", "T1", "甲班"), (user.userName, user.teamCode, user.teamName));
            Assert.Null(users.GetUserInfo("zhang", "456"));
            Assert.Null(users.GetUserInfo("", ""));

            Assert.Equal(new[] { "li" }, users.GetUserInfos("李").Select(x => x.account));
            Assert.Equal(new[] { "zhang" }, users.GetUserInfos("zha").Select(x => x.account));
            Assert.Equal(2, users.GetUserInfos("").Count);
        }

        /// <summary>
        /// Setting Config.searchItems writes a searchItems= line into App.ini under the app base
        /// directory, and reading it returns the same value. The old value is restored in finally
        /// because every test shares the file.
        /// </summary>
        [Fact]
        public void SearchItems_WrittenToTheFileAndReadBack()
        {
            string saved = Config.searchItems;
            try
            {
                Config.searchItems = "A型%B型%";
                Assert.Contains("searchItems=A型%B型%", System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "App.ini")));
                Assert.Equal("A型%B型%", Config.searchItems);
            }
            finally
            {
                Config.searchItems = saved;
            }
        }
    }
}
