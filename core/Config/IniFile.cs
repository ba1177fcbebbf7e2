/*
 * Minimal line-based INI reader and writer for one file. Both operations reread the whole file
 * under an instance lock and track the current section from header lines. A key matches only as an
 * exact "key=" prefix. Write edits the list of lines and then rewrites the full file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HighWayIot.Config
{
    /// <summary>
    /// ini配置文件读写：[节] 下的 键=值
    /// </summary>
    public class IniFile
    {
        private readonly string path;
        private readonly object locker = new object();

        public IniFile(string path)
        {
            this.path = path;
        }

        public string Read(string section, string key)
        {
            lock (locker)
            {
                string current = null;
                // Lines are trimmed first, so indentation is ignored and a returned value never
                // carries the line's leading or trailing spaces; if the file is missing,
                // ReadAllLines throws.
                foreach (string line in File.ReadAllLines(path).Select(x => x.Trim()))
                {
                    if (line.StartsWith("["))
                    {
                        current = line.Trim('[', ']');
                    }
                    else if (current == section && line.StartsWith(key + "="))
                    {
                        // Takes everything after the first "key=", so "a=b=c" read for key a
                        // yields "b=c"; no spaces may surround the equals sign, because "a = 1"
                        // does not start with "a=".
                        return line.Substring(key.Length + 1);
                    }
                }
                // Reached when the section or the key is absent; if a key repeats, the first match
                // wins.
                return string.Empty;
            }
        }

        /// <summary>
        /// 写入键值：键已存在则替换，否则加在节的末尾，节不存在则新建
        /// </summary>
        public void Write(string section, string key, string value)
        {
            lock (locker)
            {
                List<string> lines = File.ReadAllLines(path).ToList();
                string current = null;
                int insertAt = -1;
                for (int i = 0; i < lines.Count; i++)
                {
                    string line = lines[i].Trim();
                    if (line.StartsWith("["))
                    {
                        current = line.Trim('[', ']');
                    }
                    else if (current == section && line.StartsWith(key + "="))
                    {
                        // Only the first matching line is replaced, and it loses any original
                        // indentation.
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(path, lines);
                        return;
                    }
                    // The header line itself counts, so insertAt ends one past the section's last
                    // non-blank line; for [system], b=2, a blank line, [plc], the new key goes
                    // right after b=2 and ahead of the blank line.
                    if (current == section && line.Length > 0)
                    {
                        insertAt = i + 1;
                    }
                }
                // No header for the section was seen, so a new header is appended at the end of
                // the file and the key goes directly beneath it.
                if (insertAt < 0)
                {
                    lines.Add("[" + section + "]");
                    insertAt = lines.Count;
                }
                lines.Insert(insertAt, key + "=" + value);
                File.WriteAllLines(path, lines);
            }
        }
    }
}
