// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace FrontHost
{
    /// <summary>
    /// One run of the plugin: sets <see cref="PluginContext"/> to the host's services, creates the
    /// plugin and carries out the typed commands.
    /// </summary>
    public class Host
    {
        private readonly string _pluginPath;
        private readonly TextWriter _output;
        private readonly BlockingCollection<Action> _calls = new BlockingCollection<Action>();
        private readonly List<IFrontPlugin> _plugins = new List<IFrontPlugin>();
        private volatile string _shutdownReason;

        public Host(string front, string pluginFolder, TextWriter output)
        {
            _pluginPath = Path.Combine(front, "Plugins", pluginFolder);
            _output = output;
            Operations = new HostOperationService(front, output);
            Notifications = new HostNotificationService(output);
            var log = new HostLog(Path.Combine(front, "CashServer", "Logs", $"plugin-{pluginFolder}.log"));
            PluginContext.Initialize(Operations, Notifications, log, new HostIntegrationService(front, pluginFolder), Shutdown);
        }

        public HostOperationService Operations { get; }

        public HostNotificationService Notifications { get; }

        /// <summary>
        /// Creates the plugin and carries out commands until exit or shutdown.
        /// </summary>
        public int Run()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                if (e.ExceptionObject is Exception exception && exception.Message.Contains("REBOOT!"))
                {
                    _output.WriteLine("[host] the plugin process ends: REBOOT!");
                    Environment.Exit(Program.RebootExitCode);
                }
            };
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            LoadPlugins();
            new Thread(ReadCommands) { IsBackground = true }.Start();
            while (true)
            {
                if (_shutdownReason != null)
                {
                    Exit();
                    return 0;
                }

                Operations.PrintMenu();
                _calls.Take()();
            }
        }

        private void LoadPlugins()
        {
            foreach (var file in Directory.GetFiles(_pluginPath, "*.dll").OrderBy(x => x))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (var type in types.Where(x => x.IsClass && !x.IsAbstract && typeof(IFrontPlugin).IsAssignableFrom(x)))
                {
                    _output.WriteLine($"[host] creating plugin {type.FullName}");
                    _plugins.Add((IFrontPlugin)Activator.CreateInstance(type));
                }
            }
        }

        /// <summary>
        /// A plugin's dependencies: an assembly already loaded, else one from the plugin folder.
        /// </summary>
        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == name);
            var path = Path.Combine(_pluginPath, name + ".dll");
            return loaded ?? (File.Exists(path) ? Assembly.LoadFrom(path) : null);
        }

        private void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var command = line.Trim();
                _calls.Add(() => Execute(command));
            }

            _calls.Add(() => Shutdown("end of input"));
        }

        private void Execute(string command)
        {
            switch (command)
            {
                case "exit":
                    Shutdown("exit");
                    return;
                case "close":
                    Operations.CloseCafeSession();
                    Notifications.CloseCafeSession();
                    return;
                case "":
                case "menu":
                    return;
            }

            if (!int.TryParse(command, out var number) || !Operations.PressButton(number))
            {
                _output.WriteLine("[host] commands: a button's number, close, menu, exit");
            }
        }

        /// <summary>
        /// <see cref="PluginContext.Shutdown(string)"/>: the plugin is disposed and ends once the current call returns.
        /// </summary>
        private void Shutdown(string reason)
        {
            _output.WriteLine($"[host] shutdown: {reason}");
            _shutdownReason = reason ?? string.Empty;
            _calls.Add(() => { });
        }

        private void Exit()
        {
            foreach (var plugin in _plugins)
            {
                plugin.Dispose();
            }

            _output.WriteLine("[host] the plugin is disposed");
            _output.Flush();
            Environment.Exit(0);
        }
    }
}
