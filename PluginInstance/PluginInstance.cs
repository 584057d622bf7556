using Get.Front.SamplePlugin.Abstractions;
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Get.Front.SamplePlugin;
using PluginInstance.Handlers;
using Resto.Front.Api;
using System.Reactive;
using PluginInstance.Abstractions;
using PluginInstance.Extensions;
using PluginInstance.Helpers;

namespace PluginInstance
{
    [Serializable]
    [Export(typeof(IPluginInstance))]
    public class PluginInstance : IPluginInstance, IDisposable
    {
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public string Name => StaticData.InstanceName;
        public string InstancePath => StaticData.InstancePath;
        public string Version => StaticData.Version;
        public string FullName => $"{Name}[{Version}]";
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Initializes the plugin.
        /// Usually, the code is added here, which is executed 1 time at the start of the plugin loading.
        /// </summary>
        public void Init()
        {
            // Unhandled exceptions from any code in the AppDomain reach this handler, not only
            // exceptions from this plugin.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            PluginContext.Log.Info($"{FullName}_Init from path '{InstancePath}'.");
            // ConfigHandler must be initialized before the DI container, because building
            // ButtonsService opens settings that read ConfigHandler.ConfigManager.
            ConfigHandler.Initialize();
            DependencyInjectionHelper.Initialize();
            // Resolving the controller here is what creates ButtonsService, whose constructor adds
            // the settings button to the plugins menu. Without this call, no button appears.
            _subscriptions.Add(DependencyInjectionHelper.GetService<IButtonsController>());
            // Set last, so the flag stays false if config or DI setup throws.
            IsInitialized = true;
        }

        /// <summary>
        /// Executes the plugin.
        /// The code is being added, which is executed each time the iikoFront authorization window is created. Каждый вход в рабочий стол кассира.
        /// Please, note, that during the authorization this code executes 2 times: before the authorization and after successful authorization. 
        /// Обратите внимание: при авторизации этот код выполняется два раза: до авторизации кассира и после успешной авторизации.
        /// </summary>
        public void Execute()
        {
            PluginContext.Log.Info($"{Name}_Execute");
        }

        public void UpdateConfig(string newConfig)
        {
        }

        /// <summary>
        /// Unhandled exception catcher.
        /// </summary>
        public void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logging and showing the message can throw too. The catch keeps the handler itself
            // from failing.
            try
            {
                // ExceptionObject need not be an Exception, and in that case ex is null here.
                var ex = e.ExceptionObject as Exception;
                PluginContext.Log.Error(ex, "Unknow critical error.");
                PluginContext.Operations.AddErrorMessage("Произошла критическая ошибка в работе плагина. Перезагрузите iikoFront.", StaticData.InstanceName);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
            }
        }

        public void Dispose()
        {
            // Disposing the buttons controller removes the settings button from the menu.
            _subscriptions.ForEach(s => s?.Dispose());
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
        }
    }
}
