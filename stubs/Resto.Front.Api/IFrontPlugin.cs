// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using System;

namespace Resto.Front.Api
{
    /// <summary>
    /// A plugin: the host creates each type implementing it and disposes it when the plugin ends.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }
}
