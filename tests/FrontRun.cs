/*
 * Runs the built programs as child processes. It copies the out layout, without .log files, into a
 * new root and points settings.json at a vendor address on a free loopback port. It then starts
 * VendorServer and FrontHost and gathers both processes' standard output lines into one list.
 * Tests type menu numbers into the host's stdin and wait for output text; the output handler and
 * WaitFor meet on the list's monitor. Dispose closes the host's stdin, kills the host if it has
 * not exited within 15 seconds, and then kills the vendor.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A start from the README: a copy of the layout stubs/build.sh made in out/, the vendor stand-in on a free
    /// loopback port and the host stand-in with the plugin, driven by typed commands.
    /// </summary>
    internal sealed class FrontRun : IDisposable
    {
        /// <summary>
        /// Four levels up from the test binaries' folder, then into out, where the layout is
        /// expected to have been built.
        /// </summary>
        private static readonly string Layout = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out"));
        private readonly List<string> _output = new List<string>();
        private readonly Process _vendor;

        public FrontRun(string updaterType, Action<JObject> changeSettings = null)
        {
            Root = TestFiles.NewFolder();
            // Log files are skipped so that logs from an earlier run do not end up in the new
            // root.
            foreach (var file in Directory.GetFiles(Layout, "*", SearchOption.AllDirectories).Where(x => !x.EndsWith(".log")))
            {
                // Cutting the layout path and its separator leaves the relative path, which is
                // then rebuilt under Root.
                var copy = Path.Combine(Root, file.Substring(Layout.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            VendorUrl = $"http://127.0.0.1:{LoopbackServer.FreePort()}";
            var settings = JObject.Parse(File.ReadAllText(SettingsFile).Replace("http://127.0.0.1:18080", VendorUrl));
            settings["updaterType"] = updaterType;
            changeSettings?.Invoke(settings);
            File.WriteAllText(SettingsFile, settings.ToString());

            // The vendor starts first, and the constructor waits for its "[vendor] serving" line,
            // which Program prints only after listener.Start. This way the host never sends a
            // request before the vendor can answer.
            _vendor = Start(Path.Combine(Root, "VendorServer", "VendorServer.exe"), $"\"{Path.Combine(Root, "vendor")}\" {new Uri(VendorUrl).Port}", "[vendor] serving");
            // The host gets no ready line; callers wait for whatever output they need.
            Front = Start(Path.Combine(Root, "front", "FrontHost.exe"), $"\"{Path.Combine(Root, "front")}\"", null);
        }

        public string Root { get; }

        public string VendorUrl { get; }

        public Process Front { get; }

        public string PluginFolder => Path.Combine(Root, "front", "Plugins", "SamplePlugin");

        public string SettingsFile => Path.Combine(PluginFolder, "settings.json");

        /// <summary>
        /// Read from disk on each access, so it always shows the log as it stands now.
        /// </summary>
        public string PluginLog => File.ReadAllText(Path.Combine(Root, "front", "CashServer", "Logs", "plugin-SamplePlugin.log"));

        public string Output
        {
            get
            {
                // The lock is needed because lines are added from the process reader threads while
                // a test reads them.
                lock (_output)
                {
                    return string.Join("\n", _output);
                }
            }
        }

        private Process Start(string exe, string arguments, string readyLine)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(exe, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8
                }
            };
            process.OutputDataReceived += (sender, e) =>
            {
                lock (_output)
                {
                    // A null Data marks the end of the stream and is kept as an empty line.
                    // PulseAll wakes any WaitFor that is blocked on the list.
                    _output.Add(e.Data ?? "");
                    Monitor.PulseAll(_output);
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            if (readyLine != null)
            {
                WaitFor(readyLine);
            }

            return process;
        }

        /// <summary>
        /// Waits until the output (the host's and the vendor's) holds the text that many times.
        /// </summary>
        public void WaitFor(string text, int times = 1, int seconds = 40)
        {
            // Monitor.Wait releases the lock while it sleeps and returns false once the time left
            // has run out; the count is checked again after each wake. For example, WaitFor(".
            // Settings", 2) returns once two lines contain that text, or throws with the whole
            // output after 40 seconds.
            var until = DateTime.Now.AddSeconds(seconds);
            lock (_output)
            {
                while (_output.Count(x => x.Contains(text)) < times)
                {
                    if (DateTime.Now > until || !Monitor.Wait(_output, until - DateTime.Now))
                    {
                        throw new TimeoutException($"No '{text}' in:\n{string.Join("\n", _output)}");
                    }
                }
            }
        }

        public void Send(string command) => Front.StandardInput.WriteLine(command);

        /// <summary>
        /// Presses the button of that caption by its number in the menu last printed.
        /// </summary>
        public void Press(string caption)
        {
            // A menu line reads "  N. caption", so waiting for ". caption" makes sure the menu has
            // been printed before its number is looked up.
            WaitFor(". " + caption);
            Send(MenuNumber(Output, caption).ToString());
        }

        /// <summary>
        /// The number of the button of that caption in the menu last printed to the output.
        /// </summary>
        public static int MenuNumber(string output, string caption)
        {
            // Only lines of two spaces, a number, ". " and the exact caption match, and Last takes
            // the newest menu. For example, "  3. Settings" gives 3. If no line matches, Last
            // throws.
            return int.Parse(Regex.Matches(output, @"^  (\d+)\. (.*?)\r?$", RegexOptions.Multiline).Cast<Match>()
                .Last(x => x.Groups[2].Value == caption).Groups[1].Value);
        }

        public void Dispose()
        {
            try
            {
                // Closing stdin leaves the host with no more commands; if it has not exited after
                // 15 seconds it is killed.
                Front.StandardInput.Close();
                if (!Front.WaitForExit(15000))
                {
                    Front.Kill();
                }
            }
            finally
            {
                // Inside finally, so the vendor is killed even when stopping the host throws.
                _vendor.Kill();
            }
        }
    }
}
