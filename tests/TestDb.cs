/*
 * Base class for every test. Its constructor runs before each test method, deleting all rows from
 * the tables the tests use and writing 0 to the in-store and out-store space and finish addresses
 * of each PLC in PlcPool. The assembly attribute turns off parallel runs because all tests share
 * one SQLite file, the PLC pool, singleton business classes and their events. The static helpers
 * seed lanes, materials, details and products through Dapper, read lanes and tasks back, and poll
 * background work with WaitFor.
 */
using System;
using System.Threading;
using Dapper;
using HighWayIot.Config;
using HighWayIot.Plc;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talberio.Scada.Tests
{
    /// <summary>
    /// Each test starts on an emptied database file and zeroed PLC addresses.
    /// </summary>
    public abstract class TestDb
    {
        protected static readonly AppConfig Config = AppConfig.Instance;
        protected static readonly PlcConfig Plc = PlcConfig.Instance;
        /// <summary>
        /// Shell and Liner read the store codes from AppConfig on each access, and PlcOf uses them
        /// as keys into PlcPool.
        /// </summary>
        protected static string Shell => Config.shellStoreCode;
        protected static string Liner => Config.linerStoreCode;

        protected TestDb()
        {
            Execute(@"DELETE FROM BASE_SPACE_INFO; DELETE FROM BASE_SPACE_DETAIL; DELETE FROM REAL_TASK_INFO;
                      DELETE FROM BASE_MATERIAL_INFO; DELETE FROM BASE_BOM_INFO; DELETE FROM BASE_WORK_TIME;
                      DELETE FROM PRODUCT_PLAN_INFO; DELETE FROM EXECUTE_PLAN_INFO; DELETE FROM CODE_BINDING_RECORD;
                      DELETE FROM SYS_USER_INFO; DELETE FROM BASE_MODEL_INFO;");
            foreach (IPlc plc in PlcPool.Instance.GetAll().Values)
            {
                // Zeroing the finish addresses keeps a signal left over from one test from being
                // handled by HandleTask in the next.
                foreach (string address in new[] { Plc.in_store_space, Plc.in_store_finish, Plc.out_store_space, Plc.out_store_finish })
                {
                    plc.writeInt32ByAddress(address, 0);
                }
            }
        }

        protected static void Execute(string sql, object param = null)
        {
            // A new connection is opened and disposed on every call.
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                connection.Execute(sql, param);
            }
        }

        protected static T QueryOne<T>(string sql, object param = null)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // When no row matches, QueryFirstOrDefault returns default(T), which is null for
                // strings and classes. TaskOf, Lane and the null assertions rely on this.
                return connection.QueryFirstOrDefault<T>(sql, param);
            }
        }

        protected static IPlc PlcOf(string storeCode) => PlcPool.Instance.GetAll()[storeCode];

        /// <summary>
        /// A 21-character barcode whose characters 8 to 17 are the material code.
        /// </summary>
        protected static string Barcode(string materialCode, int serial) => "2024ABC" + materialCode + serial.ToString("D4");

        /// <summary>
        /// Inserts a lane whose SPACE_NAME is the code plus 货道 and returns its OBJ_ID by reading
        /// the row back; for example, AddLane(Shell, "XK01", ...) names the lane "XK01货道". typeB
        /// and typeC stay NULL unless given, and all three flags default to 0.
        /// </summary>
        protected static int AddLane(string storeCode, string spaceCode, int capacity, int stock, string typeA,
            string typeB = null, string typeC = null, int inFlag = 0, int outFlag = 0, int unusual = 0)
        {
            Execute(@"INSERT INTO BASE_SPACE_INFO (STORE_CODE, SPACE_CODE, SPACE_NAME, SPACE_CAPACITY, SPACE_STOCK, IN_STORE_FLAG,
                      OUT_STORE_FLAG, UNUSUAL_FLAG, MATERIAL_TYPE, TYPE_CODE_B, TYPE_CODE_C)
                      VALUES (@storeCode, @spaceCode, @spaceName, @capacity, @stock, @inFlag, @outFlag, @unusual, @typeA, @typeB, @typeC)",
                new { storeCode, spaceCode, spaceName = spaceCode + "货道", capacity, stock, inFlag, outFlag, unusual, typeA, typeB, typeC });
            return Lane(storeCode, spaceCode).objId;
        }

        protected static BaseSpaceInfo Lane(string storeCode, string spaceCode) =>
            QueryOne<BaseSpaceInfo>("SELECT * FROM BASE_SPACE_INFO WHERE STORE_CODE = @storeCode AND SPACE_CODE = @spaceCode", new { storeCode, spaceCode });

        protected static void AddDetail(string storeCode, string spaceCode, string barcode, DateTime createTime)
        {
            // Substring(7, 10) skips the seven-character prefix of a Barcode value and takes the
            // material code; for example, Barcode("S000000001", 2) yields S000000001. The serial
            // is padded to four digits after it.
            Execute(@"INSERT INTO BASE_SPACE_DETAIL (STORE_CODE, SPACE_CODE, MATERIAL_CODE, MATERIAL_TYPE, CREATE_TIME)
                      VALUES (@storeCode, @spaceCode, @barcode, @type, @createTime)",
                new { storeCode, spaceCode, barcode, type = barcode.Substring(7, 10), createTime });
        }

        protected static void AddMaterial(string code, string name, string subclass)
        {
            Execute("INSERT INTO BASE_MATERIAL_INFO (MATERIAL_CODE, MATERIAL_NAME, MATERIAL_SUBCLASS) VALUES (@code, @name, @subclass)",
                new { code, name, subclass });
        }

        /// <summary>
        /// A product with a shell and a liner in its BOM.
        /// </summary>
        protected static void AddProduct(string product, string shell, string liner)
        {
            // The product, shell and liner get subclasses "100", "200" and "500", with names of
            // the form kind,product,part; the BOM rows link the product to both parts.
            AddMaterial(product, "冰箱," + product + ",成品", "100");
            AddMaterial(shell, "箱壳," + product + ",壳", "200");
            AddMaterial(liner, "内胆," + product + ",胆", "500");
            Execute("INSERT INTO BASE_BOM_INFO (PARENT_CODE, MATERIAL_CODE) VALUES (@product, @shell), (@product, @liner)",
                new { product, shell, liner });
        }

        /// <summary>
        /// ORDER BY OBJ_ID DESC picks the newest task of that store and type, or null when there is
        /// none.
        /// </summary>
        protected static RealTaskInfo TaskOf(string storeCode, int taskType) =>
            QueryOne<RealTaskInfo>("SELECT * FROM REAL_TASK_INFO WHERE STORE_CODE = @storeCode AND TASK_TYPE = @taskType ORDER BY OBJ_ID DESC",
                new { storeCode, taskType });

        /// <summary>
        /// Waits, at most five seconds, for something a background thread does.
        /// </summary>
        protected static bool WaitFor(Func<bool> condition)
        {
            // Checks up to 100 times, 50 ms apart (about five seconds). A final check supplies the
            // result, so a condition that turns true during the last sleep still counts.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
