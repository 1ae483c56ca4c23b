// Stand-in for the Xam.Plugins.Settings package: the app's settings, kept as a phone keeps them
// across starts, in a JSON file (CrossSettings.FilePath) written through on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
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
                    File.WriteAllText(filePath, JsonConvert.SerializeObject(all, Formatting.Indented));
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
                            JsonConvert.PopulateObject(File.ReadAllText(filePath), values, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                        }
                        catch (JsonException)
                        {
                            // A damaged file is treated as empty, as a phone treats lost preferences.
                        }
                    }
                }

                return values;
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
