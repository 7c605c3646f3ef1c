// Stand-in for the Windows registry behind Storage.Registry.GetValue. Values come from
// registry.json in the data folder: an object keyed by the full value path, such as
// "HKEY_LOCAL_MACHINE\\SYSTEM\\Setup\\OOBEInProgress". A number reads back as a boxed int, any other
// value as a string.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Torritix.Obviria.FrameworkCore
{
    public static partial class Storage
    {
        public static class Registry
        {
            public static object GetValue(string path, object defaultValue)
            {
                string file = Path.Combine(DataFolder, "registry.json");
                if (!File.Exists(file))
                {
                    return defaultValue;
                }
                // Registry paths are not case sensitive.
                JToken value = JObject.Parse(File.ReadAllText(file)).GetValue(path, StringComparison.OrdinalIgnoreCase);
                if (value == null || value.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
                return value.Type == JTokenType.Integer ? (object)(int)value : (string)value;
            }
        }
    }
}
