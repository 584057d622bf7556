// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using System.Collections.Generic;

namespace Resto.Front.Api
{
    public interface IIntegrationService
    {
        IReadOnlyList<string> GetSupportedApiVersions(bool withoutDefaultVersion);

        string GetDataStorageDirectoryPath();

        string GetApplicationVersion();

        string GetConfigsDirectoryPath();
    }
}
