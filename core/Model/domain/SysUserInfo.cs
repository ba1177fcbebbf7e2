/*
 * User account row with login credentials, display name and the team the user belongs to.
 */
namespace Talberio.Scada.Model.domain
{
    /// <summary>
    /// 系统用户
    /// </summary>
    public class SysUserInfo
    {
        public int objId { get; set; }
        public string account { get; set; }
        public string password { get; set; }
        public string userName { get; set; }
        public string teamCode { get; set; }
        public string teamName { get; set; }
    }
}
