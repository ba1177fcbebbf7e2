/*
 * Keeps executable plans in EXECUTE_PLAN_INFO, each identified by EXECUTE_PLAN_CODE and listed by
 * EXECUTE_ORDER. An insert copies every planning column from the object. The updates touch only
 * progress, order and timing columns, so amounts and materials fixed at insert stay as written.
 * Each call opens its own SQLite connection and reports success as at least one affected row.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service.Impl
{
    public class ExecutePlanInfoServiceImpl : IExecutePlanInfoService
    {
        public List<ExecutePlanInfo> GetExecutePlanInfos()
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Rows that share an EXECUTE_ORDER value come back in no defined order among
                // themselves.
                return connection.Query<ExecutePlanInfo>("SELECT * FROM EXECUTE_PLAN_INFO ORDER BY EXECUTE_ORDER").ToList();
            }
        }

        public ExecutePlanInfo GetExecutePlanInfoByCode(string executePlanCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.QueryFirstOrDefault<ExecutePlanInfo>(
                    "SELECT * FROM EXECUTE_PLAN_INFO WHERE EXECUTE_PLAN_CODE = @executePlanCode", new { executePlanCode });
            }
        }

        public bool AddExecutePlanInfo(ExecutePlanInfo planInfo)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.Execute(
                    @"INSERT INTO EXECUTE_PLAN_INFO (EXECUTE_PLAN_CODE, PLAN_CODE, ORDER_CODE, MATERIAL_CODE, MATERIAL_NAME, PLAN_AMOUNT,
                      COMPLETE_AMOUNT, EXECUTE_ORDER, EXECUTE_STATUS, BEGIN_TIME, END_TIME)
                      VALUES (@executePlanCode, @planCode, @orderCode, @materialCode, @materialName, @planAmount,
                      @completeAmount, @executeOrder, @executeStatus, @beginTime, @endTime)", planInfo) > 0;
            }
        }

        public bool UpdateExecutePlanInfo(ExecutePlanInfo planInfo)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Keyed by plan code, not OBJ_ID. PLAN_AMOUNT, material and order code are left
                // out, so a caller cannot change a plan's target through this method.
                return connection.Execute(
                    @"UPDATE EXECUTE_PLAN_INFO SET COMPLETE_AMOUNT = @completeAmount, EXECUTE_ORDER = @executeOrder,
                      EXECUTE_STATUS = @executeStatus, BEGIN_TIME = @beginTime, END_TIME = @endTime
                      WHERE EXECUTE_PLAN_CODE = @executePlanCode", planInfo) > 0;
            }
        }

        public bool UpdateExecuteOrder(string executePlanCode, int executeOrder)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Changes only the position column and leaves counts and status as stored. An
                // object read earlier can therefore be reordered without writing its stale
                // progress back.
                return connection.Execute(
                    "UPDATE EXECUTE_PLAN_INFO SET EXECUTE_ORDER = @executeOrder WHERE EXECUTE_PLAN_CODE = @executePlanCode", new { executePlanCode, executeOrder }) > 0;
            }
        }

        public bool DeleteExecutePlanInfoByCode(string executePlanCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.Execute("DELETE FROM EXECUTE_PLAN_INFO WHERE EXECUTE_PLAN_CODE = @executePlanCode", new { executePlanCode }) > 0;
            }
        }

        public List<dynamic> GetMaterialStats()
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Sums completed units per material name over all plans, whatever their status.
                // For example, two rows of one material with 2 and 3 completed give one row with
                // 5.
                return connection.Query(
                    "SELECT MATERIAL_NAME, SUM(COMPLETE_AMOUNT) AS PRODUCT_AMOUNT FROM EXECUTE_PLAN_INFO GROUP BY MATERIAL_NAME ORDER BY MATERIAL_NAME").ToList();
            }
        }
    }
}
