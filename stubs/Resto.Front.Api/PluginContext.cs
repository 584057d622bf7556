// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using System;

namespace Resto.Front.Api
{
    /// <summary>
    /// The services the host hands to a plugin. The host sets them with <see cref="Initialize"/> before it creates the plugin.
    /// </summary>
    public static class PluginContext
    {
        private static Action<string> _shutdown;

        public static IOperationService Operations { get; private set; }

        public static INotificationService Notifications { get; private set; }

        public static ILog Log { get; private set; }

        public static IIntegrationService Integration { get; private set; }

        /// <summary>
        /// Called by the host: its services and what it does when the plugin asks to be shut down.
        /// </summary>
        public static void Initialize(IOperationService operations, INotificationService notifications, ILog log, IIntegrationService integration, Action<string> shutdown)
        {
            Operations = operations;
            Notifications = notifications;
            Log = log;
            Integration = integration;
            _shutdown = shutdown;
        }

        public static void Shutdown() => Shutdown(null);

        public static void Shutdown(string reason) => _shutdown?.Invoke(reason);
    }
}
