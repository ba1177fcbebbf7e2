/*
 * Login check, user search by text, and an asynchronous count of fixtures grouped by status for
 * charts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Talberio.Scada.Model.domain;
using Talberio.Scada.Model.dto;

namespace HighWayIot.Repository.service
{
    public interface ISysUserInfoService
    {
        /// <summary>
        /// 夹具数量按状态统计
        /// </summary>
        Task<List<ModelStatusCharts>> StatisticalModelStatus();

        /// <summary>
        /// 登录校验：账号与密码一致时返回用户，否则null
        /// </summary>
        SysUserInfo GetUserInfo(string account, string password);

        /// <summary>
        /// 账号或姓名包含查询内容的用户，查询内容为空时返回全部
        /// </summary>
        List<SysUserInfo> GetUserInfos(string search);
    }
}
