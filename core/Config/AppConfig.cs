/*
 * Exposes the application's settings as properties. Most of them read the [system] section of
 * App.ini in the program directory on every access, through one IniFile owned by this singleton.
 * The team and account properties live only in memory for the running session. Because nothing is
 * cached, edits to the file take effect on the next read, and a missing key comes back as an empty
 * string. searchItems is the only setting written back to the file.
 */
using System;
using System.IO;

namespace HighWayIot.Config
{
    /// <summary>
    /// 系统配置：读写程序目录下App.ini的[system]节；班组与账号只保存在内存中
    /// </summary>
    public sealed class AppConfig
    {
        private static readonly Lazy<AppConfig> lazy = new Lazy<AppConfig>(() => new AppConfig());

        public static AppConfig Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// PlcConfig opens the same file through its own IniFile, so the lock inside each instance
        /// does not serialize access between the two.
        /// </summary>
        private readonly IniFile iniFile = new IniFile(Path.Combine(AppContext.BaseDirectory, "App.ini"));

        private AppConfig() { }

        /// <summary>
        /// 当前班组编号
        /// </summary>
        public string TeamCode { get; set; }

        /// <summary>
        /// 当前班组名称
        /// </summary>
        public string TeamName { get; set; }

        /// <summary>
        /// 当前登录账号
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 箱壳仓库编码
        /// </summary>
        public string shellStoreCode
        {
            get { return iniFile.Read("system", "shellStoreCode"); }
        }

        /// <summary>
        /// 内胆仓库编码
        /// </summary>
        public string linerStoreCode
        {
            get { return iniFile.Read("system", "linerStoreCode"); }
        }

        /// <summary>
        /// 发泡前仓库编码
        /// </summary>
        public string foamBeforeStoreCode
        {
            get { return iniFile.Read("system", "foamBeforeStoreCode"); }
        }

        /// <summary>
        /// 箱壳扫码器IP
        /// </summary>
        public string shellHikRobotIp
        {
            get { return iniFile.Read("system", "shellHikRobotIp"); }
        }

        /// <summary>
        /// 内胆扫码器IP
        /// </summary>
        public string linerHikRobotIp
        {
            get { return iniFile.Read("system", "linerHikRobotIp"); }
        }

        /// <summary>
        /// 壳胆绑定工位扫码枪IP
        /// </summary>
        public string bindingGunIp
        {
            get { return iniFile.Read("system", "bindingGunIp"); }
        }

        /// <summary>
        /// 扫码器服务端口
        /// </summary>
        public string scannerPort
        {
            // Returned as text, so callers needing a number must convert it;
            // StringChange.ParseToInt, for example, yields 0 for anything that is not a valid
            // integer.
            get { return iniFile.Read("system", "scannerPort"); }
        }

        /// <summary>
        /// SQLite数据库文件，相对路径以程序目录为准
        /// </summary>
        public string databasePath
        {
            // SqliteContext combines this value with AppContext.BaseDirectory; an absolute path
            // replaces the base directory, because Path.Combine keeps a rooted second part.
            get { return iniFile.Read("system", "databasePath"); }
        }

        /// <summary>
        /// 工位名称
        /// </summary>
        public string stationName
        {
            get { return iniFile.Read("system", "stationName"); }
        }

        /// <summary>
        /// 生产计划查询条件，以%分隔
        /// </summary>
        public string searchItems
        {
            get { return iniFile.Read("system", "searchItems"); }
            // Rewrites App.ini through IniFile.Write, which replaces the existing searchItems line
            // or adds one at the end of the [system] section.
            set { iniFile.Write("system", "searchItems", value); }
        }

        /// <summary>
        /// 箱壳物料小类
        /// </summary>
        public string shellMaterialType
        {
            // Read together with linerMaterialType by BaseMaterialInfoServiceImpl.getShellAndLiner
            // as the two subclass codes to filter on.
            get { return iniFile.Read("system", "shellMaterialType"); }
        }

        /// <summary>
        /// 内胆物料小类
        /// </summary>
        public string linerMaterialType
        {
            get { return iniFile.Read("system", "linerMaterialType"); }
        }
    }
}
