namespace Data.Abstractions
{
	/// <summary>
	/// Данные сообщения, передаваемого между плагином и консольной утилитой обновления
	/// </summary>
	public interface IConsoleAppMessageData
	{
	}
}
