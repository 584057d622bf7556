using Get.Component.PluginConfigManager.Events;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Get.Component.PluginConfigManager
{
    /// <summary>
    /// Keeps a plugin's parameters in a JSON file: a value for each parameter by name, its default
    /// where the file or the value is missing.
    /// </summary>
    public class ConfigManager
    {
        private readonly string _configFilePath;
        private readonly string _name;
        private readonly List<IValueParameter> _parameters;
        private readonly List<(LogLevel Level, string Message, Exception Exception)> _pendingMessages = new List<(LogLevel Level, string Message, Exception Exception)>();
        private EventHandler<(LogLevel Level, string Message, Exception Exception)> _logMessage;

        /// <summary>
        /// Loads the file, and writes it with the defaults when it does not exist. The parameters
        /// handed in are copied, so they keep their defaults.
        /// </summary>
        public ConfigManager(string configFilePath, string name, List<IBaseParameter> parameters)
        {
            _configFilePath = configFilePath;
            _name = name;
            _parameters = parameters.Cast<IValueParameter>().Select(x => x.Copy()).ToList();
            Load();
        }

        /// <summary>
        /// Load, save and file errors. Messages raised before the first handler is attached are
        /// handed to it when it is.
        /// </summary>
        public event EventHandler<(LogLevel Level, string Message, Exception Exception)> LogMessage
        {
            add
            {
                _logMessage += value;
                _pendingMessages.ForEach(x => value(this, x));
                _pendingMessages.Clear();
            }
            remove => _logMessage -= value;
        }

        /// <summary>
        /// Raised after a save that changed something.
        /// </summary>
        public event EventHandler<ConfigurationSavedEventArgs> ConfigurationChanged;

        public ConfigParameter<T> GetParameter<T>(string name)
        {
            return _parameters.OfType<ConfigParameter<T>>().FirstOrDefault(x => x.Name == name);
        }

        public List<T> GetAllParameters<T>() where T : IBaseParameter
        {
            return _parameters.OfType<T>().ToList();
        }

        /// <summary>
        /// Shows the editor of the parameters and returns when it is closed; Save writes the file.
        /// </summary>
        public void OpenEditorView(List<IBaseParameter> parameters)
        {
            using var form = new EditorForm(_name, parameters);
            if (form.ShowDialog() == DialogResult.OK)
            {
                Save(form.Values);
            }
        }

        /// <summary>
        /// Sets the parameters from the editor's texts (an option by its name), writes the file and
        /// tells what changed.
        /// </summary>
        internal void Save(Dictionary<string, string> values)
        {
            var modified = new List<ModifiedParameter>();
            foreach (var parameter in _parameters.Where(x => values.ContainsKey(x.Name)))
            {
                var text = values[parameter.Name];
                var option = parameter.SelectionOptions?.FirstOrDefault(x => x.Name == text);
                var token = option != null ? JToken.FromObject(option) : parameter.Parse(text);
                if (JToken.DeepEquals(parameter.Token, token))
                {
                    continue;
                }

                var oldValue = parameter.ToString();
                parameter.Token = token;
                modified.Add(new ModifiedParameter(parameter.Name, oldValue, parameter.ToString()));
            }

            if (Write() && modified.Any())
            {
                ConfigurationChanged?.Invoke(this, new ConfigurationSavedEventArgs(modified));
            }
        }

        private void Load()
        {
            if (!File.Exists(_configFilePath))
            {
                Log(LogLevel.Info, $"Config '{_name}' not found, defaults are written");
                Write();
                return;
            }

            try
            {
                var json = JObject.Parse(File.ReadAllText(_configFilePath));
                var loaded = _parameters.Select(x => x.Copy()).ToList();
                loaded.Where(x => json[x.Name] != null).ToList().ForEach(x => x.Token = json[x.Name]);
                _parameters.Clear();
                _parameters.AddRange(loaded);
                Log(LogLevel.Info, $"Config '{_name}' loaded from '{_configFilePath}'");
            }
            catch (Exception e)
            {
                Log(LogLevel.Error, $"Cannot read config '{_configFilePath}', defaults are used", e);
            }
        }

        private bool Write()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_configFilePath));
                File.WriteAllText(_configFilePath, new JObject(_parameters.Select(x => new JProperty(x.Name, x.Token))).ToString());
                Log(LogLevel.Info, $"Config '{_name}' saved to '{_configFilePath}'");
                return true;
            }
            catch (Exception e)
            {
                Log(LogLevel.Error, $"Cannot write config '{_configFilePath}'", e);
                return false;
            }
        }

        private void Log(LogLevel level, string message, Exception exception = null)
        {
            if (_logMessage is null)
            {
                _pendingMessages.Add((level, message, exception));
                return;
            }

            _logMessage(this, (level, message, exception));
        }
    }
}
