using Data.Abstractions;

namespace Data.DTOs
{
	/// <summary>
	/// Ответ об успешности операции
	/// </summary>
	public class ConsoleAppDataSuccesResponse : IConsoleAppMessageData
	{
		public bool Success { get; set; }
	}
}
