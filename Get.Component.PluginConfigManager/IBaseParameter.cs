using System.Collections.Generic;

namespace Get.Component.PluginConfigManager
{
    /// <summary>
    /// A named configuration parameter.
    /// </summary>
    public interface IBaseParameter
    {
        string Name { get; }

        /// <summary>
        /// The values the editor offers in a drop-down; null for a free text value.
        /// </summary>
        List<ConfigOption> SelectionOptions { get; set; }
    }
}
