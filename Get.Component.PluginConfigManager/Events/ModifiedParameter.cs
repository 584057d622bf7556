namespace Get.Component.PluginConfigManager.Events
{
    /// <summary>
    /// A parameter changed by a save, with its old and new value.
    /// </summary>
    public class ModifiedParameter
    {
        public ModifiedParameter(string name, string oldValue, string newValue)
        {
            Name = name;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string Name { get; }

        public string OldValue { get; }

        public string NewValue { get; }

        public override string ToString() => $"'{Name}': '{OldValue}' -> '{NewValue}'";
    }
}
