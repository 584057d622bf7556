using Data.DTOs;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Data.Abstractions
{
	/// <summary>
	/// Клиент внешнего сервиса: правила, архивы обновлений и проверка лицензии
	/// </summary>
	public interface IExternalServiceClient : IDisposable
	{
		/// <summary>
		/// Загрузка JSON с сохранением локальной копии; при ошибке загрузки используется локальная копия
		/// </summary>
		/// <returns>Объект или null, если не удалось получить ни файл, ни локальную копию</returns>
		Task<T> GetJson<T>(string url, string localFileFullName);

		/// <summary>
		/// Загрузка архива "{url}/{fileName}" в downloadPath и распаковка в extractPath с перезаписью (без распаковки, если extractPath - null)
		/// </summary>
		/// <returns>True - архив загружен и распакован</returns>
		Task<bool> TryGetZipFile(string url, string fileName, string downloadPath, string extractPath);

		/// <summary>
		/// Проверка лицензии
		/// </summary>
		/// <returns>Код ответа и ответ сервиса лицензий</returns>
		Task<(HttpStatusCode, LicenseResponse)> TryCheckLicense(string url, LicenseRequest request);
	}
}
