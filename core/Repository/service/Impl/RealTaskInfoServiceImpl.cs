/*
 * Persists warehouse tasks in REAL_TASK_INFO and queries them by type and status, by type alone,
 * or by task code. List queries sort by creation time, with OBJ_ID breaking ties. Adding a task
 * writes the new row id back into the passed object, and UpdateTaskInfo and DeleteTaskInfoById
 * later use that id as their key. Each call opens and disposes its own SQLite connection.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using HighWayIot.Repository.database;
using Microsoft.Data.Sqlite;
using Talberio.Scada.Model.domain;

namespace HighWayIot.Repository.service.Impl
{
    public class RealTaskInfoServiceImpl : IRealTaskInfoService
    {
        public List<RealTaskInfo> GetTaskInfosByTaskStatus(string[] storeCodes, int taskType, int taskStatus)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Dapper expands the array into one parameter per code inside IN, and an empty
                // array matches no row.
                return connection.Query<RealTaskInfo>(
                    @"SELECT * FROM REAL_TASK_INFO WHERE STORE_CODE IN @storeCodes AND TASK_TYPE = @taskType AND TASK_STATUS = @taskStatus
                      ORDER BY CREATE_TIME, OBJ_ID", new { storeCodes, taskType, taskStatus }).ToList();
            }
        }

        public List<RealTaskInfo> GetTaskInfosByTaskType(int taskType)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.Query<RealTaskInfo>("SELECT * FROM REAL_TASK_INFO WHERE TASK_TYPE = @taskType ORDER BY CREATE_TIME, OBJ_ID", new { taskType }).ToList();
            }
        }

        public RealTaskInfo GetTaskInfoByTaskCode(string taskCode)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Returns null when no task has that code.
                return connection.QueryFirstOrDefault<RealTaskInfo>("SELECT * FROM REAL_TASK_INFO WHERE TASK_CODE = @taskCode", new { taskCode });
            }
        }

        /// <summary>
        /// 新增任务，并回填objId
        /// </summary>
        public bool AddTaskInfo(RealTaskInfo taskInfo)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // The insert and last_insert_rowid() run as one command on the same connection, so
                // the scalar is this row's id. It is stored on the object before the check below.
                taskInfo.objId = connection.ExecuteScalar<int>(
                    @"INSERT INTO REAL_TASK_INFO (TASK_CODE, TASK_TYPE, TASK_STATUS, STORE_CODE, SPACE_CODE, MATERIAL_CODE, MATERIAL_TYPE, PLAN_CODE, CREATE_TIME)
                      VALUES (@taskCode, @taskType, @taskStatus, @storeCode, @spaceCode, @materialCode, @materialType, @planCode, @createTime);
                      SELECT last_insert_rowid();", taskInfo);
                return taskInfo.objId > 0;
            }
        }

        public bool UpdateTaskInfo(RealTaskInfo taskInfo)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                // Only the status, lane and material columns change; type, store and creation time
                // keep their inserted values.
                return connection.Execute(
                    @"UPDATE REAL_TASK_INFO SET TASK_STATUS = @taskStatus, SPACE_CODE = @spaceCode, MATERIAL_CODE = @materialCode
                      WHERE OBJ_ID = @objId", taskInfo) > 0;
            }
        }

        public bool DeleteTaskInfoById(int objId)
        {
            using (SqliteConnection connection = SqliteContext.Instance.GetConnection())
            {
                return connection.Execute("DELETE FROM REAL_TASK_INFO WHERE OBJ_ID = @objId", new { objId }) > 0;
            }
        }
    }
}
