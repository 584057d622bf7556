// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
namespace Resto.Front.Api.Data.Organization
{
    /// <summary>
    /// How a terminals group serves: cafe, delivery or take-away.
    /// </summary>
    public enum ServiceMode
    {
        Cafe,
        Delivery,
        TakeAway
    }
}
