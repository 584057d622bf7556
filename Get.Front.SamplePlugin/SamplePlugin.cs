/*
 * Entry point of the plugin. It sets up host menu buttons, settings, dependency injection and an
 * updater, then loads the newest supported instance add-on through IPluginInstanceHandler. The
 * constructor runs these steps synchronously and in a fixed order. Every disposable it creates
 * goes into one list, which both Dispose and the reboot path in TimerEvent tear down. A 5-second
 * timer polls the reboot flag that the Restart button changes, and the two global handlers leave
 * the resulting "REBOOT!" exception unlogged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Get.Front.SamplePlugin.Abstractions;
using Get.Front.SamplePlugin.Helpers;
using Resto.Front.Api.UI;
using Get.Front.SamplePlugin.Properties;

namespace Get.Front.SamplePlugin
{
    /// <summary>
    /// Sample plugin.
    /// </summary>
    [Serializable]
    [PluginLicenseModuleId(36031418)]
    public class SamplePlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Everything disposed on reboot or Dispose: the three menu buttons, the updater, the
        /// instance handler and the timer (the last two only once they have been created).
        /// </summary>
        private readonly List<IDisposable> _subscriptions;
        private readonly IUpdateService _updater;
        private readonly IPluginInstanceHandler _pluginInstanceHandler;
        private readonly IPluginLogger _logger;

        /// <summary>
        /// Instance plugin version
        /// </summary>
        public static Version InstancePluginVersion;

        /// <summary>
        /// Запуск плагина
        /// </summary>
        public SamplePlugin()
        {
            // Any exception below is logged and ends in PluginContext.Shutdown. When no usable
            // instance assembly exists, TryStartInstance throws and lands in the general catch.
            try
            {
                // Registered first so that failures during startup are seen too. Both handlers use
                // _logger?. because the logger may not be assigned yet.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                _subscriptions = new List<IDisposable>
                {
                    PluginContext.Operations.AddButtonToPluginsMenu(SettingsHelper.MainPluginName + ": " + Resource.Restart, SetIsNeedReboot),
                    PluginContext.Operations.AddButtonToPluginsMenu(SettingsHelper.MainPluginName + ": " + Resource.CheckUpdates, CheckUpdates),
                    PluginContext.Operations.AddButtonToPluginsMenu(SettingsHelper.MainPluginName + ": " + Resource.UpdateSettings, UpdateSettings)
                };

                // Settings must be read before the DI setup, the helper call and service lookups
                // below, which use them.
                SettingsHelper.CheckAndOverrideSettings();
                //Setup settings
                DependencyInjectionHelper.Initialize();

                //Updating Iiko db properties
                IikoHelper.SetProps().Wait();

                //Setup services
                _logger = DependencyInjectionHelper.GetService<IPluginLogger>();
                _updater = DependencyInjectionHelper.GetService<IUpdateService>();
                _subscriptions.Add(_updater);

                //Starting updating service
                if (_updater.TryInit().GetAwaiter().GetResult())
                {
                    //Checking available updates
                    _updater.CheckUpdates().GetAwaiter().GetResult();

                    //Setup services
                    _pluginInstanceHandler = DependencyInjectionHelper.GetService<IPluginInstanceHandler>();
                    _subscriptions.Add(_pluginInstanceHandler);

                    //Starting plugin instance
                    if (_pluginInstanceHandler.TryStartInstance())
                    {
                        // First tick after 5 seconds, then every 5 seconds. The timer sits in
                        // _subscriptions, so the reboot path disposes it along with everything
                        // else.
                        _subscriptions.Add(new Timer(TimerEvent, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5)));
                        PluginContext.Operations.AddNotificationMessage(SettingsHelper.MainPluginName + " " + Resource.Started + "!", SettingsHelper.MainPluginName ?? "");
                    }
                }
            }
            catch (ReflectionTypeLoadException e)
            {
                // A type-load failure keeps its real causes in LoaderExceptions, so each one is
                // logged separately before the shutdown.
                PluginContext.Log.Error($"{e}");
                foreach (var loadException in e.LoaderExceptions)
                {
                    PluginContext.Log.Error($"{loadException}");
                }
                PluginContext.Operations.AddErrorMessage(Resource.DllLoadException, SettingsHelper.MainPluginName);
                PluginContext.Shutdown();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                PluginContext.Shutdown(e.Message);
            }
        }

        /// <summary>
        /// Menu action that re-reads settings and confirms through the view manager in Item1. On
        /// failure the error is only logged and no popup appears.
        /// </summary>
        private void UpdateSettings(ValueTuple<IViewManager, IReceiptPrinter> tuple)
        {
            try
            {
                SettingsHelper.CheckAndOverrideSettings();
                tuple.Item1.ShowOkPopup(Resource.UpdateSettings, Resource.Success);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void CheckUpdates(ValueTuple<IViewManager, IReceiptPrinter> tuple)
        {
            try
            {
                _updater.CheckUpdates().Wait();
                tuple.Item1.ShowOkPopup(Resource.CheckUpdates, Resource.Success);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        /// <summary>
        /// Menu action behind Restart. It changes the flag that TimerEvent reads, so the reboot
        /// happens on the next tick, at most about 5 seconds later.
        /// </summary>
        private void SetIsNeedReboot(ValueTuple<IViewManager, IReceiptPrinter> tuple)
        {
            try
            {
                SettingsHelper.ChangeIsNeedRebootProp();
                tuple.Item1.ShowOkPopup(Resource.Restart, Resource.Success);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void TimerEvent(object state)
        {
            // Disposes all subscriptions, this timer included, then calls ChangeIsNeedRebootProp
            // and throws on the timer thread. The "REBOOT!" text makes both handlers below skip
            // logging it.
            if (SettingsHelper.IsNeedReboot)
            {
                _subscriptions?.ForEach(x => x?.Dispose());
                SettingsHelper.ChangeIsNeedRebootProp();
                PluginContext.Log.Warn("Is reboot");
                throw new InvalidOperationException("REBOOT!");
            }
        }

        /// <summary>
        /// Exceptions whose message contains "REBOOT!" stay unlogged. They come from TimerEvent and
        /// TryStartInstance.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            if (!e.Exception.Message.Contains("REBOOT!"))
                    _logger?.Error("Unobserver exception in task scheduler", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if(!((Exception)e.ExceptionObject).Message.Contains("REBOOT!"))
                _logger?.Error("Unhandled exception in app domain", (Exception)e.ExceptionObject);
        }

        public void Dispose()
        {
            _logger?.Warn($"Dispose plugin{(SettingsHelper.IsNeedUpdateMainPlugin ? " - main plugin update started." : ".")}");
            // The main-plugin update starts before the list is disposed, because _updater is
            // itself in _subscriptions.
            if (SettingsHelper.IsNeedUpdateMainPlugin) _updater.StartUpdateMainPlugin(false);
            _subscriptions?.ForEach(x => x?.Dispose());
        }
    }
}
