using Get.Front.SamplePlugin.Abstractions;

namespace Get.Front.SamplePlugin.Services.Updaters
{
    /// <summary>
    /// Updates only on command: at start, by the check-updates button and by the update buttons it adds.
    /// The same rules, licence check and updater calls as <see cref="RepositoryAutoUpdateService"/>,
    /// without its timers and cafe-session trigger.
    /// </summary>
    internal class ServerUpdateService : RepositoryAutoUpdateService
    {
        public ServerUpdateService(IPluginLogger logger,
                                   IConsoleAppHandler consoleHandler) : base(logger, consoleHandler)
        {
        }

        protected override bool IsAutoUpdate => false;
    }
}
