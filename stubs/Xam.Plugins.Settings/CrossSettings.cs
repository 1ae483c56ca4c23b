// Stand-in for the Xam.Plugins.Settings package: the app's settings, kept as a phone keeps them
// across starts, in a JSON file (CrossSettings.FilePath) written through on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossSettings
    {
        static readonly FileSettings current = new FileSettings();
        static string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".local", "share", "ElneTro", "settings.json");

        /// <summary>
        /// The file the settings are kept in. Setting it makes the next use read that file.
        /// </summary>
        public static string FilePath
        {
            get => filePath;
            set
            {
                filePath = value;
                current.Unload();
            }
        }

        public static ISettings Current => current;

        /// <summary>
        /// The values as strings by key, loaded from FilePath on first use and saved on each change.
        /// </summary>
        sealed class FileSettings : ISettings
        {
            readonly object gate = new object();
            SortedDictionary<string, string> values;

            public void Unload()
            {
                lock (gate)
                {
                    values = null;
                }
            }

            public string GetValueOrDefault(string key, string defaultValue)
            {
                return Read(key, out var text) ? text : defaultValue;
            }

            public bool GetValueOrDefault(string key, bool defaultValue)
            {
                return Read(key, out var text) && bool.TryParse(text, out var value) ? value : defaultValue;
            }

            public int GetValueOrDefault(string key, int defaultValue)
            {
                return Read(key, out var text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                    ? value
                    : defaultValue;
            }

            public DateTime GetValueOrDefault(string key, DateTime defaultValue)
            {
                return Read(key, out var text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value)
                    ? value
                    : defaultValue;
            }

            public void AddOrUpdateValue(string key, string value)
            {
                Write(key, value);
            }

            public void AddOrUpdateValue(string key, bool value)
            {
                Write(key, value ? "true" : "false");
            }

            public void AddOrUpdateValue(string key, int value)
            {
                Write(key, value.ToString(CultureInfo.InvariantCulture));
            }

            public void AddOrUpdateValue(string key, DateTime value)
            {
                Write(key, value.ToString("o", CultureInfo.InvariantCulture));
            }

            public void Remove(string key)
            {
                Write(key, null);
            }

            bool Read(string key, out string text)
            {
                lock (gate)
                {
                    return Load().TryGetValue(key, out text);
                }
            }

            /// <summary>
            /// Stores the value (null removes the key) and writes the whole file.
            /// </summary>
            void Write(string key, string text)
            {
                lock (gate)
                {
                    var all = Load();
                    if (text == null)
                    {
                        all.Remove(key);
                    }
                    else
                    {
                        all[key] = text;
                    }

                    var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                    Directory.CreateDirectory(directory);
                    File.WriteAllText(filePath, SettingsJson.Write(all));
                }
            }

            SortedDictionary<string, string> Load()
            {
                if (values == null)
                {
                    values = new SortedDictionary<string, string>(StringComparer.Ordinal);
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            foreach (var pair in SettingsJson.Read(File.ReadAllText(filePath)))
                            {
                                values[pair.Key] = pair.Value;
                            }
                        }
                        catch (FormatException)
                        {
                            // A damaged file is treated as empty, as a phone treats lost preferences.
                        }
                    }
                }

                return values;
            }
        }

        /// <summary>
        /// Reads and writes the settings file: one JSON object whose values are all strings.
        /// </summary>
        static class SettingsJson
        {
            public static string Write(IDictionary<string, string> all)
            {
                var text = new StringBuilder("{");
                var first = true;
                foreach (var pair in all)
                {
                    text.Append(first ? "\n  " : ",\n  ");
                    AppendString(text, pair.Key);
                    text.Append(": ");
                    AppendString(text, pair.Value);
                    first = false;
                }

                return text.Append("\n}\n").ToString();
            }

            public static List<KeyValuePair<string, string>> Read(string json)
            {
                var result = new List<KeyValuePair<string, string>>();
                var i = 0;
                Expect(json, ref i, '{');
                SkipSpace(json, ref i);
                if (i < json.Length && json[i] == '}')
                {
                    return result;
                }

                while (true)
                {
                    var key = ReadString(json, ref i);
                    Expect(json, ref i, ':');
                    var value = ReadString(json, ref i);
                    result.Add(new KeyValuePair<string, string>(key, value));

                    SkipSpace(json, ref i);
                    if (i < json.Length && json[i] == ',')
                    {
                        i++;
                        continue;
                    }

                    Expect(json, ref i, '}');
                    return result;
                }
            }

            static void AppendString(StringBuilder text, string value)
            {
                text.Append('"');
                foreach (var c in value)
                {
                    switch (c)
                    {
                        case '"': text.Append("\\\""); break;
                        case '\\': text.Append("\\\\"); break;
                        case '\n': text.Append("\\n"); break;
                        case '\r': text.Append("\\r"); break;
                        case '\t': text.Append("\\t"); break;
                        default:
                            if (c < ' ')
                            {
                                text.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                text.Append(c);
                            }
                            break;
                    }
                }

                text.Append('"');
            }

            static string ReadString(string json, ref int i)
            {
                Expect(json, ref i, '"');
                var text = new StringBuilder();
                while (i < json.Length)
                {
                    var c = json[i++];
                    if (c == '"')
                    {
                        return text.ToString();
                    }

                    if (c != '\\')
                    {
                        text.Append(c);
                        continue;
                    }

                    if (i >= json.Length)
                    {
                        break;
                    }

                    var escaped = json[i++];
                    switch (escaped)
                    {
                        case 'n': text.Append('\n'); break;
                        case 'r': text.Append('\r'); break;
                        case 't': text.Append('\t'); break;
                        case 'b': text.Append('\b'); break;
                        case 'f': text.Append('\f'); break;
                        case 'u':
                            if (i + 4 > json.Length ||
                                !int.TryParse(json.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code))
                            {
                                throw new FormatException("Bad \\u escape in settings file.");
                            }
                            text.Append((char)code);
                            i += 4;
                            break;
                        default: text.Append(escaped); break;
                    }
                }

                throw new FormatException("Unterminated string in settings file.");
            }

            static void Expect(string json, ref int i, char expected)
            {
                SkipSpace(json, ref i);
                if (i >= json.Length || json[i] != expected)
                {
                    throw new FormatException($"Expected '{expected}' in settings file.");
                }

                i++;
            }

            static void SkipSpace(string json, ref int i)
            {
                while (i < json.Length && char.IsWhiteSpace(json[i]))
                {
                    i++;
                }
            }
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// The app's key-value settings, for the value types the app keeps.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        bool GetValueOrDefault(string key, bool defaultValue);

        int GetValueOrDefault(string key, int defaultValue);

        DateTime GetValueOrDefault(string key, DateTime defaultValue);

        void AddOrUpdateValue(string key, string value);

        void AddOrUpdateValue(string key, bool value);

        void AddOrUpdateValue(string key, int value);

        void AddOrUpdateValue(string key, DateTime value);

        void Remove(string key);
    }
}
