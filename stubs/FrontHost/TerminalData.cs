// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using System.Collections.Generic;

namespace FrontHost
{
    /// <summary>
    /// CashServer/terminal.json: the restaurant, group, terminal, its settings and the users.
    /// </summary>
    public class TerminalData
    {
        public HostRestaurant Restaurant { get; set; }

        public HostTerminalsGroup TerminalsGroup { get; set; }

        public HostTerminal Terminal { get; set; }

        public HostTerminalSettings TerminalSettings { get; set; }

        public List<HostUser> Users { get; set; } = new List<HostUser>();
    }
}
