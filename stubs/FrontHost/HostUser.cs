// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api.Data.Security;

namespace FrontHost
{
    /// <summary>
    /// A user of the terminal and the PIN they log in with.
    /// </summary>
    public class HostUser : ICredentials
    {
        public string Name { get; set; }

        public string Pin { get; set; }
    }
}
