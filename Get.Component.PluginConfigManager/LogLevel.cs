namespace Get.Component.PluginConfigManager
{
    /// <summary>
    /// Level of a <see cref="ConfigManager.LogMessage"/> message.
    /// </summary>
    public enum LogLevel
    {
        Info,
        Error
    }
}
