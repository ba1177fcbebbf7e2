/*
 * SQLite implementation of material lookups through Dapper, with each call on its own connection.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using HighWayIot.Config;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service.Impl
{
    public class BaseMaterialInfoServiceImpl : IBaseMaterialInfoService
    {
        public BaseMaterialInfo GetMaterialInfoByType(string materialCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // QueryFirstOrDefault returns null when no material has that code.
                return connection.QueryFirstOrDefault<BaseMaterialInfo>("SELECT * FROM BASE_MATERIAL_INFO WHERE MATERIAL_CODE = @materialCode", new { materialCode });
            }
        }

        public List<BaseMaterialInfo> getShellAndLiner()
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Dapper expands the array into an IN list of two parameters, and both subclass
                // codes are reread from App.ini on each call.
                return connection.Query<BaseMaterialInfo>("SELECT * FROM BASE_MATERIAL_INFO WHERE MATERIAL_SUBCLASS IN @subclasses ORDER BY MATERIAL_CODE",
                    new { subclasses = new[] { AppConfig.Instance.shellMaterialType, AppConfig.Instance.linerMaterialType } }).ToList();
            }
        }
    }
}
