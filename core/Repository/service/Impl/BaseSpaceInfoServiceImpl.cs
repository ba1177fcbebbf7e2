/*
 * Reads and updates storage-lane rows of BASE_SPACE_INFO through Dapper over SQLite. Each call
 * takes a short-lived connection from SqliteContext, and its using block disposes it. Lookups key
 * on store code and lane code, and list reads come back sorted by lane code, with store code first
 * when all stores are read. The update writes a lane's editable columns by its OBJ_ID.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service.Impl
{
    public class BaseSpaceInfoServiceImpl : IBaseSpaceInfoService
    {
        public BaseSpaceInfo GetSpaceInfoBySpaceCode(string storeCode, string spaceCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Returns null when no lane matches the pair, so callers must check before use.
                return connection.QueryFirstOrDefault<BaseSpaceInfo>(
                    "SELECT * FROM BASE_SPACE_INFO WHERE STORE_CODE = @storeCode AND SPACE_CODE = @spaceCode", new { storeCode, spaceCode });
            }
        }

        public List<BaseSpaceInfo> GetSpaceInfosByStoreCode(string storeCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.Query<BaseSpaceInfo>("SELECT * FROM BASE_SPACE_INFO WHERE STORE_CODE = @storeCode ORDER BY SPACE_CODE", new { storeCode }).ToList();
            }
        }

        public List<BaseSpaceInfo> GetSpaceInfos()
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.Query<BaseSpaceInfo>("SELECT * FROM BASE_SPACE_INFO ORDER BY STORE_CODE, SPACE_CODE").ToList();
            }
        }

        public bool UpdateSpaceInfo(BaseSpaceInfo spaceInfo)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // The WHERE clause keys on OBJ_ID, so the object must come from an earlier read.
                // STORE_CODE and SPACE_CODE are not in the SET list and never change here. Returns
                // false when no row has that id.
                return connection.Execute(
                    @"UPDATE BASE_SPACE_INFO SET SPACE_NAME = @spaceName, SPACE_CAPACITY = @spaceCapacity, SPACE_STOCK = @spaceStock,
                      IN_STORE_FLAG = @inStoreFlag, OUT_STORE_FLAG = @outStoreFlag, UNUSUAL_FLAG = @unusualFlag,
                      MATERIAL_TYPE = @materialType, TYPE_NAME_A = @typeNameA, TYPE_CODE_B = @typeCodeB, TYPE_NAME_B = @typeNameB,
                      TYPE_CODE_C = @typeCodeC, TYPE_NAME_C = @typeNameC WHERE OBJ_ID = @objId", spaceInfo) > 0;
            }
        }
    }
}
