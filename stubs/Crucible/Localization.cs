// Replacement for the maker's UI framework Crucible (not public), written from its callers:
// Crucible.Localization, ${Key} replacement from the string table Strings.txt, with variants.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Crucible.Localization
{
    /// <summary>
    /// Replaces every ${Key} in a text by the string table's text. The table is Strings.txt beside the
    /// program, read once: `Key = text` a line (`#` comments and blank lines skipped, `\n` = newline);
    /// `Key[category=spec] = text` is a variant of Key, used once Specialize(category, spec) was called.
    /// Keys are compared without regard to case; an unknown key stays as it is.
    /// </summary>
    public static class Localizer
    {
        private class Entry
        {
            public string Plain;
            public readonly List<string[]> Variants = new List<string[]>(); // category, spec, text
        }

        private static readonly Regex KeyPattern = new Regex(@"\$\{([^{}]*)\}");
        private static readonly Dictionary<string, string> specs =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, Entry> table;

        public static string Translate(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("${", StringComparison.Ordinal) < 0)
            {
                return text;
            }

            // Repeat while texts bring in further keys (bounded, in case a text names its own key).
            for (int i = 0; i < 16; i++)
            {
                string next = KeyPattern.Replace(text, m =>
                {
                    string found = Lookup(m.Groups[1].Value);
                    return found ?? m.Value;
                });
                if (next == text)
                {
                    break;
                }
                text = next;
            }
            return text;
        }

        /// <summary>From now on, keys with variants of this category use the variant `spec`.</summary>
        public static void Specialize(string category, string spec)
        {
            specs[category] = spec;
        }

        private static string Lookup(string key)
        {
            Entry entry;
            if (!Table.TryGetValue(key.Trim(), out entry))
            {
                return null;
            }

            foreach (var v in entry.Variants)
            {
                string spec;
                if (specs.TryGetValue(v[0], out spec) && string.Equals(spec, v[1], StringComparison.OrdinalIgnoreCase))
                {
                    return v[2];
                }
            }
            if (entry.Plain != null)
            {
                return entry.Plain;
            }
            return entry.Variants.Count > 0 ? entry.Variants[0][2] : null;
        }

        private static Dictionary<string, Entry> Table
        {
            get
            {
                if (table == null)
                {
                    table = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings.txt"));
                }
                return table;
            }
        }

        private static Dictionary<string, Entry> Load(string path)
        {
            var result = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(path))
            {
                return result;
            }

            foreach (var raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.TrimStart();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                // The separator is the first '=' outside a [category=spec] part.
                int eq = -1;
                int depth = 0;
                for (int i = 0; i < line.Length; i++)
                {
                    char c = line[i];
                    if (c == '[') depth++;
                    else if (c == ']') depth--;
                    else if (c == '=' && depth <= 0)
                    {
                        eq = i;
                        break;
                    }
                }
                if (eq < 0)
                {
                    continue;
                }

                string key = line.Substring(0, eq).Trim();
                string text = line.Substring(eq + 1).TrimStart().Replace("\\n", "\n");

                string category = null;
                string spec = null;
                if (key.EndsWith("]"))
                {
                    int open = key.LastIndexOf('[');
                    string inside = open >= 0 ? key.Substring(open + 1, key.Length - open - 2) : "";
                    int sep = inside.IndexOf('=');
                    if (open >= 0 && sep > 0)
                    {
                        category = inside.Substring(0, sep).Trim();
                        spec = inside.Substring(sep + 1).Trim();
                        key = key.Substring(0, open).Trim();
                    }
                }

                Entry entry;
                if (!result.TryGetValue(key, out entry))
                {
                    entry = new Entry();
                    result[key] = entry;
                }
                if (category == null)
                {
                    entry.Plain = text;
                }
                else
                {
                    entry.Variants.Add(new[] { category, spec, text });
                }
            }
            return result;
        }
    }

    public static class LocalizationExtensions
    {
        /// <summary>Translates ${EnumTypeName/Value}, e.g. ${HazardType/Chemical}.</summary>
        public static string ToLocalizedString(this Enum value)
        {
            return Localizer.Translate("${" + value.GetType().Name + "/" + value + "}");
        }
    }
}
