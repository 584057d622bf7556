using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Data.DTOs
{
	/// <summary>
	/// Правило версии утилиты обновления
	/// </summary>
	public class UpdaterRuleInfo
	{
		public bool Depricated { get; set; }

		[JsonConverter(typeof(VersionConverter))]
		public Version MinMainPluginVersion { get; set; }

		/// <summary>
		/// Null - без ограничения сверху
		/// </summary>
		[JsonConverter(typeof(VersionConverter))]
		public Version MaxMainPluginVersion { get; set; }

		public bool IsPreview { get; set; }
	}
}
