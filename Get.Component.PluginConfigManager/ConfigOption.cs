namespace Get.Component.PluginConfigManager
{
    /// <summary>
    /// A choice of a drop-down parameter: shown by its name, stored with its value.
    /// </summary>
    public class ConfigOption
    {
        public ConfigOption(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public override string ToString() => Name;
    }
}
