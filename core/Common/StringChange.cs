/*
 * Singleton string helper whose only conversion turns text into an int, with 0 as the fallback.
 */
using System;

namespace HighWayIot.Common
{
    /// <summary>
    /// 字符串转换
    /// </summary>
    public sealed class StringChange
    {
        private static readonly Lazy<StringChange> lazy = new Lazy<StringChange>(() => new StringChange());

        public static StringChange Instance
        {
            get { return lazy.Value; }
        }

        private StringChange() { }

        /// <summary>
        /// 转为整数，不是数字时返回0
        /// </summary>
        public int ParseToInt(string str)
        {
            // TryParse leaves result at 0 when it fails, so null, "12a" and numbers beyond int
            // range all give 0.
            int.TryParse(str, out int result);
            return result;
        }
    }
}
