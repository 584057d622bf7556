// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
namespace Resto.Front.Api.Data.Licensing
{
    public enum LicenseType
    {
        None,
        Old,
        New,
        Number,
        Incorrect
    }
}
