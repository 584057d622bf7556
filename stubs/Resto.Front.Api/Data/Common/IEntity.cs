// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using System;

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }
}
