namespace Data.DTOs
{
	/// <summary>
	/// Ответ сервиса лицензий
	/// </summary>
	public class LicenseResponse
	{
		public LicenseResponseData Data { get; set; }
	}
}
