/*
 * Implements IUpdateService without performing any update. TryInit succeeds after a short delay,
 * SupportCurrentSDK always returns true, and StartUpdateMainPlugin only logs a warning.
 * CheckUpdates still sends a license request to the configured CheckLicenseUrl, ignores the
 * answer, and then logs that updating is unsupported. No timers or subscriptions are created, so
 * Dispose has nothing to release.
 */
using Data.Abstractions;
using Data.DTOs;
using Get.Front.SamplePlugin.Abstractions;
using Get.Front.SamplePlugin.Helpers;
using System;
using System.Threading.Tasks;

namespace Get.Front.SamplePlugin.Services.Updaters
{
    internal class StubUpdateService : IUpdateService
    {
        private const int PluginLicenseId = SettingsHelper.LicenseId;

        /// <summary>
        /// Static and overwritten by each new instance.
        /// </summary>
        private static IPluginLogger _logger;

        public StubUpdateService(IPluginLogger logger)
        {
            _logger = logger;
        }

        public async Task<bool> TryInit()
        {
            await Task.Delay(10);
            return true;
        }

        public async Task CheckUpdates()
        {
            using var externalServiceClient = DependencyInjectionHelper.GetScopedService<IExternalServiceClient>();
            await TryCheckLicense(externalServiceClient);
            _logger.Warn("Unsupported method 'CheckUpdates' in 'StubUpdateService'");
        }

        public void StartUpdateMainPlugin(bool restartAfterUpdate)
        {
            _logger.Warn("Unsupported method 'StartUpdateMainPlugin' in 'StubUpdateService'");
        }

        public bool SupportCurrentSDK(Version instancePluginVersion)
        {
            _logger.Warn("Unsupported method 'SupportCurrentSDK' in 'StubUpdateService'");
            return true;
        }

        /// <summary>
        /// Builds the same request as RepositoryAutoUpdateService, except that the updater version
        /// is always null.
        /// </summary>
        private async Task TryCheckLicense(IExternalServiceClient externalServiceClient)
        {
            // Only the configured URL is used; there is no fallback to rules, since none are
            // loaded here.
            var licenseServiceUrl = SettingsHelper.CheckLicenseUrl;

            var licenseRequest = new LicenseRequest().AddRmsInfo(IikoHelper.CrmId,
                IikoHelper.IikoUid,
                IikoHelper.IikoVersion.ToString(),
                IikoHelper.CompanyName,
                IikoHelper.DealerName,
                IikoHelper.Hwid)
               .AddRestourantInfo(IikoHelper.RestaurantId,
                IikoHelper.RestaurantName,
                IikoHelper.DepartmentCode,
                IikoHelper.LegalName,
                IikoHelper.Currency,
                IikoHelper.IikoServerUrl)
               .AddGroupInfo(IikoHelper.GroupId,
                IikoHelper.GroupName,
                IikoHelper.GroupServiceMode)
               .AddTerminalInfo(IikoHelper.TerminalId,
                IikoHelper.TerminalName,
                IikoHelper.IsMainTerminal,
                IikoHelper.CultureName)
               .AddPluginInfo(SettingsHelper.MainPluginName,
                PluginLicenseId,
                IikoHelper.CurrentSdkVersion,
                SettingsHelper.MainPluginVersion.ToString(),
                null,
                SamplePlugin.InstancePluginVersion?.ToString())
               .AddAdditionalInfo(SettingsHelper.AdditionalInfo)
               .AddUsersAssotiations(SettingsHelper.UsersAssotiations);

            // The status and response are discarded, so a Forbidden answer neither shuts the
            // plugin down nor stops anything.
            await externalServiceClient.TryCheckLicense(licenseServiceUrl, licenseRequest);
        }

        public void Dispose() { }
    }
}
