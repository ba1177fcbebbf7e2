/*
 * Singleton that supplies PLC address strings from the [plc] section of App.ini. It rereads the
 * file on each property access, so changes apply without a restart, and an absent key yields an
 * empty string. The values are plain text here and are not checked for format.
 */
using System;
using System.IO;

namespace HighWayIot.Config
{
    /// <summary>
    /// PLC地址配置：读写程序目录下App.ini的[plc]节
    /// </summary>
    public sealed class PlcConfig
    {
        private static readonly Lazy<PlcConfig> lazy = new Lazy<PlcConfig>(() => new PlcConfig());

        public static PlcConfig Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// A separate IniFile on the same file as AppConfig; this instance's lock covers only its
        /// own reads.
        /// </summary>
        private readonly IniFile iniFile = new IniFile(Path.Combine(AppContext.BaseDirectory, "App.ini"));

        private PlcConfig() { }

        /// <summary>
        /// 空板数量
        /// </summary>
        public string null_shell_amount
        {
            get { return iniFile.Read("plc", "null_shell_amount"); }
        }

        /// <summary>
        /// 放空板开关
        /// </summary>
        public string null_shell_open
        {
            get { return iniFile.Read("plc", "null_shell_open"); }
        }

        /// <summary>
        /// 入库货道下发
        /// </summary>
        public string in_store_space
        {
            get { return iniFile.Read("plc", "in_store_space"); }
        }

        /// <summary>
        /// 入库完成货道
        /// </summary>
        public string in_store_finish
        {
            get { return iniFile.Read("plc", "in_store_finish"); }
        }

        /// <summary>
        /// 出库货道下发
        /// </summary>
        public string out_store_space
        {
            get { return iniFile.Read("plc", "out_store_space"); }
        }

        /// <summary>
        /// 出库完成货道
        /// </summary>
        public string out_store_finish
        {
            get { return iniFile.Read("plc", "out_store_finish"); }
        }
    }
}
