/*
 * Holds the plugin's single ConfigManager with its three parameters and relays the manager's
 * events into the front log and PluginSettingsHelper. Initialize must run before any setting is
 * read, because the PluginSettingsHelper getters dereference ConfigManager. When the user saves,
 * OnConfigurationChanged records the changed parameters, which
 * PluginSettingsHelper.CheckModifiedParams later inspects and clears.
 */
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using PluginInstance.Extensions;
using PluginInstance.Helpers;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PluginInstance.Handlers
{
    internal class ConfigHandler
    {
        internal static ConfigManager ConfigManager = null;
        /// <summary>
        /// Resolved when the type is first touched, inside the front's configs directory; an
        /// assembly named Foo gives Foo.Config.json.
        /// </summary>
        private static readonly string _configFilePath = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), $"{StaticData.ConfigName}.json");
        internal static readonly ConfigParameter<string> Pin = new ConfigParameter<string>(StaticData.PinParamName, "1234");
        /// <summary>
        /// Both boolean parameters default to the last chooser option, the one built from false.
        /// </summary>
        private static readonly ConfigParameter<ConfigOption> FullLog = new ConfigParameter<ConfigOption>(StaticData.FullLogParamName, PluginSettingsHelper.DefaultChooserForBoolean.Last());
        private static readonly ConfigParameter<ConfigOption> IsMainTerminal = new ConfigParameter<ConfigOption>(StaticData.MainTerminalParamName, PluginSettingsHelper.DefaultChooserForBoolean.Last());
        private static readonly List<IBaseParameter> BaseParameters = new List<IBaseParameter>(3) { Pin, FullLog, IsMainTerminal };
        
        internal static void Initialize()
        {
            ConfigManager = new ConfigManager(_configFilePath, StaticData.InstanceName, BaseParameters);
            ConfigManager.LogMessage += OnLogMessagePrint;
            ConfigManager.ConfigurationChanged += OnConfigurationChanged;
        }

        internal static void OnLogMessagePrint(object sender, (LogLevel Level, string Message, Exception Exception) e)
        {
            if (e.Level == LogLevel.Info)
            {
                PluginContext.Log.Info($"[{nameof(ConfigHandler)}] - {e.Message}");
                return;
            }
            // Any level other than Info is logged as an error together with its exception.
            PluginContext.Log.Error(e.Exception, nameof(ConfigHandler), e.Message);
        }

        internal static void OnConfigurationChanged(object sender, ConfigurationSavedEventArgs e)
        {
            e.ModifiedParameters.ForEach(item => PluginContext.Log.Warn($"[{nameof(ConfigHandler)}] - Update parametr {item}"));
            // ToList stores a new list, replacing whatever an earlier save left there.
            PluginSettingsHelper.ModifiedParameters = e.ModifiedParameters.ToList();
        }
    }
}
