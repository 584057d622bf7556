// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api.Data.Organization;
using System;

namespace FrontHost
{
    public class HostTerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public ServiceMode ServiceMode { get; set; }
    }
}
