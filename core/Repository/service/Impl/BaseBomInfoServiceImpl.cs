/*
 * SQLite implementation of the BOM service, opening a fresh connection per call through
 * SqliteContext and mapping rows with Dapper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service.Impl
{
    public class BaseBomInfoServiceImpl : IBaseBomInfoService
    {
        public Task<List<WorkTime>> getWorkTime()
        {
            // Runs the query on a thread-pool thread; the connection is opened and disposed inside
            // the lambda, so it never outlives the task.
            return Task.Run(() =>
            {
                using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
                {
                    return connection.Query<WorkTime>("SELECT START_TIME, END_TIME FROM BASE_WORK_TIME ORDER BY START_TIME").ToList();
                }
            });
        }

        public BaseMaterialInfo GetBomMaterial(string materialCode, string materialSubclass)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Joins BOM rows whose parent is the product to their materials and keeps the
                // requested subclass; there is no ORDER BY, so the row returned among several
                // matches is not fixed, and no match gives null.
                return connection.QueryFirstOrDefault<BaseMaterialInfo>(
                    @"SELECT m.* FROM BASE_BOM_INFO b JOIN BASE_MATERIAL_INFO m ON m.MATERIAL_CODE = b.MATERIAL_CODE
                      WHERE b.PARENT_CODE = @materialCode AND m.MATERIAL_SUBCLASS = @materialSubclass",
                    new { materialCode, materialSubclass });
            }
        }
    }
}
