namespace Data.Enums
{
	/// <summary>
	/// Тип сервиса обновления
	/// </summary>
	public enum UpdaterType
	{
		Stub,
		Repository,
		Server
	}
}
