/*
 * Finds the newest SDK-compatible instance assembly in folders under the plugin's local path and
 * loads it through MEF. GetMaxVersionInstanceInfo chooses the folder. LoadPlugin composes this
 * object so that Instances is filled from that folder, then initialises each part. A menu button
 * runs Execute on all of them. An AssemblyResolve hook lets the parts find their dependencies in
 * the same folder, and Dispose removes it together with the container, catalog and menu button.
 */
using Data.Abstractions;
using Data.Helpers;
using Get.Front.SamplePlugin.Abstractions;
using Get.Front.SamplePlugin.Helpers;
using Get.Front.SamplePlugin.Properties;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Get.Front.SamplePlugin.Services
{
    [Serializable]
    internal class MefPluginInstanceHandler : IPluginInstanceHandler, IDisposable
    {
        /// <summary>
        /// Torn down by Dispose: the MEF container, the catalog and the Execute menu button.
        /// </summary>
        private readonly List<IDisposable> _subscriptions;
        private readonly IPluginLogger _logger;
        private readonly IUpdateService _updateService;

        private AggregateCatalog _catalog;
        private CompositionContainer _container;
        private ResolveEventHandler _assemblyResolve;

        public MefPluginInstanceHandler(IPluginLogger logger, IUpdateService updateService)
        {
            _subscriptions = new List<IDisposable>();
            _logger = logger;
            _updateService = updateService;
        }

        [ImportMany]
        public IEnumerable<IPluginInstance> Instances { get; set; }

        public string InstancePath { get; set; }

        public Version InstanceVersion { get; set; }

        /// <summary>
        /// Throws rather than returning false when no assembly qualifies. SamplePlugin's
        /// constructor turns that into a shutdown, and the "REBOOT!" text matches the filter in its
        /// global handlers.
        /// </summary>
        public bool TryStartInstance()
        {
            var maxVersionAssembly = GetMaxVersionInstanceInfo();
            if (!maxVersionAssembly.HasValue)
                throw new InvalidOperationException("Instance is null. REBOOT!");

            LoadPlugin(maxVersionAssembly.Value);
            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(SettingsHelper.MainPluginName + ": Выполнить", Execute));

            return true;
        }

        public KeyValuePair<string, Version>? GetMaxVersionInstanceInfo()
        {
            KeyValuePair<string, Version>? maxVersionAssembly = null;
            var dlls = new List<string>();

            // The test is on the full returned path, lower-cased, not only on the folder name.
            var dirs = Directory.GetDirectories(SettingsHelper.LocalPath).Where(x => x.ToLower().Contains("instance"));
            if (dirs == null || !dirs.Any())
                return null;

            foreach (var dir in dirs)
            {
                dlls.AddRange(Directory.GetFiles(dir, "*.dll"));
            }

            foreach (var libFile in dlls)
            {
                try
                {
                    var info = FileVersionInfo.GetVersionInfo(libFile);
                    var version = Version.Parse(VersionHelper.EnsureFullVersionFormat(info.FileVersion));
                    var dir = Path.GetDirectoryName(libFile);
                    var folderName = Path.GetFileName(dir);

                    _logger.Warn($"Folder '{folderName}' contains assembly '{info.ProductName}'[{version}]");

                    if (info.ProductName.ToLower().Contains("instance"))
                        if (!maxVersionAssembly.HasValue || maxVersionAssembly.Value.Value < version)
                            if (_updateService.SupportCurrentSDK(version))
                            {
                                // Set on every new best, so after the loop they hold the winner.
                                // InstancePath is also what the assembly resolver reads.
                                InstanceVersion = version;
                                SamplePlugin.InstancePluginVersion = version;
                                InstancePath = dir;
                                maxVersionAssembly = new KeyValuePair<string, Version>(dir, version);
                            }
                }
                catch (Exception e)
                {
                    _logger.Error($"Error check assembly {libFile}: " + e.Message);
                }
            }

            return maxVersionAssembly;
        }

        private void LoadPlugin(KeyValuePair<string, Version> maxVersionAssembly)
        {
            // Dependencies of the add-on are resolved from the chosen instance folder; a name not
            // found there returns null so other resolvers can try. The resolver is removed with this handler.
            AppDomain.CurrentDomain.AssemblyResolve += _assemblyResolve = (sender, args) =>
            {
                // InstancePath is read each time a resolve happens, not when the handler is
                // attached.
                var assemblyName = new AssemblyName(args.Name);
                var path = Path.Combine(InstancePath, assemblyName.Name + ".dll");
                if (!File.Exists(path))
                {
                    return null;
                }

                return Assembly.LoadFile(path);
            };

            _logger.Info($"Using instsnce[{maxVersionAssembly.Value}] from '{Path.GetFileName(InstancePath)}'");
            var directoryCatalog = new DirectoryCatalog(maxVersionAssembly.Key);
            _catalog = new AggregateCatalog(directoryCatalog);
            _container = new CompositionContainer(_catalog);

            // Fills the [ImportMany] Instances property with every IPluginInstance export found in
            // the chosen folder's assemblies.
            _container.ComposeParts(this);

            _subscriptions.Add(_container);
            _subscriptions.Add(_catalog);
            if (Instances == null)
                return;

            foreach (var pluginInstance in Instances)
            {
                pluginInstance.Init();
            }
        }

        /// <summary>
        /// Menu action. One instance throwing stops the rest, because the whole loop is inside a
        /// single try, and the error is only logged.
        /// </summary>
        public void Execute(ValueTuple<IViewManager, IReceiptPrinter> tuple)
        {
            try
            {
                if (Instances == null)
                    return;

                foreach (var pluginInstance in Instances)
                {
                    pluginInstance.Execute();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public void Dispose()
        {
            _subscriptions?.ForEach(s => s?.Dispose());
            // Detaches the resolver so later assembly loads no longer look in the instance folder.
            AppDomain.CurrentDomain.AssemblyResolve -= _assemblyResolve;
        }

        public void UpdateConfig(string newConfig)
        {
            throw new NotSupportedException();
        }
    }
}
