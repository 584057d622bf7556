// Stand-in for the maker's Updater.exe console program: checks the rules, downloads and applies updates.
using Data.DTOs;
using Data.Enums;
using Data.Extentions;
using Data.ExternalServiceClients;
using Data.Helpers;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace Updater
{
    /// <summary>
    /// Updater --data "&lt;ConsoleAppMessageInfo JSON&gt;": prints progress lines and last the answer, a
    /// ConsoleAppMessageInfo of type Out with the same method.
    /// </summary>
    public static class Program
    {
        private static readonly ConsoleLogger _logger = new ConsoleLogger();

        public static int Main(string[] args)
        {
            if (args.Length < 2 || args[0] != "--data")
            {
                _logger.Error("Usage: Updater --data \"<message JSON>\"");
                return 1;
            }

            var message = JsonConvert.DeserializeObject<ConsoleAppMessageInfo>(args[1]);
            _logger.Info($"Updater {typeof(Program).Assembly.GetName().Version}: {message.Method}");
            object response = message.Method switch
            {
                ConsoleAppMethod.CheckAndUpdate => CheckAndUpdate(message.Data.Deserialize<ConsoleAppDataCheckUpdateRequest>()),
                ConsoleAppMethod.UpdateMainPluginFromSettings => UpdateMainPlugin(message.Data.Deserialize<ConsoleAppDataUpdateMainRequest>()),
                _ => null
            };
            Console.WriteLine(JsonConvert.SerializeObject(new ConsoleAppMessageInfo(ConsoleAppMessageType.Out, message.Method, response)));
            return 0;
        }

        /// <summary>
        /// Compares the rules the plugin keeps with the request's versions and downloads what is newer.
        /// </summary>
        private static ConsoleAppDataCheckUpdateResponse CheckAndUpdate(ConsoleAppDataCheckUpdateRequest request)
        {
            var response = new ConsoleAppDataCheckUpdateResponse();
            var rulesFile = Path.Combine(request.LocalPath, "rules.json");
            UpdateRulesInfo rules;
            try
            {
                rules = JsonConvert.DeserializeObject<UpdateRulesInfo>(File.ReadAllText(rulesFile));
            }
            catch (Exception e)
            {
                _logger.Error($"Cannot read the rules '{rulesFile}'", e);
                return response;
            }

            using var client = new RepositoryExternalServiceClient(_logger);

            var updater = rules.Updater.Where(a => !a.Value.Depricated &&
                                                   a.Value.MinMainPluginVersion <= request.MainPluginVersion &&
                                                   (a.Value.MaxMainPluginVersion is null || request.MainPluginVersion <= a.Value.MaxMainPluginVersion) &&
                                                   (!a.Value.IsPreview || request.AllowPreview))
                                       .Max(x => x.Key);
            if (IsNewer(updater, request.UpdaterPluginVersion, "Updater"))
            {
                response.IsNeedUpdateUpdater = Download(client, request.UpdaterPathUrl, $"Updater_{updater.TransformVersion()}.zip", request.LocalPath, null);
            }

            var instance = rules.Instance.Where(x => string.Equals(x.Value.SdkVersion, request.CurrentSdkVersion, StringComparison.OrdinalIgnoreCase)).Max(x => x.Key);
            if (IsNewer(instance, request.InstancePluginVersion, "Instance"))
            {
                var name = $"Instance_{instance.TransformVersion()}";
                response.IsNeedUpdateInstance = Download(client, request.PluginPathUrl, name + ".zip", request.LocalPath, Path.Combine(request.LocalPath, name));
            }

            var mainPlugin = rules.MainPlugin.Max();
            if (IsNewer(mainPlugin, request.MainPluginVersion, request.PluginName))
            {
                response.IsNeedUpdateMainPlugin = Download(client, request.PluginPathUrl, $"{request.PluginName}_{mainPlugin.TransformVersion()}.zip", request.LocalPath, null);
            }

            response.Success = true;
            return response;
        }

        private static bool IsNewer(Version available, Version current, string name)
        {
            _logger.Info($"{name}: current '{current}', available '{available}'");
            return available != null && (current is null || available > current);
        }

        private static bool Download(RepositoryExternalServiceClient client, string url, string fileName, string downloadPath, string extractPath)
        {
            if (client.TryGetZipFile(url, fileName, downloadPath, extractPath).GetAwaiter().GetResult())
            {
                return true;
            }

            _logger.WarnMessage($"Не удалось загрузить обновление {fileName}");
            return false;
        }

        /// <summary>
        /// Extracts the newest main plugin package in the plugin folder over it; restarting iikoFront is the host's.
        /// </summary>
        private static ConsoleAppDataSuccesResponse UpdateMainPlugin(ConsoleAppDataUpdateMainRequest request)
        {
            var prefix = request.PluginName + "_";
            var package = Directory.GetFiles(request.LocalPath, prefix + "*.zip")
                .Select(x => (File: x, Version: Version.TryParse(Path.GetFileNameWithoutExtension(x).Substring(prefix.Length).Replace('_', '.'), out var v) ? v : null))
                .Where(x => x.Version != null)
                .OrderByDescending(x => x.Version)
                .FirstOrDefault();
            if (package.File is null)
            {
                _logger.Error($"No package '{prefix}*.zip' in '{request.LocalPath}'");
                return new ConsoleAppDataSuccesResponse();
            }

            ZipFileHalper.ExtractToDirectory(package.File, request.LocalPath, true);
            File.Delete(package.File);
            _logger.Info($"{request.PluginName} updated to {package.Version}");
            _logger.InfoMessage($"Плагин {request.PluginName} обновлен до версии {package.Version}. Перезапустите iikoFront.");
            return new ConsoleAppDataSuccesResponse { Success = true };
        }
    }
}
