/*
 * Turns values into JSON and back with Newtonsoft's default settings; the scheduler file and the
 * notification queue use it.
 */
using Newtonsoft.Json;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
    public static class Json
    {
        public static string Serialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
