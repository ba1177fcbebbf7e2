/*
 * Reads product plans from PRODUCT_PLAN_INFO over a per-call SQLite connection, either as a list
 * for one production line or singly by plan code.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service.Impl
{
    public class ProductPlanInfoServiceImpl : IProductPlanInfoService
    {
        public List<ProductPlanInfo> GetProductPlanInfos(string productLineCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // A null or empty line code makes the first condition true for every row, so plans
                // for all lines come back in insertion id order.
                return connection.Query<ProductPlanInfo>(
                    "SELECT * FROM PRODUCT_PLAN_INFO WHERE IFNULL(@productLineCode, '') = '' OR PRODUCT_LINE_CODE = @productLineCode ORDER BY OBJ_ID",
                    new { productLineCode }).ToList();
            }
        }

        public ProductPlanInfo GetProductPlanInfoByPlanCode(string planCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Returns null when no plan has that code.
                return connection.QueryFirstOrDefault<ProductPlanInfo>("SELECT * FROM PRODUCT_PLAN_INFO WHERE PLAN_CODE = @planCode", new { planCode });
            }
        }
    }
}
