using System;
using System.IO;

namespace ValneRen
{
    internal static class INIread
    {
        /// <summary>
        /// The value of key in [section] of the INI file at path, or an empty string when the file,
        /// the section or the key is absent. Section and key names are case-blind.
        /// </summary>
        public static string ReadIniValue(string path, string section, string key)
        {
            if (!File.Exists(path)) return string.Empty;
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = line.Substring(1, line.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (inSection && equals > 0 && line.Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return string.Empty;
        }
    }
}
