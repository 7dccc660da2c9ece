/*
 * Parses an ini file once, in the constructor, into case-insensitive dictionaries of sections and
 * their parameters. Lines are read in order, and each name=value line belongs to the most recent
 * section header.
 */
using System;
using System.Collections.Generic;
using ZetaLongPaths;

namespace EverDoc.Model
{
    /// <summary>
    /// An .ini file read into its sections and their "name=value" parameters; names are matched
    /// ignoring case, lines starting with ';' or '#' are comments.
    /// </summary>
    public sealed class IniFile
    {
        public Dictionary<string, IniSection> Sections { get; } = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path)
        {
            IniSection section = null;
            // Text is split on '\n' only; the Trim below removes the '\r' left by Windows line
            // endings.
            foreach (var rawLine in ZlpIOHelper.ReadAllText(path, System.Text.Encoding.Default).Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated section header reopens the existing section, so the parameters of
                    // both blocks merge.
                    if (!Sections.TryGetValue(name, out section))
                        Sections.Add(name, section = new IniSection());
                }
                else if (section != null && line.IndexOf('=') > 0)
                {
                    // Reached only after a header, for lines with a non-empty name before '='; the
                    // split is at the first '=', so 'Path = a=b' gives name 'Path' and value
                    // 'a=b'.
                    var index = line.IndexOf('=');
                    var parameter = new IniParameter(line.Substring(0, index).Trim(), line.Substring(index + 1).Trim());
                    // A repeated parameter name overwrites the earlier entry, so the last value
                    // wins.
                    section.Parameters[parameter.ParameterName] = parameter;
                }
            }
        }
    }

    public sealed class IniSection
    {
        public Dictionary<string, IniParameter> Parameters { get; } = new Dictionary<string, IniParameter>(StringComparer.OrdinalIgnoreCase);
    }

    public sealed class IniParameter
    {
        public string ParameterName { get; }
        public string ParameterValue { get; }

        public IniParameter(string parameterName, string parameterValue)
        {
            ParameterName = parameterName;
            ParameterValue = parameterValue;
        }
    }
}
