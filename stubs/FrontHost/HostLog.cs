// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api;
using System;
using System.IO;

namespace FrontHost
{
    /// <summary>
    /// The plugin's log file, CashServer/Logs/plugin-&lt;plugin folder&gt;.log; it starts with the API version served.
    /// </summary>
    public class HostLog : ILog
    {
        private readonly string _fileName;

        public HostLog(string fileName)
        {
            _fileName = fileName;
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            Write("INFO", "Initialized as V8 plugin");
        }

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        public void Error(string message, Exception exception) => Write("ERROR", $"{message}{Environment.NewLine}{exception}");

        private void Write(string level, string message)
        {
            lock (this)
            {
                File.AppendAllText(_fileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff} {level,-5} {message}{Environment.NewLine}");
            }
        }
    }
}
