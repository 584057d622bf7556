/*
 * Wraps ILog so messages carry a "[source] - " prefix and exceptions are logged either in full or
 * as their message alone, depending on the FullLog setting. That setting is read from
 * ConfigHandler.ConfigManager, so the Error overloads expect ConfigHandler.Initialize to have run.
 */
using Resto.Front.Api;
using System;
using PluginInstance.Helpers;

namespace PluginInstance.Extensions
{
    /// <summary>
    /// Предоставляет методы-расширения для печати в лог, в том числе и в режиме отладки.
    /// </summary>
    internal static class LogExtension
    {
        internal static void Info(this ILog log, string source, string message)
        {
            log.Info($"[{source}] - {message}");
        }

        internal static void Error(this ILog log, Exception ex, string message = "")
        {
            if (!string.IsNullOrEmpty(message))
            {
                log.Error(message);
            }

            // An AggregateException is unwrapped one level, so each inner exception gets its own
            // log entry.
            if (ex is AggregateException aex)
            {
                foreach (var e in aex.InnerExceptions)
                {
                    PrintError(log, e);
                }
            }
            else
            {
                PrintError(log, ex);
            }
        }

        private static void PrintError(ILog log, Exception ex)
        {
            if (PluginSettingsHelper.FullLog)
            {
                log.Error($"{ex}");
                return;
            }

            // With FullLog off only the message is written; a null exception yields an empty
            // entry.
            log.Error($"{ex?.Message}");
        }

        internal static void Error(this ILog log, Exception ex, string source, string message = "")
        {
            if (!string.IsNullOrEmpty(message))
            {
                log.Error($"[{source}] - {message}");
            }

            // Unlike the overload above, this one does not unwrap AggregateException.
            log.Error($"{(PluginSettingsHelper.FullLog ? $"[{source}] - {ex}" : $"[{source}] - {ex?.Message}")}");
        }
    }
}
