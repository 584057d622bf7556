/*
 * Runs the external updater executable as a hidden child process, passing one JSON request on its
 * command line and reading its standard output line by line. Each output line goes to the plugin
 * log according to its bracketed tag, and some tags also raise host notifications. The first line
 * that names both the requested method and the Out message type is taken as the reply, and its
 * Data is deserialized into V.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Data.Extentions;
using Get.Front.SamplePlugin.Abstractions;
using Get.Front.SamplePlugin.Helpers;
using Data.Enums;
using Resto.Front.Api;
using Data.DTOs;
using Data.Abstractions;
using System.Text;

namespace Get.Front.SamplePlugin.Services
{
    internal class ConsoleAppHandler : IConsoleAppHandler
    {
        private readonly IPluginLogger _logger;

        public ConsoleAppHandler(IPluginLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns default when the reply carries no Data or when output ends without a matching
        /// reply, so the caller gets no exception in those two cases.
        /// </summary>
        public V LaunchConsoleAppUpdater<V>(ConsoleAppMethod method, IConsoleAppMessageData obj) where V : IConsoleAppMessageData
        {
            var consoleAppMessage = new ConsoleAppMessageInfo(ConsoleAppMessageType.In, method, obj);
            // The serialized request is escaped and wrapped in double quotes, so the child
            // receives it whole as the value after --data.
            var procStartInfo = new ProcessStartInfo
            {
                FileName = SettingsHelper.UpdaterFileFullName,
                RedirectStandardOutput = true,
                Arguments = $"--data \"{EscapeArgument(JsonConvert.SerializeObject(consoleAppMessage))}\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (var procObj = Process.Start(procStartInfo))
            {
                using (var outputStream = procObj.StandardOutput)
                {
                    while (!procObj.StandardOutput.EndOfStream)
                    {
                        var line = outputStream?.ReadLine();
                        if (line == null)
                        {
                            _logger.Warn("Line is null");
                        }
                        else
                        {
                            LoggingConsoleMessage(line);

                            // Replies are matched by text before any parsing: the line must
                            // contain the method name and the Out type, each in double quotes as
                            // they appear in the JSON.
                            if (line.Contains($"\"{method}\"") && line.Contains($"\"{ConsoleAppMessageType.Out}\""))
                            {
                                var responseMessageData = JsonConvert.DeserializeObject<ConsoleAppMessageInfo>(line);
                                if (responseMessageData?.Data == null)
                                    break;

                                return responseMessageData.Data.Deserialize<V>();
                            }
                        }
                    }

                    _logger.Warn("Process has exited");
                    return default;
                }
            }
        }

        /// <summary>
        /// Escapes a string for a double-quoted Windows command-line argument. Backslashes are
        /// counted and doubled only before a quote or before the closing quote. Example: a\"b
        /// becomes a\\\"b, since one backslash before a quote turns into three. Likewise x\ becomes
        /// x\\, so the closing quote stays a quote.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            var result = new StringBuilder();
            var backslashes = 0;
            foreach (var c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                    result.Append('\\', backslashes * 2 + 1);
                else
                    result.Append('\\', backslashes);

                backslashes = 0;
                result.Append(c);
            }

            result.Append('\\', backslashes * 2);
            return result.ToString();
        }

        private void LoggingConsoleMessage(string message)
        {
            // Tags are tested in this order and the first match wins. The three *_MESSAGE tags are
            // also shown as host notifications, and an untagged line is logged as info.
            if (message.Contains("[INFO]"))
            {
                _logger.Info(message.Replace("[INFO] ", ""));
                return;
            }

            if (message.Contains("[WARN]"))
            {
                _logger.Warn(message.Replace("[WARN] ", ""));
                return;
            }

            if (message.Contains("[ERROR]"))
            {
                _logger.Error(message.Replace("[ERROR] ", ""));
                return;
            }

            if (message.Contains("[INFO_MESSAGE]"))
            {
                message = GetDecodedString(message.Replace("[INFO_MESSAGE] ", ""));
                _logger.Info(message);
                PluginContext.Operations.AddNotificationMessage(message, SettingsHelper.MainPluginName);
                return;
            }

            if (message.Contains("[WARN_MESSAGE]"))
            {
                message = GetDecodedString(message.Replace("[WARN_MESSAGE] ", ""));
                _logger.Warn(message);
                PluginContext.Operations.AddWarningMessage(message, SettingsHelper.MainPluginName);
                return;
            }

            if (message.Contains("[ERROR_MESSAGE]"))
            {
                message = GetDecodedString(message.Replace("[ERROR_MESSAGE] ", ""));
                _logger.Error(message);
                PluginContext.Operations.AddErrorMessage(message, SettingsHelper.MainPluginName);
                return;
            }

            _logger.Info(message);
        }

        /// <summary>
        /// Encodes the text with code page 1251 and decodes the same bytes as CP866. It is used
        /// only for the *_MESSAGE tags, before logging and notifying.
        /// </summary>
        private string GetDecodedString(string text)
        {
            var bytes = Encoding.GetEncoding(1251).GetBytes(text);

            return Encoding.GetEncoding("CP866").GetString(bytes);
        }
    }
}
