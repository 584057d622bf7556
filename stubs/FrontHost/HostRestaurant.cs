// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api.Data.Organization;
using System;

namespace FrontHost
{
    public class HostRestaurant : IRestaurant
    {
        public Guid DepartmentId { get; set; }

        public string Name { get; set; }

        public int? CrmId { get; set; }

        public string LegalName { get; set; }

        public HostCurrency Currency { get; set; }

        ICurrency IRestaurant.Currency => Currency;

        public string CompanyName { get; set; }

        public string IikoUid { get; set; }

        public string DepartmentCode { get; set; }
    }
}
