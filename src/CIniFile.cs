/*
 * Parses the file again on every call, line by line. A bracketed line sets the current section.
 * The first key=value line under the matching section gives its trimmed value. Section and key
 * match ignoring case.
 */
using System;
using System.IO;

namespace AMESRestful
{
    // Reads an .ini file: IniReadValue gives a key's value in a section, or "" where the file has none.
    public class CIniFile
    {
        private string path;

        public CIniFile(string INIPath)
        {
            path = INIPath;
        }

        public string IniReadValue(string Section, string Key)
        {
            // A missing file answers the same empty string as an unknown key, so callers cannot
            // tell the two apart.
            if (!File.Exists(path))
            {
                return "";
            }
            string section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // eq must be above zero, so a line starting with '=' or without one is never a
                // key. Only the first '=' splits, so 'Url=a=b' gives 'a=b'.
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (eq > 0 && string.Equals(section, Section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }
    }
}
