using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    ///     Reads and writes the values of one settings type, each keyed by the name of the
    ///     property that asks for it.
    /// </summary>
    public sealed class ConfigHandler
    {
        private readonly string _Section;

        internal ConfigHandler(string section)
        {
            _Section = section;
        }

        public ConfigValue<T> Get<T>(T defaultValue, [CallerMemberName] string name = null)
        {
            JToken value = ConfigManager.Read(_Section, name);
            return value == null ? defaultValue : value.ToObject<T>();
        }

        public void Set<T>(ConfigValue<T> value, [CallerMemberName] string name = null)
        {
            ConfigManager.Write(_Section, name, value.IsDefault ? null : JToken.FromObject((T)value));
        }
    }
}
