// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api.Data.Organization;

namespace FrontHost
{
    public class HostCurrency : ICurrency
    {
        public string ShortName { get; set; }
    }
}
