/*
 * Reads typed plugin settings from ConfigHandler.ConfigManager on each access, so values follow
 * what the manager currently holds, and checks the parameters changed by the last save. Every
 * getter needs ConfigHandler.Initialize to have run. ModifiedParameters is filled by ConfigHandler
 * on save and emptied by CheckModifiedParams.
 */
using System.Collections.Generic;
using System.Linq;
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using PluginInstance.Handlers;
using Resto.Front.Api;

namespace PluginInstance.Helpers
{
    internal class PluginSettingsHelper
    {
        private static List<ModifiedParameter> _modifiedParameters = new List<ModifiedParameter>();

        /// <summary>
        /// Built anew on each access, so every caller that assigns it gets its own list.
        /// </summary>
        internal static List<ConfigOption> DefaultChooserForBoolean => new List<ConfigOption>
        {
            new ConfigOption(true.ToString(),  "0"),
            new ConfigOption(false.ToString(), "1")
        };

        internal static bool FullLog
        {
            get
            {
                var option = ConfigHandler.ConfigManager.GetParameter<ConfigOption>(StaticData.FullLogParamName);
                // A missing option reads as false; otherwise the option value's text goes through
                // bool.Parse, which throws for anything but true or false.
                return option != null && bool.Parse(option.Value.ToString());
            }
        }

        internal static bool IsMainTerminal
        {
            get
            {
                var option = ConfigHandler.ConfigManager.GetParameter<ConfigOption>(StaticData.MainTerminalParamName);
                return option != null && bool.Parse(option.Value.ToString());
            }
        }

        internal static string Pin
        {
            get
            {
                var pinParam = ConfigHandler.ConfigManager.GetParameter<string>(StaticData.PinParamName);
                // All is true for an empty string, so an empty pin is returned as is, while 12a4
                // falls back to ConfigHandler.Pin, the parameter created with 1234.
                if (!pinParam.Value.All(char.IsDigit))
                {
                    PluginContext.Operations.AddErrorMessage("Некорректный формат пин-кода. Будет указан пин-код по умолчанию. Исправьте пин-код в настройках плагина.", StaticData.InstanceName);
                    return ConfigHandler.Pin.Value;
                }

                return pinParam.Value;
            }
        }
        
        internal static List<ModifiedParameter> ModifiedParameters
        {
            get => _modifiedParameters;
            set => _modifiedParameters = value;
        }

        internal static void CheckModifiedParams()
        {
            try
            {
                foreach (var parameter in ModifiedParameters)
                {
                    if (parameter.Name.Equals(StaticData.PinParamName))
                    {
                        // Only a changed pin triggers a check; TryGetCredentials has already shown
                        // the operator a message on failure, so this only adds a log entry.
                        if (PluginContext.Operations.TryGetCredentials() == null)
                        {
                            PluginContext.Log.Error("Incorrect authorization data after updating data in configuration settings.");
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                PluginContext.Log.Error("Error in CheckModifiedParams", e);
            }
            finally
            {
                // Clearing in finally keeps the same changes from being checked again, even after
                // an exception.
                ModifiedParameters.Clear();
            }
        }
    }
}
