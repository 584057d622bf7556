/*
 * Holds the plugin settings read from a JSON file with Newtonsoft.Json, each property bound to the
 * camelCase key in its attribute. SettingsHelper.CheckAndOverrideSettings copies only values that
 * are present. Null strings, null booleans and empty lists leave the built-in defaults in place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Front.SamplePlugin.Dtos
{
	public class Settings
	{
		[JsonProperty("mainPluginName")]
		public string MainPluginName { get; set; }

		[JsonProperty("localPath")]
		public string LocalPath { get; set; }

		[JsonProperty("rulesUrl")]
		public string RulesUrl { get; set; }

		[JsonProperty("pluginPathUrl")]
		public string PluginPathUrl { get; set; }

		[JsonProperty("updaterFullName")]
		public string UpdaterFullName { get; set; }

		[JsonProperty("updaterPathUrl")]
		public string UpdaterPathUrl { get; set; }

		/// <summary>
		/// Kept as text and read with TimeSpan.TryParse, so "02:00:00" gives two hours and an
		/// unparsable value keeps the one-hour default.
		/// </summary>
		[JsonProperty("updatePeriodTime")]
		public string UpdatePeriodTime { get; set; }

		[JsonProperty("allowPreview")]
		public bool? AllowPreview { get; set; }

		[JsonProperty("isNeedForceUpdate")]
		public bool? IsNeedForceUpdate { get; set; }

		/// <summary>
		/// The key must match existing settings files character for character, or the value is
		/// silently ignored.
		/// </summary>
		[JsonProperty("updateWhenCafeSassionClosed")]
		public bool? UpdateWhenCafeSassionClosed { get; set; }

		[JsonProperty("updateInTime")]
		public string UpdateInTime { get; set; }

		[JsonProperty("additionalInfo")]
		public Dictionary<string, object> AdditionalInfo { get; set; }

		[JsonProperty("partnersUrl")]
		public string PartnersUrl { get; set; }

		[JsonProperty("checkLicenseUrl")]
		public string CheckLicenseUrl { get; set; }

		/// <summary>
		/// Matched against UpdaterType enum names such as "Stub", "Repository" or "Server". An
		/// unknown name keeps the current type.
		/// </summary>
		[JsonProperty("updaterType")]
		public string UpdaterType { get; set; }

		[JsonProperty("tag")]
		public List<string> Tag { get; set; }

		[JsonProperty("useTerminalId")]
		public bool? UseTerminalId { get; set; }

		[JsonProperty("usersAssociations")]
		public List<Guid> UsersAssotiations { get; set; }
	}
}
