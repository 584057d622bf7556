// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        /// <summary>
        /// Adds a button to the plugins menu; disposing the result removes it.
        /// </summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);

        void AddNotificationMessage(string message, string source);

        void AddWarningMessage(string message, string source);

        void AddErrorMessage(string message, string source);

        IRestaurant GetHostRestaurant();

        ITerminalsGroup GetHostTerminalsGroup();

        ITerminal GetHostTerminal();

        IHostTerminalSettings GetHostTerminalSettings();

        bool IsAllCafeSessionsClosed();

        /// <summary>
        /// The user with this PIN; throws when no user has it.
        /// </summary>
        ICredentials AuthenticateByPin(string pin);
    }
}
