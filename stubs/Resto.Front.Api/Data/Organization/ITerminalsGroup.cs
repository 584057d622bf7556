// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminalsGroup : IEntity
    {
        string Name { get; }

        ServiceMode ServiceMode { get; }
    }
}
