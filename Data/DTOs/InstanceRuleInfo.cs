namespace Data.DTOs
{
	/// <summary>
	/// Правило версии экземпляра плагина
	/// </summary>
	public class InstanceRuleInfo
	{
		/// <summary>
		/// Версия SDK, например "V8"
		/// </summary>
		public string SdkVersion { get; set; }
	}
}
