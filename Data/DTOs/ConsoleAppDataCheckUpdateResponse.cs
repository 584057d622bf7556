using Data.Abstractions;

namespace Data.DTOs
{
	/// <summary>
	/// Ответ проверки обновлений: что было загружено
	/// </summary>
	public class ConsoleAppDataCheckUpdateResponse : IConsoleAppMessageData
	{
		public bool Success { get; set; }

		public bool IsNeedUpdateUpdater { get; set; }

		public bool IsNeedUpdateMainPlugin { get; set; }

		public bool IsNeedUpdateInstance { get; set; }
	}
}
