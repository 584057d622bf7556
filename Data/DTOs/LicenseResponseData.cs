using Resto.Front.Api.Data.Licensing;

namespace Data.DTOs
{
	/// <summary>
	/// Данные ответа сервиса лицензий
	/// </summary>
	public class LicenseResponseData
	{
		public LicenseType Type { get; set; }
	}
}
