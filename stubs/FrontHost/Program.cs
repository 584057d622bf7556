// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace FrontHost
{
    /// <summary>
    /// FrontHost &lt;front folder&gt;: runs the plugin of Plugins/&lt;plugin folder&gt; in a child process
    /// and starts it again when it dies with REBOOT!, as iikoFront does.
    /// </summary>
    public static class Program
    {
        public const int RebootExitCode = 3;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: FrontHost <front folder>");
                return 1;
            }

            var front = Path.GetFullPath(args[0]);
            var pluginFolder = Path.GetFileName(Directory.GetDirectories(Path.Combine(front, "Plugins")).OrderBy(x => x).First());
            if (args.Length > 1 && args[1] == "--child")
            {
                return new Host(front, pluginFolder, Console.Out).Run();
            }

            WriteCashServerLog(front);
            while (true)
            {
                var start = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, $"\"{front}\" --child") { UseShellExecute = false };
                using var child = Process.Start(start);
                child.WaitForExit();
                if (child.ExitCode != RebootExitCode)
                {
                    return child.ExitCode;
                }

                Console.WriteLine("[host] the plugin died with REBOOT!, starting it again");
            }
        }

        /// <summary>
        /// What iikoFront's own log holds and the plugin looks for: its process id and this machine's hardware profile.
        /// </summary>
        private static void WriteCashServerLog(string front)
        {
            var logs = Path.Combine(front, "CashServer", "Logs");
            Directory.CreateDirectory(logs);
            using var sha1 = SHA1.Create();
            var machine = $"{Environment.MachineName}|{Environment.ProcessorCount}|{Environment.OSVersion}";
            var hwid = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(machine)).Select(x => x.ToString("x2")));
            var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff");
            File.AppendAllText(Path.Combine(logs, "cash-server.log"),
                $"{time} INFO  Plugin host started, ParentProcessId={Process.GetCurrentProcess().Id}\n" +
                $"{time} INFO  License client hardware profile: $2.0${hwid}\n");
        }
    }
}
