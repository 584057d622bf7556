/*
 * Prepares the plugin inside the test process, once for every class in the "host" collection. It
 * fills a new front folder with the terminal files from stubs/data and a cash-server log whose
 * lines carry the version, the parent process id and the hwid. It then writes settings that point
 * at a LoopbackServer vendor and builds a Host that writes into one string buffer. The constructor
 * steps run in a fixed order: settings read, DI initialised, then terminal facts gathered and
 * waited for. Press prints the menu and then presses the number found in the newest menu of
 * Output.
 */
using FrontHost;
using Get.Front.SamplePlugin.Helpers;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plugin in this process as the host stand-in serves it: PluginContext set to the host's services over a
    /// front folder made here, the settings read, DI built and the terminal's facts gathered, with a loopback vendor.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        /// <summary>
        /// Written into the log line after "$5.0$"; the in-process tests expect IikoHelper.Hwid to
        /// equal it.
        /// </summary>
        public const string Hwid = "0123456789abcdef0123456789abcdef01234567";
        private readonly StringWriter _output = new StringWriter();

        public HostFixture()
        {
            Front = TestFiles.NewFolder();
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "data");
            Directory.CreateDirectory(Path.Combine(Front, "CashServer", "Logs"));
            File.Copy(Path.Combine(data, "terminal.json"), Path.Combine(Front, "CashServer", "terminal.json"));
            File.Copy(Path.Combine(data, "config.xml"), Path.Combine(Front, "CashServer", "config.xml"));
            // The in-process tests expect "Version 8.0" to give the SDK version "v8" and
            // ParentProcessId=1234567 to give FrontProcessId.
            File.WriteAllText(Path.Combine(Front, "CashServer", "Logs", "cash-server.log"),
                "INFO Cash server starting\nINFO Version 8.0\nINFO Plugin host ParentProcessId=1234567\nINFO License client profile $5.0$" + Hwid + "\n");
            Vendor = new LoopbackServer(Path.Combine(Front, "vendor"));
            // The page has no h1 element, and the tests expect the plugin log to report that.
            File.WriteAllText(Path.Combine(Vendor.Folder, "service.html"), "<html><body><p>No dealer here</p></body></html>");
            LocalPath = Directory.CreateDirectory(Path.Combine(Front, "Plugins", "SamplePlugin")).FullName;

            // The name of the folder that holds the plugin assembly; the host and the plugin log
            // file name are both derived from it.
            var pluginFolder = Path.GetFileName(Path.GetDirectoryName(typeof(SettingsHelper).Assembly.Location));
            // TextWriter.Synchronized serializes writes that come from different threads, such as
            // the STA thread of the editor test.
            Host = new Host(Front, pluginFolder, TextWriter.Synchronized(_output));
            PluginLogFile = Path.Combine(Front, "CashServer", "Logs", $"plugin-{pluginFolder}.log");

            var settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
            // localPath points at the plugin folder made above, and every vendor URL points at the
            // loopback server.
            File.WriteAllText(settingsFile, $@"{{ ""updaterType"": ""Repository"", ""localPath"": ""{LocalPath}"", ""partnersUrl"": ""{Vendor.Url}/service.html"", ""rulesUrl"": ""{Vendor.Url}/rules.json"",
                ""pluginPathUrl"": ""{Vendor.Url}"", ""updaterPathUrl"": ""{Vendor.Url}"", ""checkLicenseUrl"": ""{Vendor.Url}/license"" }}");
            SettingsHelper.CheckAndOverrideSettings();
            // The file is deleted once it has been read; the tests then use the values
            // SettingsHelper took from it.
            File.Delete(settingsFile);
            DependencyInjectionHelper.Initialize();
            // Wait blocks the constructor until the terminal facts have been gathered.
            IikoHelper.SetProps().Wait();
        }

        public string Front { get; }

        public string LocalPath { get; }

        public LoopbackServer Vendor { get; }

        public Host Host { get; }

        public string PluginLogFile { get; }

        public string Output => _output.ToString();

        public string PluginLog => File.ReadAllText(PluginLogFile);

        /// <summary>
        /// Presses the button of that caption in the host's menu.
        /// </summary>
        public void Press(string caption)
        {
            // Printing first makes the newest menu in Output the current one, whose numbers
            // PressButton expects.
            Host.Operations.PrintMenu();
            Assert.True(Host.Operations.PressButton(FrontRun.MenuNumber(Output, caption)));
        }

        public void Dispose() => Vendor.Dispose();
    }

    /// <summary>
    /// xUnit builds HostFixture once and hands the same instance to every test class marked
    /// [Collection("host")].
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
