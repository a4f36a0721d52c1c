using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RenbeTo.Beltetix.Misc
{
    /// <summary>
    /// Reads and writes Windows profile (.ini) files in managed code. Section and key names
    /// compare without case. Paths may use '\' as the separator on every platform.
    /// </summary>
    public static class IniFileAccess
    {
        private static readonly object lockObject = new object();

        /// <summary>
        /// Returns the value of key in section, or defaultValue when the file, the section or the
        /// key is missing.
        /// </summary>
        public static string GetIniFileString(string path, string section, string key, string defaultValue)
        {
            lock (lockObject)
            {
                List<string> lines = ReadLines(path);
                int index = FindKey(lines, section, key);
                if (index < 0)
                {
                    return defaultValue;
                }
                string line = lines[index];
                return line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Sets key in section to value, adding the section and the key when missing. A null value
        /// deletes the key, and a null key deletes the whole section.
        /// </summary>
        public static bool WritePrivateProfileString(string section, string key, string value, string path)
        {
            lock (lockObject)
            {
                path = LocalPath(path);
                List<string> lines = ReadLines(path);
                int sectionIndex = FindSection(lines, section);
                if (key == null)
                {
                    if (sectionIndex >= 0)
                    {
                        lines.RemoveRange(sectionIndex, SectionEnd(lines, sectionIndex) - sectionIndex);
                    }
                }
                else
                {
                    int index = FindKey(lines, section, key);
                    if (value == null)
                    {
                        if (index >= 0)
                        {
                            lines.RemoveAt(index);
                        }
                    }
                    else if (index >= 0)
                    {
                        lines[index] = key + "=" + value;
                    }
                    else if (sectionIndex >= 0)
                    {
                        lines.Insert(SectionEnd(lines, sectionIndex), key + "=" + value);
                    }
                    else
                    {
                        lines.Add("[" + section + "]");
                        lines.Add(key + "=" + value);
                    }
                }
                File.WriteAllLines(path, lines.ToArray(), Encoding.Default);
                return true;
            }
        }

        private static string LocalPath(string path)
        {
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static List<string> ReadLines(string path)
        {
            path = LocalPath(path);
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.Default)) : new List<string>();
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]") &&
                    string.Compare(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The index after the last line of the section that starts at sectionIndex.
        /// </summary>
        private static int SectionEnd(List<string> lines, int sectionIndex)
        {
            int end = sectionIndex + 1;
            while (end < lines.Count && !lines[end].Trim().StartsWith("["))
            {
                end++;
            }
            return end;
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            int sectionIndex = FindSection(lines, section);
            if (sectionIndex < 0)
            {
                return -1;
            }
            for (int i = sectionIndex + 1; i < SectionEnd(lines, sectionIndex); i++)
            {
                int pos = lines[i].IndexOf('=');
                if (pos > 0 && string.Compare(lines[i].Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
