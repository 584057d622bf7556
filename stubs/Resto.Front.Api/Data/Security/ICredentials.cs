// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
namespace Resto.Front.Api.Data.Security
{
    /// <summary>
    /// The credentials of an authenticated user.
    /// </summary>
    public interface ICredentials
    {
    }
}
