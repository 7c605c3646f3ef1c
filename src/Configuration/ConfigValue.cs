/*
 * Wraps a setting's value with a flag that tells "put back to default" apart from an ordinary
 * value. Equality and hashing use only the value.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    ///     A setting's value. It converts to and from T, and Default, when assigned to a setting,
    ///     puts that setting back to its default.
    /// </summary>
    public struct ConfigValue<T>
    {
        private readonly T _Value;

        private ConfigValue(T value, bool isDefault)
        {
            _Value = value;
            // IsDefault is true only for Default, and ConfigHandler.Set writes null for it, which
            // removes the key.
            IsDefault = isDefault;
        }

        internal bool IsDefault { get; }

        public static ConfigValue<T> Default => new ConfigValue<T>(default(T), true);

        public static implicit operator ConfigValue<T>(T value) => new ConfigValue<T>(value, false);

        public static implicit operator T(ConfigValue<T> value) => value._Value;

        /// <summary>
        /// The flag is ignored here, so for int, Default == 0 is true, although only Default resets
        /// the setting.
        /// </summary>
        public static bool operator ==(ConfigValue<T> left, ConfigValue<T> right) => EqualityComparer<T>.Default.Equals(left._Value, right._Value);

        public static bool operator !=(ConfigValue<T> left, ConfigValue<T> right) => !(left == right);

        public static bool operator ==(ConfigValue<T> left, T right) => EqualityComparer<T>.Default.Equals(left._Value, right);

        public static bool operator !=(ConfigValue<T> left, T right) => !(left == right);

        public override bool Equals(object obj) => obj is ConfigValue<T> other && this == other;

        public override int GetHashCode() => EqualityComparer<T>.Default.GetHashCode(_Value);

        /// <summary>
        /// A null value gives a null string.
        /// </summary>
        public override string ToString() => _Value?.ToString();
    }
}
