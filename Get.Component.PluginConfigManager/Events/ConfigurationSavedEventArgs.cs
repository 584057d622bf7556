/*
 * Carries the changes ConfigManager.Save found. The event fires only when the file was written and
 * at least one value differed.
 */
using System;
using System.Collections.Generic;

namespace Get.Component.PluginConfigManager.Events
{
    /// <summary>
    /// The parameters a save changed.
    /// </summary>
    public class ConfigurationSavedEventArgs : EventArgs
    {
        public ConfigurationSavedEventArgs(List<ModifiedParameter> modifiedParameters)
        {
            ModifiedParameters = modifiedParameters;
        }

        public List<ModifiedParameter> ModifiedParameters { get; }
    }
}
