/*
 * Supplies names derived from the executing assembly plus the fixed config parameter keys; each
 * property recomputes its value on every access, and ConfigName appends .Config to the assembly
 * name for the settings file.
 */
using System;
using System.IO;
using System.Reflection;

namespace PluginInstance
{
    /// <summary>
    /// Описывает перечень основных данных плагина.
    /// </summary>
    class StaticData
    {
        static internal string InstanceName => Assembly.GetExecutingAssembly().GetName().Name;
        static internal string InstancePath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        static internal string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        static internal string PinParamName => "Pin";
        static internal string FullLogParamName => "FullLog";
        static internal string MainTerminalParamName => "IsMainTerminal";
        static internal string ConfigName => $"{InstanceName}.Config";
    }
}
