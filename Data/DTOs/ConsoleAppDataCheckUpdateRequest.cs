/*
 * Carries what the update utility works from: the caller's culture, whether previews are allowed,
 * the running versions of the updater, main plugin, instance and host, the SDK versions supported,
 * the download addresses, tags and the local folder. It travels as the Data of a one-line JSON
 * message, with Version values written as dotted strings.
 */
using Data.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Data.DTOs
{
	/// <summary>
	/// Запрос проверки и загрузки обновлений
	/// </summary>
	public class ConsoleAppDataCheckUpdateRequest : IConsoleAppMessageData
	{
		public CultureInfo Culture { get; set; }

		public bool AllowPreview { get; set; }

		public string CurrentSdkVersion { get; set; }

		[JsonConverter(typeof(VersionConverter))]
		public Version IikoFrontVersion { get; set; }

		[JsonConverter(typeof(VersionConverter))]
		public Version InstancePluginVersion { get; set; }

		/// <summary>
		/// Папка плагина: правила, архивы и экземпляры
		/// </summary>
		public string LocalPath { get; set; }

		[JsonConverter(typeof(VersionConverter))]
		public Version MainPluginVersion { get; set; }

		public string UpdaterPathUrl { get; set; }

		[JsonConverter(typeof(VersionConverter))]
		public Version UpdaterPluginVersion { get; set; }

		public string PluginName { get; set; }

		public string PluginPathUrl { get; set; }

		public List<string> SupportedSdkVersions { get; set; }

		public Guid? TerminalId { get; set; }

		public List<string> Tag { get; set; }

		public bool UseTerminalId { get; set; }
	}
}
