/*
 * Serves the login check, the user search and a count of models per status, each over its own
 * SQLite connection. The count runs on the thread pool and returns a task.
 */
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
    public class SysUserInfoServiceImpl : ISysUserInfoService
    {
        public Task<List<ModelStatusCharts>> StatisticalModelStatus()
        {
            return Task.Run(() =>
            {
                using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
                {
                    // The columns are aliased to XValue and YValue so Dapper fills
                    // ModelStatusCharts by name, one row per status value.
                    return connection.Query<ModelStatusCharts>(
                        "SELECT MODEL_STATUS AS XValue, COUNT(1) AS YValue FROM BASE_MODEL_INFO GROUP BY MODEL_STATUS ORDER BY MODEL_STATUS").ToList();
                }
            });
        }

        public SysUserInfo GetUserInfo(string account, string password)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Both values must match the same row, otherwise the result is null. The login
                // window reads null as wrong credentials.
                return connection.QueryFirstOrDefault<SysUserInfo>(
                    "SELECT * FROM SYS_USER_INFO WHERE ACCOUNT = @account AND PASSWORD = @password", new { account, password });
            }
        }

        public List<SysUserInfo> GetUserInfos(string search)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // A null or empty search returns every user. Otherwise a row matches when the text
                // occurs anywhere in its account or user name.
                return connection.Query<SysUserInfo>(
                    @"SELECT * FROM SYS_USER_INFO WHERE IFNULL(@search, '') = ''
                      OR instr(ACCOUNT, @search) > 0 OR instr(USER_NAME, @search) > 0 ORDER BY ACCOUNT", new { search }).ToList();
            }
        }
    }
}
