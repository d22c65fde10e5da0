using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OscilloscopeBase.Utilities
{
    /// <summary>
    /// 讀/寫 ini檔: plain "[section]" and "key=value" lines. Section and key names are compared
    /// case-insensitively, and names and values are trimmed.
    /// </summary>
    public class RWIniFile
    {
        /// <summary>
        /// 讀取數值
        /// </summary>
        /// <returns>The value, or "" when the file, section or key is missing.</returns>
        public string ReadValue(string section, string key, string iniFilePath)
        {
            if (!File.Exists(iniFilePath))
                return "";

            string currentSection = null;
            foreach (string line in File.ReadAllLines(iniFilePath, Encoding.Default))
            {
                string text = line.Trim();
                string sectionName = GetSectionName(text);

                if (sectionName != null)
                    currentSection = sectionName;
                else if (IsSameName(currentSection, section) && IsSameName(GetKeyName(text), key))
                    return text.Substring(text.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        /// <summary>
        /// 寫入數值: replaces the key's line, or adds the key at the end of its section, or adds
        /// the section at the end of the file. A missing file is created.
        /// </summary>
        public void WriteValue(string section, string key, string value, string iniFilePath)
        {
            List<string> lines = new List<string>();
            if (File.Exists(iniFilePath))
                lines.AddRange(File.ReadAllLines(iniFilePath, Encoding.Default));

            string newLine = key + "=" + value;
            bool inSection = false;
            int insertAt = -1;

            for (int i = 0; i < lines.Count; i++)
            {
                string text = lines[i].Trim();
                string sectionName = GetSectionName(text);

                if (sectionName != null)
                {
                    // The section ends where the next one begins.
                    if (inSection)
                        break;
                    inSection = IsSameName(sectionName, section);
                    if (inSection)
                        insertAt = i + 1;
                }
                else if (inSection)
                {
                    if (IsSameName(GetKeyName(text), key))
                    {
                        lines[i] = newLine;
                        File.WriteAllLines(iniFilePath, lines.ToArray(), Encoding.Default);
                        return;
                    }
                    // New keys go after the last non-blank line of the section.
                    if (text.Length > 0)
                        insertAt = i + 1;
                }
            }

            if (insertAt < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, newLine);
            File.WriteAllLines(iniFilePath, lines.ToArray(), Encoding.Default);
        }

        /// <summary>
        /// "[name]" gives the trimmed name; any other line gives null.
        /// </summary>
        private static string GetSectionName(string text)
        {
            if (text.StartsWith("[") && text.EndsWith("]"))
                return text.Substring(1, text.Length - 2).Trim();
            return null;
        }

        /// <summary>
        /// "name=value" gives the trimmed name; a line without "=" gives null.
        /// </summary>
        private static string GetKeyName(string text)
        {
            int indexOfEqual = text.IndexOf('=');
            return indexOfEqual >= 0 ? text.Substring(0, indexOfEqual).Trim() : null;
        }

        private static bool IsSameName(string name, string wanted)
        {
            return name != null && name.Equals(wanted, StringComparison.OrdinalIgnoreCase);
        }
    }
}
