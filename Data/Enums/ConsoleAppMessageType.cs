namespace Data.Enums
{
	/// <summary>
	/// Направление сообщения: In - в консольную утилиту, Out - ответ утилиты
	/// </summary>
	public enum ConsoleAppMessageType
	{
		In,
		Out
	}
}
