namespace Data.Enums
{
	/// <summary>
	/// Метод консольной утилиты обновления
	/// </summary>
	public enum ConsoleAppMethod
	{
		CheckAndUpdate,
		UpdateMainPluginFromSettings
	}
}
