/*
 * End-to-end tests of the plugin's start and menu buttons for the updater types "Stub",
 * "Repository" and "Server". Each test builds a FrontRun, waits for expected lines in its Output,
 * and drives it through Press or Send. It then checks Output, PluginLog and files under its
 * folders. The run is disposed by its using declaration when the test ends.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plugin's jobs from the README's start: SamplePlugin created by the host stand-in, the vendor stand-in on loopback.
    /// </summary>
    public class StartJobTests
    {
        /// <summary>
        /// Kept as constants so every test waits for the same start and unlicensed texts.
        /// </summary>
        private const string Started = "[notification] SamplePlugin: SamplePlugin запущен!";
        private const string Unlicensed = "[error] SamplePlugin: Плагин не лицензирован. Обратитесь к своему дилеру.";

        [Fact]
        public void StubStartGathersTheFactsLoadsTheInstanceAndStarts()
        {
            using var run = new FrontRun("Stub");
            run.WaitFor(Started);

            run.WaitFor("  5. SamplePlugin: Выполнить");
            Assert.Contains("  4. PluginInstance: Настройки", run.Output);
            Assert.True(File.Exists(Path.Combine(run.Root, "front", "CashServer", "PluginConfigs", "SamplePlugin", "PluginInstance.Config.json")));
            Assert.Contains($"iikoFront process id: {run.Front.Id}", run.PluginLog);
            // The hardware id must be logged as exactly 40 lowercase hex characters in quotes.
            Assert.Matches(@"HwId: ""[0-9a-f]{40}""", run.PluginLog);
            // Captures the text after the status on the vendor's log line for the licence POST; if
            // no such line exists the value is empty and the Contains checks below fail.
            var licenseRequest = Regex.Match(run.Output, @"\[vendor\] POST /license 403 (.*)").Groups[1].Value;
            // In a verbatim string "" is one quote, so this expects the dealer name with its inner
            // quotes escaped by backslashes, as JSON writes them.
            Assert.Contains(@"""DealerName"":""ООО \""Дилер Плюс\""""", licenseRequest);
            Assert.Contains(@"""ServerUrl"":""http://localhost:8080/""", licenseRequest);
            Assert.Contains(@"""SdkVersion"":""v8""", licenseRequest);
            Assert.Contains(@"""PluginLicenseId"":36031418", licenseRequest);
        }

        [Fact]
        public void RepositoryStartKeepsTheRulesFetchesTheUpdaterAndShutsDownUnlicensed()
        {
            using var run = new FrontRun("Repository");

            run.WaitFor(Unlicensed);
            run.WaitFor("[host] shutdown: Unlicensed");
            run.WaitFor("[host] the plugin is disposed");
            Assert.True(File.Exists(Path.Combine(run.PluginFolder, "rules.json")));
            Assert.True(File.Exists(Path.Combine(run.PluginFolder, "Updater.exe")));
            Assert.Contains("GET /Updater_1_0_0_0.zip 200", run.Output);
        }

        [Fact]
        public void ServerStartShutsDownUnlicensed()
        {
            using var run = new FrontRun("Server");

            run.WaitFor(Unlicensed);
            run.WaitFor("[host] shutdown: Unlicensed");
            Assert.True(File.Exists(Path.Combine(run.PluginFolder, "Updater.exe")));
        }

        [Theory]
        [InlineData("Repository", true)]
        [InlineData("Server", false)]
        public void OnlyRepositoryChecksUpdatesByItsTimer(string updaterType, bool checksByItself)
        {
            // No rules, so the start checks nothing; only the timer can check the licence then.
            using var run = new FrontRun(updaterType, x => { x["rulesUrl"] = x["rulesUrl"] + ".missing"; x["updatePeriodTime"] = "00:00:01"; });
            run.WaitFor("[menu]");
            // A fixed wait of about four timer periods, because the Server case expects a line to
            // be absent, which cannot be waited for.
            System.Threading.Thread.Sleep(4000);

            Assert.Equal(checksByItself, run.Output.Contains("[host] shutdown: Unlicensed"));
            Assert.Equal(checksByItself, run.PluginLog.Contains("CheckAndUpdate"));
        }

        [Fact]
        public void ExecuteButtonRunsTheInstance()
        {
            using var run = new FrontRun("Stub");
            run.WaitFor(Started);

            run.Press("SamplePlugin: Выполнить");

            run.WaitFor("[menu]", 2);
            Assert.Contains("PluginInstance_Execute", run.PluginLog);
        }

        [Fact]
        public void UpdateSettingsButtonReadsTheSettingsAgainAndReportsAMalformedFile()
        {
            using var run = new FrontRun("Stub");
            run.WaitFor(Started);

            // Rewriting the licence path lets the later POST to /license2 prove that the settings
            // file was read again.
            File.WriteAllText(run.SettingsFile, File.ReadAllText(run.SettingsFile).Replace("/license", "/license2"));
            run.Press("SamplePlugin: Обновить настройки");
            run.WaitFor("[popup] Обновить настройки: Успешно");
            run.Press("SamplePlugin: Проверить обновления");
            run.WaitFor("[vendor] POST /license2 403");

            // Truncated JSON, so the next reread must fail to parse.
            File.WriteAllText(run.SettingsFile, "{ \"updaterType\": ");
            run.Press("SamplePlugin: Обновить настройки");
            run.WaitFor("[menu]", 4);
            Assert.Contains("JsonSerializationException", run.PluginLog);
            // Exactly one settings popup, the successful one from the first press; the malformed
            // file produces an exception in the log and no popup.
            Assert.Single(Regex.Matches(run.Output, @"\[popup\] Обновить настройки"));
        }

        [Fact]
        public void CheckUpdatesButtonAsksTheLicenceAgain()
        {
            using var run = new FrontRun("Stub");
            run.WaitFor(Started);

            run.Press("SamplePlugin: Проверить обновления");

            run.WaitFor("[popup] Проверить обновления: Успешно");
            // The licence is asked again, so a second 403 licence POST follows the one from the
            // start.
            run.WaitFor("[vendor] POST /license 403", 2);
        }

        [Fact]
        public void RestartButtonDisposesTheSubscriptionsAndTheHostStartsThePluginAgain()
        {
            using var run = new FrontRun("Stub");
            run.WaitFor(Started);

            run.Press("SamplePlugin: Перезапуск");

            run.WaitFor("[popup] Перезапуск: Успешно");
            run.WaitFor("[menu] removed: SamplePlugin: Выполнить");
            run.WaitFor("[host] the plugin died with REBOOT!, starting it again");
            // The start message must appear a second time, proving the host started the plugin
            // again after the reboot.
            run.WaitFor(Started, 2);
            Assert.Contains("Is reboot", run.PluginLog);
        }

        [Fact]
        public void ExitDisposesThePlugin()
        {
            using var run = new FrontRun("Stub");
            run.WaitFor(Started);

            run.Send("exit");

            run.WaitFor("[host] the plugin is disposed");
            // Waits up to ten seconds for the process to end, then requires exit code 0.
            Assert.True(run.Front.WaitForExit(10000));
            Assert.Equal(0, run.Front.ExitCode);
            Assert.Contains("Dispose plugin.", run.PluginLog);
        }
    }
}
