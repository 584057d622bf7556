// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using System;

namespace Resto.Front.Api.Data.Organization
{
    public interface IRestaurant
    {
        Guid DepartmentId { get; }

        string Name { get; }

        int? CrmId { get; }

        string LegalName { get; }

        ICurrency Currency { get; }

        string CompanyName { get; }

        string IikoUid { get; }

        string DepartmentCode { get; }
    }
}
