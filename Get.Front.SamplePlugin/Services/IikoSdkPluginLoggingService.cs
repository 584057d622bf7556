/*
 * Forwards every message to the static log of the host SDK. The Format overloads build the text
 * with string.Format under the current culture and then go through Info, Warn or Error. A bad
 * format string therefore throws FormatException before anything is logged.
 */
using Get.Front.SamplePlugin.Abstractions;
using Resto.Front.Api;
using System;

namespace Get.Front.SamplePlugin.Services
{
    /// <summary>
    /// Logger of the plugin: writes through the iikoFront SDK log <see cref="PluginContext.Log"/>.
    /// </summary>
    internal class IikoSdkPluginLoggingService : IPluginLogger
    {
        public void Info(string message) => PluginContext.Log.Info(message);

        public void Warn(string message) => PluginContext.Log.Warn(message);

        public void Error(string message) => PluginContext.Log.Error(message);

        /// <summary>
        /// An exception on its own is logged as its ToString text, which includes its type, message
        /// and stack trace.
        /// </summary>
        public void Error(Exception exception) => PluginContext.Log.Error($"{exception}");

        public void Error(string message, Exception exception) => PluginContext.Log.Error(message, exception);

        /// <summary>
        /// E.g. InfoFormat("Order {0} closed", 5) logs "Order 5 closed".
        /// </summary>
        public void InfoFormat(string format, object arg) => Info(string.Format(format, arg));

        public void InfoFormat(string format, object arg0, object arg1) => Info(string.Format(format, arg0, arg1));

        public void InfoFormat(string format, object arg0, object arg1, object arg2) => Info(string.Format(format, arg0, arg1, arg2));

        /// <summary>
        /// Calls with more than three arguments land here. A lone null argument also binds here as
        /// a null array, and string.Format then throws ArgumentNullException.
        /// </summary>
        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));

        public void WarnFormat(string format, object arg) => Warn(string.Format(format, arg));

        public void WarnFormat(string format, object arg0, object arg1) => Warn(string.Format(format, arg0, arg1));

        public void WarnFormat(string format, object arg0, object arg1, object arg2) => Warn(string.Format(format, arg0, arg1, arg2));

        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));

        public void ErrorFormat(string format, object arg) => Error(string.Format(format, arg));

        public void ErrorFormat(string format, object arg0, object arg1) => Error(string.Format(format, arg0, arg1));

        public void ErrorFormat(string format, object arg0, object arg1, object arg2) => Error(string.Format(format, arg0, arg1, arg2));

        public void ErrorFormat(string format, params object[] args) => Error(string.Format(format, args));
    }
}
