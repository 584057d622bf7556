// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using System.Globalization;

namespace Resto.Front.Api.Data.Organization
{
    public interface IHostTerminalSettings
    {
        bool IsMainTerminal { get; }

        CultureInfo UICulture { get; }
    }
}
