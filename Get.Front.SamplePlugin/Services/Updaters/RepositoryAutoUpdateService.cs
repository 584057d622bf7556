/*
 * Keeps the plugin and its updater current. It loads update rules, checks the license with a
 * remote service, and hands the actual check-and-update work to an external console updater
 * through IConsoleAppHandler. When IsAutoUpdate is true, the constructor starts two timers;
 * TryInit registers them in _subscriptions together with the cafe-session-closing subscription,
 * loads the rules, and downloads the updater zip if the updater file is missing. CheckUpdates
 * reloads the rules, checks the license and, for New or Number license types, asks the console
 * updater; a successful answer may extract a new updater, add a plugin-menu button, or flag a
 * reboot. The static timer callback resolves the service from DependencyInjectionHelper and acts
 * on the pending-update flags kept in SettingsHelper, and Dispose releases everything collected in
 * _subscriptions.
 */
using Data.Abstractions;
using Data.DTOs;
using Data.Enums;
using Data.Extentions;
using Data.Helpers;
using Get.Front.SamplePlugin.Abstractions;
using Get.Front.SamplePlugin.Helpers;
using Get.Front.SamplePlugin.Properties;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;
using Resto.Front.Api.Data.Licensing;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Get.Front.SamplePlugin.Services.Updaters
{
    internal class RepositoryAutoUpdateService : IUpdateService
    {
        /// <summary>
        /// License id sent in the plugin section of every license request.
        /// </summary>
        private const int PluginLicenseId = SettingsHelper.LicenseId;

        /// <summary>
        /// Static so the static UpdateTimerEvent can log; each new instance overwrites it.
        /// </summary>
        private static IPluginLogger _logger;
        private readonly IConsoleAppHandler _consoleHandler;
        /// <summary>
        /// Null until the first cafe session closes with the setting on; after that it stays set,
        /// so at most one such timer is ever created.
        /// </summary>
        private Timer _cafeSessionCloseUpdateTimer;
        /// <summary>
        /// Non-null once the instance-update button has been added; later checks test this to avoid
        /// adding a second button.
        /// </summary>
        private IDisposable _updateInstancePluginButton;
        /// <summary>
        /// Non-null once the main-plugin button has been added; prevents duplicate buttons on
        /// repeated checks.
        /// </summary>
        private IDisposable _updateMainPluginButton;
        /// <summary>
        /// Last rules that loaded successfully; a later fetch that returns null leaves the earlier
        /// rules in place.
        /// </summary>
        private UpdateRulesInfo _rulesInfo;
        /// <summary>
        /// Taken from the existing updater file's version info, or chosen from the rules in TryInit
        /// when the file is missing; may stay null.
        /// </summary>
        private Version _updaterVersion;

        /// <summary>
        /// Everything released by Dispose: the cafe-session subscription, all timers and any menu
        /// buttons added.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private readonly Timer _checkUpdateTimer;
        private Timer _inTimeUpdateTimer;

        public RepositoryAutoUpdateService(IPluginLogger logger,
                                           IConsoleAppHandler consoleHandler)
        {
            _logger = logger;
            _consoleHandler = consoleHandler;
            // With IsAutoUpdate false (a subclass can override it), no timers are created and both
            // timer fields stay null.
            if (!IsAutoUpdate) return;
            // The state string selects the branch in UpdateTimerEvent; the first tick comes after
            // one UpdatePeriodTime and then repeats at that period.
            _checkUpdateTimer = new Timer(UpdateTimerEvent, "CheckSettings", SettingsHelper.UpdatePeriodTime, SettingsHelper.UpdatePeriodTime);
            // Ticks every minute so that the hour and minute of UpdateInTime can be matched
            // exactly by the "InTime" branch.
            _inTimeUpdateTimer = new Timer(UpdateTimerEvent, "InTime", TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Automatic updates: the timers and the cafe-session trigger
        /// </summary>
        protected virtual bool IsAutoUpdate => true;

        public async Task<bool> TryInit()
        {
            // The timers already run from the constructor; here they are only registered for
            // disposal, along with the cafe-session subscription.
            if (IsAutoUpdate)
            {
                _subscriptions.Add(PluginContext.Notifications.CafeSessionClosing.Subscribe(CafeSessionClosing));
                _subscriptions.Add(_checkUpdateTimer);
                _subscriptions.Add(_inTimeUpdateTimer);
            }

            using var externalServiceClient = DependencyInjectionHelper.GetScopedService<IExternalServiceClient>();

            // Init fails unless some rules are available, either fetched now or kept from earlier.
            if (!await TryCheckConditions(externalServiceClient)) return false;

            // A version is picked from the rules and downloaded only when no updater file exists
            // yet.
            if (!File.Exists(SettingsHelper.UpdaterFileFullName))
            {
                // Keeps updater entries that are not deprecated, whose range admits the main
                // plugin version (a null Max means no upper bound), and that are previews only
                // when previews are allowed. Example: main plugin 2.3 with entries 1.0 (Min 2.0,
                // Max 2.2) and 1.1 (Min 2.0, Max null) keeps only 1.1.
                var versions = _rulesInfo.Updater.Where(a => !a.Value.Depricated &&
                                                               a.Value.MinMainPluginVersion <= SettingsHelper.MainPluginVersion &&
                                                               (a.Value.MaxMainPluginVersion is null || SettingsHelper.MainPluginVersion <= a.Value.MaxMainPluginVersion) &&
                                                               (!a.Value.IsPreview || SettingsHelper.AllowPreview));

                // Max over Version references yields null when no entry passed the filter, which
                // the next check turns into a failed init.
                _updaterVersion = versions.Max(x => x.Key);

                if (_updaterVersion is null)
                {
                    _logger.Error("Could not find current version of Updater");
                    return false;
                }

                // TryInit's result is the result of downloading Updater_<version>.zip from
                // UpdaterPathUrl into LocalPath.
                return await externalServiceClient.TryGetZipFile(SettingsHelper.UpdaterPathUrl, $"Updater_{_updaterVersion.TransformVersion()}.zip", SettingsHelper.LocalPath, SettingsHelper.LocalPath);
            }

            return true;
        }

        private async Task<bool> TryCheckConditions(IExternalServiceClient externalServiceClient)
        {
            // A null result keeps any previously loaded rules rather than clearing them.
            var rulesInfo = await externalServiceClient.GetJson<UpdateRulesInfo>(SettingsHelper.RulesUrl, SettingsHelper.LocalPath + "/rules.json");
            if (rulesInfo is not null)
            {
                _rulesInfo = rulesInfo;
            }

            // Null only while no rules fetch has ever succeeded.
            if (_rulesInfo is null) return false;

            // The existing file's FileVersion replaces _updaterVersion; Version.Parse throws if
            // that string is not a valid version, and the exception reaches the caller.
            if (File.Exists(SettingsHelper.UpdaterFileFullName))
            {
                var fileVersion = FileVersionInfo.GetVersionInfo(SettingsHelper.UpdaterFileFullName);
                _updaterVersion = Version.Parse(fileVersion.FileVersion);
            }

            // Runs after the rules load and before any license request is built from IikoHelper
            // values.
            await IikoHelper.SetProps();

            return true;
        }

        private async Task<LicenseType> TryCheckLicense(IExternalServiceClient externalServiceClient)
        {
            // A configured CheckLicenseUrl wins, and whitespace counts as unset; only otherwise is
            // the URL from the loaded rules used.
            var licenseServiceUrl = !string.IsNullOrWhiteSpace(SettingsHelper.CheckLicenseUrl) ? SettingsHelper.CheckLicenseUrl : _rulesInfo.LicenseServiceUrl;

            // Updater and instance plugin versions are sent as null when they are unknown.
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
                 _updaterVersion?.ToString(),
                 SamplePlugin.InstancePluginVersion?.ToString())
                .AddAdditionalInfo(SettingsHelper.AdditionalInfo)
                .AddUsersAssotiations(SettingsHelper.UsersAssotiations);

            (var responseStatus, var licenseResponse) = await externalServiceClient.TryCheckLicense(licenseServiceUrl, licenseRequest);

            // Accepted returns the license type from the response. Forbidden shows an error, shuts
            // the plugin down and returns Incorrect. Any other status is logged and treated as
            // New, so the update check still goes ahead.
            switch (responseStatus)
            {
                case HttpStatusCode.Accepted: return licenseResponse.Data.Type;
                case HttpStatusCode.Forbidden:
                    PluginContext.Operations.AddErrorMessage(Resource.UnlicensedError, SettingsHelper.MainPluginName);
                    PluginContext.Shutdown("Unlicensed");
                    return LicenseType.Incorrect;
                default:
                    _logger.Warn($"Code is '{responseStatus}'");
                    return LicenseType.New;
            }
        }

        private void CafeSessionClosing((IReceiptPrinter receiptPrinter, IViewManager viewManager) tuple)
        {
            // Ignored when the setting is off or when the timer already exists, so repeated
            // session closings start nothing new.
            if (!SettingsHelper.UpdateWhenCafeSassionClosed || _cafeSessionCloseUpdateTimer is not null) return;

            // Every 30 seconds this timer checks whether all cafe sessions are closed, and only
            // then applies pending updates.
            _subscriptions.Add(_cafeSessionCloseUpdateTimer = new Timer(UpdateTimerEvent, "CafeSessionClosed", TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30)));
        }

        public async Task CheckUpdates()
        {
            try
            {
                _logger.Info("CheckAndUpdate");
                using var externalServiceClient = DependencyInjectionHelper.GetScopedService<IExternalServiceClient>();

                // Both checks run even if the rules failed to load; the combined result is tested
                // afterwards.
                var conditionsChecked = await TryCheckConditions(externalServiceClient);
                var type = await TryCheckLicense(externalServiceClient);

                // Incorrect comes only from a Forbidden license response.
                if (!conditionsChecked || type.Equals(LicenseType.Incorrect))
                {
                    _logger.Info("Cannot CheckAndUpdate - cannot get rules or unlicensed");
                    return;
                }

                // New and Number proceed to the updater, None and Old only log a warning, and any
                // other value does nothing.
                switch (type)
                {
                    case LicenseType.New:
                    case LicenseType.Number:
                        // TerminalId is sent only when UseTerminalId is on; otherwise it is null.
                        var request = new ConsoleAppDataCheckUpdateRequest
                        {
                            Culture = IikoHelper.Culture,
                            AllowPreview = SettingsHelper.AllowPreview,
                            CurrentSdkVersion = IikoHelper.CurrentSdkVersion,
                            IikoFrontVersion = IikoHelper.IikoVersion,
                            InstancePluginVersion = SamplePlugin.InstancePluginVersion,
                            LocalPath = SettingsHelper.LocalPath,
                            MainPluginVersion = SettingsHelper.MainPluginVersion,
                            UpdaterPathUrl = SettingsHelper.UpdaterPathUrl,
                            UpdaterPluginVersion = _updaterVersion,
                            PluginName = SettingsHelper.MainPluginName,
                            PluginPathUrl = SettingsHelper.PluginPathUrl,
                            SupportedSdkVersions = IikoHelper.SupportedSdkVersion.ToList(),
                            TerminalId = SettingsHelper.UseTerminalId ? SettingsHelper.TerminalId : null,
                            Tag = SettingsHelper.Tag,
                            UseTerminalId = SettingsHelper.UseTerminalId
                        };

                        var successResult = _consoleHandler.LaunchConsoleAppUpdater<ConsoleAppDataCheckUpdateResponse>(ConsoleAppMethod.CheckAndUpdate, request);
                        // A null response ends the check without logging a result.
                        if (successResult is null) return;

                        _logger.Info($"CheckAndUpdate result '{successResult.Success}'");
                        if (successResult.Success)
                        {
                            ProcessCheckUpdatesSuccessResult(successResult);
                        }
                        break;

                    case LicenseType.None:
                    case LicenseType.Old:
                        _logger.Warn($"Updates unsupported, license type is '{type}'");
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void ProcessCheckUpdatesSuccessResult(ConsoleAppDataCheckUpdateResponse result)
        {
            // Blocks the calling thread for 5 seconds, then extracts the updater content into
            // LocalPath.
            if (result.IsNeedUpdateUpdater)
            {
                Thread.Sleep(5000);
                ZipFileHalper.ExtractToDirectory(SettingsHelper.LocalPath, new List<string>() { "Updater" }, SettingsHelper.LocalPath, true);
            }

            // A pending main-plugin update takes precedence; the instance branch is considered
            // only when the main plugin needs no update.
            if (result.IsNeedUpdateMainPlugin)
            {
                if (_updateMainPluginButton is null)
                {
                    // The flag is set together with the button, so a later timer trigger can apply
                    // the update even if the button is never pressed.
                    SettingsHelper.IsNeedUpdateMainPlugin = result.IsNeedUpdateMainPlugin;
                    _updateMainPluginButton = PluginContext.Operations.AddButtonToPluginsMenu($"{SettingsHelper.MainPluginName}: {Resource.ForceUpdate}", UpdateMainPlugin);
                    _subscriptions.Add(_updateMainPluginButton);
                }
            }
            else if (result.IsNeedUpdateInstance)
            {
                SettingsHelper.IsNeedUpdateInstance = result.IsNeedUpdateInstance;
                // With forced updates the reboot property is changed at once; otherwise a menu
                // button lets the user trigger the change.
                if (SettingsHelper.IsNeedForceUpdate)
                {
                    SettingsHelper.ChangeIsNeedRebootProp();
                }
                else
                {
                    if (_updateInstancePluginButton is null)
                    {
                        _updateInstancePluginButton = PluginContext.Operations.AddButtonToPluginsMenu($"{SettingsHelper.MainPluginName}: {Resource.ForceUpdate}", UpdateInstancePlugin);
                        _subscriptions.Add(_updateInstancePluginButton);
                    }
                }
            }
        }

        private void UpdateMainPlugin((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            try
            {
                // Cleared before the update starts, so UpdateTimerEvent no longer sees a pending
                // main-plugin update.
                SettingsHelper.IsNeedUpdateMainPlugin = false;
                StartUpdateMainPlugin(true);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void UpdateInstancePlugin((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            try
            {
                SettingsHelper.ChangeIsNeedRebootProp();
                tuple.viewManager.ShowOkPopup(Resource.Restart, Resource.Success);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Public so the timer callback can start it through IUpdateService. The request carries
        /// the front process id and the restart flag.
        /// </summary>
        public void StartUpdateMainPlugin(bool restartAfterUpdate)
        {
            try
            {
                _logger.Info("SartUpdateMainPlugin");
                var request = new ConsoleAppDataUpdateMainRequest
                {
                    Culture = IikoHelper.Culture,
                    FrontProcessId = IikoHelper.FrontProcessId,
                    LocalPath = SettingsHelper.LocalPath,
                    PluginName = SettingsHelper.MainPluginName,
                    RestartAfterUpdate = restartAfterUpdate
                };

                var successResponse = _consoleHandler.LaunchConsoleAppUpdater<ConsoleAppDataSuccesResponse>(ConsoleAppMethod.UpdateMainPluginFromSettings, request);
                // A null response leaves the pending flag unchanged, so on the timer path a later
                // trigger tries again.
                if (successResponse is null) return;

                SettingsHelper.IsNeedUpdateMainPlugin = false;

                _logger.Info($"StartUpdateMainPlugin result '{successResponse.Success}'");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Async void, so all exceptions must be caught here; otherwise they would escape onto the
        /// timer thread. The service comes from DI rather than from the instance that owns the
        /// timer.
        /// </summary>
        private static async void UpdateTimerEvent(object state)
        {
            try
            {
                if (state is not string timerType) return;

                var instance = DependencyInjectionHelper.GetService<IUpdateService>();

                switch (timerType)
                {
                    // A periodic check only looks for updates and returns; it never applies
                    // pending ones.
                    case "CheckSettings":
                        await instance.CheckUpdates();
                        return;
                    case "CafeSessionClosed":
                        // Pending updates are applied only once every cafe session is closed;
                        // otherwise the next 30-second tick tries again.
                        if (!PluginContext.Operations.IsAllCafeSessionsClosed()) return;
                        break;
                    case "InTime":
                        // Matches only during the minute equal to UpdateInTime's hour and minute,
                        // in local time. For example, 03:15 matches the one-minute tick that falls
                        // within 03:15.
                        if (!SettingsHelper.UpdateInTime.HasValue ||
                            DateTime.Now.Hour != SettingsHelper.UpdateInTime.Value.Hour ||
                            DateTime.Now.Minute != SettingsHelper.UpdateInTime.Value.Minute) return;
                        break;
                    default:
                        return;
                }

                // A pending main-plugin update is started before an instance reboot is considered.
                if (SettingsHelper.IsNeedUpdateMainPlugin)
                {
                    instance.StartUpdateMainPlugin(true);
                }
                else if (SettingsHelper.IsNeedUpdateInstance)
                {
                    SettingsHelper.ChangeIsNeedRebootProp();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Returns true only if the rules list this instance version and its SdkVersion,
        /// lowercased, equals CurrentSdkVersion. For example, "V8" matches "v8", while a missing
        /// entry leaves instanceInfo null and returns false. The rules must already be loaded.
        /// </summary>
        public bool SupportCurrentSDK(Version instancePluginVersion)
        {
            var supportSDK = _rulesInfo.Instance.TryGetValue(instancePluginVersion, out var instanceInfo);
            var supportCurrentSDK = instanceInfo?.SdkVersion.ToLower().Equals(IikoHelper.CurrentSdkVersion);

            if (supportSDK && supportCurrentSDK.HasValue && supportCurrentSDK.Value)
            {
                return true;
            }

            _logger.Warn($"[{instancePluginVersion}] unsupport current version SDK '{IikoHelper.CurrentSdkVersion}'");
            return false;
        }

        /// <summary>
        /// Null entries are skipped; disposing the timers stops further callbacks.
        /// </summary>
        public void Dispose() => _subscriptions?.ForEach(s => s?.Dispose());
    }
}
