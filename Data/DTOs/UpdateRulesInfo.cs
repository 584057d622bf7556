using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Data.DTOs
{
	/// <summary>
	/// Правила обновления (rules.json); версии записываются как "1.2.3.4"
	/// </summary>
	public class UpdateRulesInfo
	{
		/// <summary>
		/// Версии утилиты обновления
		/// </summary>
		public Dictionary<Version, UpdaterRuleInfo> Updater { get; set; } = new Dictionary<Version, UpdaterRuleInfo>();

		/// <summary>
		/// Версии экземпляра плагина
		/// </summary>
		public Dictionary<Version, InstanceRuleInfo> Instance { get; set; } = new Dictionary<Version, InstanceRuleInfo>();

		/// <summary>
		/// Версии основного плагина
		/// </summary>
		[JsonProperty(ItemConverterType = typeof(VersionConverter))]
		public List<Version> MainPlugin { get; set; } = new List<Version>();

		/// <summary>
		/// Адрес проверки лицензии
		/// </summary>
		public string LicenseServiceUrl { get; set; }
	}
}
