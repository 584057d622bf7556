// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Newtonsoft.Json;
using Resto.Front.Api.Data.Organization;
using System.Globalization;

namespace FrontHost
{
    public class HostTerminalSettings : IHostTerminalSettings
    {
        public bool IsMainTerminal { get; set; }

        /// <summary>
        /// The culture's name, such as "ru-RU".
        /// </summary>
        [JsonProperty("uiCulture")]
        public string UICultureName { get; set; }

        [JsonIgnore]
        public CultureInfo UICulture => new CultureInfo(UICultureName);
    }
}
