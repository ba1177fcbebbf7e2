/*
 * Singleton built on first access that maps the shell and liner store codes from AppConfig to one
 * MemoryPlc each.
 */
using System;
using System.Collections.Generic;
using HighWayIot.Config;

namespace HighWayIot.Plc
{
    /// <summary>
    /// PLC连接池：箱壳仓库与内胆仓库各一台，以仓库编码为键
    /// </summary>
    public sealed class PlcPool
    {
        private static readonly Lazy<PlcPool> lazy = new Lazy<PlcPool>(() => new PlcPool());

        public static PlcPool Instance
        {
            get { return lazy.Value; }
        }

        public Dictionary<string, IPlc> keyValuePairs { get; } = new Dictionary<string, IPlc>();

        private PlcPool()
        {
            // Dictionary.Add throws if both store codes read the same, which makes the first
            // Instance access fail.
            keyValuePairs.Add(AppConfig.Instance.shellStoreCode, new MemoryPlc());
            keyValuePairs.Add(AppConfig.Instance.linerStoreCode, new MemoryPlc());
        }

        public Dictionary<string, IPlc> GetAll()
        {
            // Returns the live dictionary rather than a copy, so every caller iterates the same
            // entries.
            return keyValuePairs;
        }
    }
}
