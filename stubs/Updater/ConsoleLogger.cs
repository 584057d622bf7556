// Stand-in for the maker's Updater.exe console program: checks the rules, downloads and applies updates.
using Data.Abstractions;
using System;
using System.Text;

namespace Updater
{
    /// <summary>
    /// Progress lines tagged as the plugin reads them; the *_MESSAGE lines are for the cashier.
    /// </summary>
    public class ConsoleLogger : ILoggerService
    {
        public void Info(string message) => Console.WriteLine("[INFO] " + message);

        public void Warn(string message) => Console.WriteLine("[WARN] " + message);

        public void Error(string message) => Console.WriteLine("[ERROR] " + message);

        public void Error(Exception exception) => Error(exception.Message);

        public void Error(string message, Exception exception) => Error($"{message}: {exception.Message}");

        public void InfoMessage(string message) => Console.WriteLine("[INFO_MESSAGE] " + ToConsoleText(message));

        public void WarnMessage(string message) => Console.WriteLine("[WARN_MESSAGE] " + ToConsoleText(message));

        /// <summary>
        /// A Windows console writes the cashier's text in CP866 and the plugin reads it as code page 1251
        /// before turning it back; the same text is written here.
        /// </summary>
        private static string ToConsoleText(string message)
        {
            return Encoding.GetEncoding(1251).GetString(Encoding.GetEncoding("CP866").GetBytes(message));
        }
    }
}
