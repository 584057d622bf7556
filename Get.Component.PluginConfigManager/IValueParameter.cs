using Newtonsoft.Json.Linq;

namespace Get.Component.PluginConfigManager
{
    /// <summary>
    /// What <see cref="ConfigManager"/> needs of a parameter whatever its value type.
    /// </summary>
    internal interface IValueParameter : IBaseParameter
    {
        /// <summary>
        /// The value as JSON, as the config file stores it.
        /// </summary>
        JToken Token { get; set; }

        /// <summary>
        /// The value from the editor's text.
        /// </summary>
        JToken Parse(string text);

        IValueParameter Copy();
    }
}
