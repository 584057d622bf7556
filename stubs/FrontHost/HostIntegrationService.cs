// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace FrontHost
{
    public class HostIntegrationService : IIntegrationService
    {
        private readonly string _cashServer;
        private readonly string _pluginFolder;

        public HostIntegrationService(string front, string pluginFolder)
        {
            _cashServer = Path.Combine(front, "CashServer");
            _pluginFolder = pluginFolder;
        }

        public IReadOnlyList<string> GetSupportedApiVersions(bool withoutDefaultVersion) => new[] { "V8" };

        public string GetDataStorageDirectoryPath() => Directory.CreateDirectory(Path.Combine(_cashServer, "PluginData", _pluginFolder)).FullName;

        public string GetApplicationVersion() => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public string GetConfigsDirectoryPath() => Directory.CreateDirectory(Path.Combine(_cashServer, "PluginConfigs", _pluginFolder)).FullName;
    }
}
