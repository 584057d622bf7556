/*
 * Runs the jobs the plugin starts after an accepted licence, inside this process, on the shared
 * HostFixture. The tests cover terminal facts, updater CheckAndUpdate calls built like the
 * plugin's own request, answers applied through the private ProcessCheckUpdatesSuccessResult,
 * main-plugin package updates and the settings editor. SettingsHelper and IikoHelper state is
 * static and shared, and files put in LocalPath stay there, so a test that changes a flag restores
 * it at its end. The editor tests close the form from a WinForms timer, which ticks only while the
 * creating thread runs a message loop.
 */
using Data.DTOs;
using Data.Enums;
using Get.Component.PluginConfigManager;
using Get.Front.SamplePlugin;
using Get.Front.SamplePlugin.Abstractions;
using Get.Front.SamplePlugin.Helpers;
using Get.Front.SamplePlugin.Services.Updaters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
    /// <summary>
    /// Jobs behind the licence, which the licence stand-in refuses: they begin at the calls the plugin makes after an
    /// accepted licence; and the add-on's settings editor.
    /// </summary>
    [Collection("host")]
    public class InProcessJobTests
    {
        private readonly HostFixture _host;

        public InProcessJobTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void TerminalFactsComeFromTheNewestLogLinesWithoutADealerHeading()
        {
            // The first three values come from the log lines HostFixture wrote, and the h1 message
            // comes from its service.html, which has no heading.
            Assert.Equal(1234567, IikoHelper.FrontProcessId);
            Assert.Equal(HostFixture.Hwid, IikoHelper.Hwid);
            Assert.Equal("v8", IikoHelper.CurrentSdkVersion);
            Assert.Equal("http://localhost:8080/", IikoHelper.IikoServerUrl);
            Assert.Contains("Not a single node with the “h1” tag in the html.", _host.PluginLog);
        }

        /// <summary>
        /// The request as RepositoryAutoUpdateService.CheckUpdates builds it.
        /// </summary>
        private ConsoleAppDataCheckUpdateResponse CheckAndUpdate(string rules, Version instanceVersion)
        {
            // The vendor folder holds no rules.json; the check relies on this file in LocalPath,
            // the folder SettingsHelper.LocalPath was set to by HostFixture.
            File.WriteAllText(Path.Combine(_host.LocalPath, "rules.json"), rules);
            var request = new ConsoleAppDataCheckUpdateRequest
            {
                Culture = IikoHelper.Culture,
                AllowPreview = SettingsHelper.AllowPreview,
                CurrentSdkVersion = IikoHelper.CurrentSdkVersion,
                IikoFrontVersion = IikoHelper.IikoVersion,
                InstancePluginVersion = instanceVersion,
                LocalPath = SettingsHelper.LocalPath,
                MainPluginVersion = SettingsHelper.MainPluginVersion,
                UpdaterPathUrl = SettingsHelper.UpdaterPathUrl,
                UpdaterPluginVersion = new Version(1, 0, 0, 0),
                PluginName = SettingsHelper.MainPluginName,
                PluginPathUrl = SettingsHelper.PluginPathUrl,
                SupportedSdkVersions = IikoHelper.SupportedSdkVersion.ToList(),
                Tag = SettingsHelper.Tag,
                UseTerminalId = SettingsHelper.UseTerminalId
            };
            // Runs the updater with the CheckAndUpdate method and reads its answer as the typed
            // response.
            return DependencyInjectionHelper.GetService<IConsoleAppHandler>().LaunchConsoleAppUpdater<ConsoleAppDataCheckUpdateResponse>(ConsoleAppMethod.CheckAndUpdate, request);
        }

        [Fact]
        public void CheckAndUpdateBringsANewerInstanceIntoItsOwnFolder()
        {
            TestFiles.Zip(Path.Combine(_host.Vendor.Folder, "Instance_2_0_0_0.zip"), "PluginInstance.dll", "2.0");
            const string rules = @"{ ""Instance"": { ""1.0.0.0"": { ""SdkVersion"": ""V8"" }, ""2.0.0.0"": { ""SdkVersion"": ""V8"" }, ""3.0.0.0"": { ""SdkVersion"": ""V7"" } } }";

            var newer = CheckAndUpdate(rules, new Version(1, 0, 0, 0));
            Assert.True(newer.Success && newer.IsNeedUpdateInstance && !newer.IsNeedUpdateUpdater && !newer.IsNeedUpdateMainPlugin);
            Assert.Equal("2.0", File.ReadAllText(Path.Combine(_host.LocalPath, "Instance_2_0_0_0", "PluginInstance.dll")));

            var same = CheckAndUpdate(rules, new Version(2, 0, 0, 0));
            Assert.True(same.Success && !same.IsNeedUpdateInstance && !same.IsNeedUpdateUpdater && !same.IsNeedUpdateMainPlugin);
        }

        [Fact]
        public void AWarningMessageOfTheUpdaterReachesTheHostAndTheLog()
        {
            var result = CheckAndUpdate(@"{ ""Instance"": { ""4.0.0.0"": { ""SdkVersion"": ""V8"" } } }", new Version(1, 0, 0, 0));

            Assert.False(result.IsNeedUpdateInstance);
            // The expected warning says that the update Instance_4_0_0_0.zip could not be loaded.
            const string warning = "Не удалось загрузить обновление Instance_4_0_0_0.zip";
            Assert.Contains($"[warning] SamplePlugin: {warning}", _host.Output);
            Assert.Contains(warning, _host.PluginLog);
        }

        [Fact]
        public void ACheckAnswerIsAppliedAsItAsks()
        {
            var handler = DependencyInjectionHelper.GetService<IConsoleAppHandler>();
            var logger = DependencyInjectionHelper.GetService<IPluginLogger>();
            // The method is private, so it is reached by reflection on a new service built from
            // the DI logger and handler.
            void Process(ConsoleAppDataCheckUpdateResponse answer) => typeof(RepositoryAutoUpdateService)
                .GetMethod("ProcessCheckUpdatesSuccessResult", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new RepositoryAutoUpdateService(logger, handler), new object[] { answer });
            // Reads the output backwards up to the newest "[menu]" header and counts the "Update
            // now" buttons in that menu.
            int ForceUpdateButtons()
            {
                _host.Host.Operations.PrintMenu();
                return _host.Output.Split('\n').Reverse().TakeWhile(x => !x.StartsWith("[menu]")).Count(x => x.Contains("SamplePlugin: Обновить сейчас"));
            }

            File.WriteAllText(Path.Combine(_host.LocalPath, "Updater.exe"), "old");
            // The updater package is put straight into LocalPath, and applying the answer is
            // expected to replace "old" with "new".
            TestFiles.Zip(Path.Combine(_host.LocalPath, "Updater_2_0_0_0.zip"), "Updater.exe", "new");
            Process(new ConsoleAppDataCheckUpdateResponse { Success = true, IsNeedUpdateUpdater = true });
            Assert.Equal("new", File.ReadAllText(Path.Combine(_host.LocalPath, "Updater.exe")));

            Process(new ConsoleAppDataCheckUpdateResponse { Success = true, IsNeedUpdateMainPlugin = true });
            Assert.True(SettingsHelper.IsNeedUpdateMainPlugin);
            Assert.Equal(1, ForceUpdateButtons());
            // The flag is reset so that the next answers start without a main-plugin update
            // pending.
            SettingsHelper.IsNeedUpdateMainPlugin = false;

            // An instance update without a forced update is expected to show two such buttons and
            // leave IsNeedReboot unset.
            Process(new ConsoleAppDataCheckUpdateResponse { Success = true, IsNeedUpdateInstance = true });
            Assert.Equal(2, ForceUpdateButtons());
            Assert.False(SettingsHelper.IsNeedReboot);

            // With isNeedForceUpdate turned on and the settings read again, the same answer is
            // expected to set IsNeedReboot.
            File.WriteAllText(Path.Combine(_host.LocalPath, "settings.json"), @"{ ""isNeedForceUpdate"": true }");
            SettingsHelper.CheckAndOverrideSettings();
            Process(new ConsoleAppDataCheckUpdateResponse { Success = true, IsNeedUpdateInstance = true });
            Assert.True(SettingsHelper.IsNeedReboot);
            Assert.Equal(2, ForceUpdateButtons());
            // These steps restore the reboot flag, the force setting and the instance flag for the
            // tests that follow.
            SettingsHelper.ChangeIsNeedRebootProp();
            File.WriteAllText(Path.Combine(_host.LocalPath, "settings.json"), @"{ ""isNeedForceUpdate"": false }");
            SettingsHelper.CheckAndOverrideSettings();
            SettingsHelper.IsNeedUpdateInstance = false;
        }

        [Fact]
        public void StartUpdateMainPluginAppliesTheMainPluginPackage()
        {
            TestFiles.Zip(Path.Combine(_host.LocalPath, "SamplePlugin_1_5_0_0.zip"), "readme.txt", "1.5");
            TestFiles.Zip(Path.Combine(_host.LocalPath, "SamplePlugin_2_0_0_0.zip"), "readme.txt", "2.0");

            DependencyInjectionHelper.GetService<IUpdateService>().StartUpdateMainPlugin(false);

            Assert.Equal("2.0", File.ReadAllText(Path.Combine(_host.LocalPath, "readme.txt")));
            Assert.False(File.Exists(Path.Combine(_host.LocalPath, "SamplePlugin_2_0_0_0.zip")));
            Assert.Contains("StartUpdateMainPlugin result 'True'", _host.PluginLog);
            Assert.Contains("[notification] SamplePlugin: Плагин SamplePlugin обновлен до версии 2.0.0.0. Перезапустите iikoFront.", _host.Output);
        }

        /// <summary>
        /// Once the settings editor shows, closes it with that.
        /// </summary>
        private static void OnEditorShown(Action<Form> close)
        {
            // A 200 ms WinForms timer, created on the thread that will show the editor, fires
            // while that form is open.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                // No form is open yet, so the timer keeps ticking until one appears.
                if (form == null) return;
                // Stopped before close runs so that it never fires a second time.
                timer.Stop();
                close(form);
            };
            timer.Start();
        }

        [Fact]
        public void SettingsEditorSavesAChangeAndAPinTheHostRejectsIsReported()
        {
            new PluginInstance.PluginInstance().Init();
            OnEditorShown(form =>
            {
                // Find searches child controls too, and Single throws unless exactly one control
                // has that name.
                form.Controls.Find("Pin", true).Single().Text = "9999";
                ((Button)form.Controls.Find("Save", true).Single()).PerformClick();
            });

            _host.Press("PluginInstance: Настройки");

            // The config file lies in the configs directory the host gives through
            // PluginContext.Integration.
            var config = Path.Combine(Resto.Front.Api.PluginContext.Integration.GetConfigsDirectoryPath(), "PluginInstance.Config.json");
            Assert.Contains(@"""Pin"": ""9999""", File.ReadAllText(config));
            Assert.Contains("Update parametr 'Pin': '1234' -> '9999'", _host.PluginLog);
            // The saved pin is expected to reach the host, which rejects it and shows an error.
            Assert.Contains("[error] PluginInstance: Некорректный пин-код.", _host.Output);

            // A message that comes without an exception, as the config manager's event allows, is still logged.
            typeof(PluginInstance.PluginInstance).Assembly.GetType("PluginInstance.Handlers.ConfigHandler")
                .GetMethod("OnLogMessagePrint", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, (LogLevel.Error, "Config is read-only", (Exception)null) });
            // The message is expected in the plugin log with the "[ConfigHandler] - " prefix even
            // though no exception came with it.
            Assert.Contains("[ConfigHandler] - Config is read-only", _host.PluginLog);
        }

        /// <summary>
        /// On a plain STA thread, as the host's main thread: the closed editor must not leave its context there for the
        /// update check's awaits while the button waits for them.
        /// </summary>
        [Fact]
        public void CheckUpdatesAnswersOnTheHostThreadAfterTheSettingsEditorIsClosed()
        {
            Exception failure = null;
            // Exceptions are caught on the thread and kept in failure, because an exception thrown
            // there would not fail the test by itself.
            var thread = new Thread(() =>
            {
                try
                {
                    // The plugin is disposed on the same thread once both buttons have been
                    // pressed.
                    using var plugin = new SamplePlugin();
                    new PluginInstance.PluginInstance().Init();
                    OnEditorShown(form => ((Button)form.Controls.Find("Cancel", true).Single()).PerformClick());
                    _host.Press("PluginInstance: Настройки");
                    _host.Press("SamplePlugin: Проверить обновления");
                }
                catch (Exception e)
                {
                    failure = e;
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            Assert.True(thread.Join(TimeSpan.FromSeconds(30)), "the host's thread hangs");
            Assert.Null(failure);
            // The popup reports that the update check succeeded.
            Assert.Contains("[popup] Проверить обновления: Успешно", _host.Output);
        }
    }
}
