/*
 * Tests the config manager against a JSON file in a new temporary folder. A missing file gets the
 * defaults written, a save reports only the parameters that changed and the values persist into a
 * new manager, and an unreadable file is reported as an error while the defaults stay in use.
 * Every manager comes from NewManager with the same two parameters, so a second manager reads the
 * file the first one wrote.
 */
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class ConfigManagerTests
    {
        /// <summary>
        /// Each test instance gets its own folder, and nothing here creates the "configs" subfolder
        /// before the first test, so the File.Exists check there expects the constructor to create
        /// the folder and the file.
        /// </summary>
        private readonly string _file = Path.Combine(TestFiles.NewFolder(), "configs", "Test.Config.json");
        /// <summary>
        /// The last check of the save test expects this instance to keep "1234" after "5678" has
        /// been saved.
        /// </summary>
        private readonly ConfigParameter<string> _pin = new ConfigParameter<string>("Pin", "1234");
        private readonly ConfigParameter<ConfigOption> _fullLog = new ConfigParameter<ConfigOption>("FullLog", new ConfigOption("False", "1"));

        private ConfigManager NewManager() => new ConfigManager(_file, "Test", new List<IBaseParameter> { _pin, _fullLog });

        [Fact]
        public void AMissingFileGetsTheDefaultsAndIsWritten()
        {
            var manager = NewManager();

            Assert.True(File.Exists(_file));
            Assert.Equal("1234", manager.GetParameter<string>("Pin").Value);
            Assert.Equal("False", manager.GetParameter<ConfigOption>("FullLog").Value.ToString());
            Assert.Null(manager.GetParameter<string>("Other"));
        }

        [Fact]
        public void ASaveTellsJustTheChangesAndTheValuesComeBackInANewManager()
        {
            var manager = NewManager();
            var saves = new List<ConfigurationSavedEventArgs>();
            manager.ConfigurationChanged += (sender, e) => saves.Add(e);
            // With this list, a save of "True" is expected to reload as the option whose Value is
            // "0".
            manager.GetParameter<ConfigOption>("FullLog").SelectionOptions = new List<ConfigOption> { new ConfigOption("True", "0"), new ConfigOption("False", "1") };

            // This first save repeats the defaults, so Assert.Single below expects it to raise no
            // event; only the second save, which changes both values, is counted.
            manager.Save(new Dictionary<string, string> { ["Pin"] = "1234", ["FullLog"] = "False" });
            manager.Save(new Dictionary<string, string> { ["Pin"] = "5678", ["FullLog"] = "True" });

            var modified = Assert.Single(saves).ModifiedParameters;
            // The changed names are expected in the order of the parameter list given to
            // NewManager.
            Assert.Equal(new[] { "Pin", "FullLog" }, modified.ConvertAll(x => x.Name));
            Assert.Equal("'Pin': '1234' -> '5678'", modified[0].ToString());
            var reloaded = NewManager();
            Assert.Equal("5678", reloaded.GetParameter<string>("Pin").Value);
            Assert.Equal("0", reloaded.GetParameter<ConfigOption>("FullLog").Value.Value);
            Assert.Equal("1234", _pin.Value);
        }

        [Fact]
        public void AnUnreadableFileIsReportedAndTheDefaultsAreUsed()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            // The configs folder is created here because the file is written before any manager
            // exists.
            File.WriteAllText(_file, "{ not json");
            var manager = NewManager();
            var messages = new List<(LogLevel Level, string Message, Exception Exception)>();

            // The handler is attached only after the constructor has read the broken file, yet the
            // test expects exactly one error, so the report has to reach a later subscriber.
            manager.LogMessage += (sender, e) => messages.Add(e);

            var error = Assert.Single(messages);
            Assert.Equal(LogLevel.Error, error.Level);
            Assert.NotNull(error.Exception);
            Assert.Equal("1234", manager.GetParameter<string>("Pin").Value);
        }
    }
}
