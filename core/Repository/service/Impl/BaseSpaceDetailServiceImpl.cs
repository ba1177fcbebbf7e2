/*
 * SQLite implementation of the space detail repository: it reads a space's rows in arrival order,
 * inserts one row and deletes one row by objId.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service.Impl
{
    public class BaseSpaceDetailServiceImpl : IBaseSpaceDetailService
    {
        public List<BaseSpaceDetail> GetSpaceDetails(string storeCode, string spaceCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Ordering by CREATE_TIME and then OBJ_ID gives rows with equal times a stable
                // order, so index 0 is always the row to take out first.
                return connection.Query<BaseSpaceDetail>(
                    "SELECT * FROM BASE_SPACE_DETAIL WHERE STORE_CODE = @storeCode AND SPACE_CODE = @spaceCode ORDER BY CREATE_TIME, OBJ_ID",
                    new { storeCode, spaceCode }).ToList();
            }
        }

        public bool AddSpaceDetail(BaseSpaceDetail spaceDetail)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // objId is not in the column list, so the database assigns it; the objId on the
                // passed object is neither used nor updated. Returns true when a row was inserted.
                return connection.Execute(
                    @"INSERT INTO BASE_SPACE_DETAIL (STORE_CODE, SPACE_CODE, MATERIAL_CODE, MATERIAL_TYPE, MATERIAL_NAME, CREATE_TIME)
                      VALUES (@storeCode, @spaceCode, @materialCode, @materialType, @materialName, @createTime)", spaceDetail) > 0;
            }
        }

        public bool DeleteSpaceDetailById(int objId)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Returns false when no row has that objId, for example when the row was already
                // deleted.
                return connection.Execute("DELETE FROM BASE_SPACE_DETAIL WHERE OBJ_ID = @objId", new { objId }) > 0;
            }
        }
    }
}
