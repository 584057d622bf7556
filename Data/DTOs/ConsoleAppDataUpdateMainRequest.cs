using Data.Abstractions;
using System.Globalization;

namespace Data.DTOs
{
	/// <summary>
	/// Запрос обновления основного плагина из загруженного архива
	/// </summary>
	public class ConsoleAppDataUpdateMainRequest : IConsoleAppMessageData
	{
		public CultureInfo Culture { get; set; }

		public int FrontProcessId { get; set; }

		public string LocalPath { get; set; }

		public string PluginName { get; set; }

		public bool RestartAfterUpdate { get; set; }
	}
}
