/*
 * Keeps every settings type's values in one JSON file, in a section named after the type's full
 * name. Each Read and Write loads the whole file from disk under one lock, and each Write saves
 * the whole file back, so values never sit cached in memory.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    ///     Keeps one set of values per settings type in settings.json in the data folder, so they
    ///     survive a restart.
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// Makes each write's load, change and save one step for this process, so two writes cannot
        /// drop each other's changes.
        /// </summary>
        private static readonly object _FileLock = new object();

        private static string SettingsFile => Path.Combine(Storage.DataFolder, "settings.json");

        public static ConfigHandler GetHandler(Type type)
        {
            return new ConfigHandler(type.FullName);
        }

        internal static JToken Read(string section, string name)
        {
            lock (_FileLock)
            {
                // A missing section or name gives null, and ConfigHandler.Get then returns its
                // default value.
                return Load()[section]?[name];
            }
        }

        internal static void Write(string section, string name, JToken value)
        {
            lock (_FileLock)
            {
                JObject settings = Load();
                // A section that is missing, or is not a JSON object, is replaced with an empty
                // object.
                if (!(settings[section] is JObject values))
                {
                    settings[section] = values = new JObject();
                }
                if (value == null)
                {
                    // Removing the key, rather than storing null, makes the setting read back as
                    // its default.
                    values.Remove(name);
                }
                else
                {
                    values[name] = value;
                }
                Directory.CreateDirectory(Storage.DataFolder);
                File.WriteAllText(SettingsFile, settings.ToString());
            }
        }

        private static JObject Load()
        {
            if (!File.Exists(SettingsFile))
            {
                return new JObject();
            }
            // Dates stay strings here, so a string setting reads back exactly as it was written.
            return JsonConvert.DeserializeObject<JObject>(File.ReadAllText(SettingsFile),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }
}
