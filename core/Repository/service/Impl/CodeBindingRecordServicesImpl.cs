/*
 * Stores box-to-liner code bindings in CODE_BINDING_RECORD and reports on them, with each call
 * opening its own SQLite connection. A write adds one row per binding, stamped with the local
 * time. The chart, list and per-hour reads all filter RECORD_TIME1 to the window built by Today(),
 * so they show only the current day. QueryCharts runs on the thread pool and returns a task for
 * callers that await it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;
using Talberio.Scada.Model.dto;

namespace HighWayIot.Repository.service.Impl
{
    public class CodeBindingRecordServicesImpl : ICodeBindingRecordServices
    {
        /// <summary>
        /// 当日的起止时间
        /// </summary>
        private static object Today()
        {
            // The window is half-open: a record at 23:59 today counts, while one at the next
            // midnight falls to tomorrow. It is rebuilt on every call, so a long-running program
            // follows the date change without a restart.
            return new { today = DateTime.Today, tomorrow = DateTime.Today.AddDays(1) };
        }

        public Task<List<CodeBindCharts>> QueryCharts()
        {
            return Task.Run(() =>
            {
                using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
                {
                    return connection.Query<CodeBindCharts>(
                        @"SELECT BOX_NAME, COUNT(1) AS AMOUNT FROM CODE_BINDING_RECORD
                          WHERE RECORD_TIME1 >= @today AND RECORD_TIME1 < @tomorrow GROUP BY BOX_NAME", Today()).ToList();
                }
            });
        }

        public List<CodeBindingRecord> QueryByTime()
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.Query<CodeBindingRecord>(
                    @"SELECT * FROM CODE_BINDING_RECORD
                      WHERE RECORD_TIME1 >= @today AND RECORD_TIME1 < @tomorrow ORDER BY RECORD_TIME1", Today()).ToList();
            }
        }

        public CodeBindingRecord QueryByShell(string boxCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // There is no ORDER BY, so when one box code has several rows the one returned is
                // whichever SQLite yields first. Returns null when there is none.
                return connection.QueryFirstOrDefault<CodeBindingRecord>("SELECT * FROM CODE_BINDING_RECORD WHERE BOX_CODE = @boxCode", new { boxCode });
            }
        }

        public bool BindingCode(string boxCode, string linerCode, BaseMaterialInfo materialInfo)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // The binding result and the position are fixed literals. A null material gives an
                // empty box name instead of failing, so such rows group under the empty name in
                // QueryCharts.
                return connection.Execute(
                    @"INSERT INTO CODE_BINDING_RECORD (BOX_CODE, BOX_NAME, LINER_CODE, BINDING_RESULT, RECORD_TIME1, POSITION1)
                      VALUES (@boxCode, @boxName, @linerCode, '成功', @recordTime, 1)",
                    new { boxCode, boxName = materialInfo == null ? "" : materialInfo.MaterialName, linerCode, recordTime = DateTime.Now }) > 0;
            }
        }

        public bool Update(CodeBindingRecord record)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.Execute(
                    @"UPDATE CODE_BINDING_RECORD SET BOX_CODE = @BoxCode, BOX_NAME = @BoxName, LINER_CODE = @LinerCode,
                      BINDING_RESULT = @BindingResult, RECORD_TIME1 = @RecordTime1, POSITION1 = @Position1 WHERE OBJ_ID = @objId", record) > 0;
            }
        }

        public List<dynamic> GetHourAmount()
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // strftime gives the hour as two-digit text, so bindings at 09:05 and 09:50 both
                // land in row '09' with amount 2. Hours without bindings produce no row at all.
                return connection.Query(
                    @"SELECT strftime('%H', RECORD_TIME1) AS PRODUCT_HOUR, COUNT(1) AS PRODUCT_AMOUNT FROM CODE_BINDING_RECORD
                      WHERE RECORD_TIME1 >= @today AND RECORD_TIME1 < @tomorrow GROUP BY PRODUCT_HOUR", Today()).ToList();
            }
        }
    }
}
