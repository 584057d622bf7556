/*
 * A typed parameter whose value moves to and from JSON for ConfigManager. The value changes only
 * through the explicit IValueParameter members, so outside code can read Value but cannot set it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Get.Component.PluginConfigManager
{
    /// <summary>
    /// A parameter with a value of type T and its default.
    /// </summary>
    public class ConfigParameter<T> : IValueParameter
    {
        public ConfigParameter(string name, T defaultValue)
        {
            Name = name;
            Value = defaultValue;
        }

        public string Name { get; }

        public T Value { get; private set; }

        public List<ConfigOption> SelectionOptions { get; set; }

        JToken IValueParameter.Token
        {
            // A null value becomes a JSON null token, so the written file still holds the key.
            get => Value is null ? JValue.CreateNull() : JToken.FromObject(Value);
            // A token that does not convert to T throws. Load catches that and keeps the values it
            // had, since it swaps in its copies only after all of them are set.
            set => Value = value.ToObject<T>();
        }

        JToken IValueParameter.Parse(string text)
        {
            // The text is read with the invariant culture, e.g. "1.5" for a double. A null result
            // throws FormatException.
            return JToken.FromObject(TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text) ?? throw new FormatException($"'{text}' is not a {typeof(T).Name}"));
        }

        /// <summary>
        /// This is a shallow copy: Value and the SelectionOptions list are shared with the original
        /// when they are reference types.
        /// </summary>
        IValueParameter IValueParameter.Copy() => (IValueParameter)MemberwiseClone();

        public override string ToString() => $"{Value}";
    }
}
