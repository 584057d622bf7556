/*
 * Talks to the update repository and the licence service over one HttpClient, which lives as long
 * as the instance and is released by Dispose. Rules are read as JSON with a local file as
 * fallback, archives are saved to disk and optionally unpacked, and the licence request is posted
 * as JSON. Each method catches its own failures, logs them and returns a fallback value instead of
 * throwing.
 */
using Data.Abstractions;
using Data.DTOs;
using Data.Helpers;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Data.ExternalServiceClients
{
	/// <summary>
	/// Клиент репозитория обновлений и сервиса лицензий по HTTP
	/// </summary>
	public class RepositoryExternalServiceClient : IExternalServiceClient
	{
		private readonly ILoggerService _logger;
		private readonly HttpClient _client = new HttpClient();

		public RepositoryExternalServiceClient(ILoggerService logger)
		{
			_logger = logger;
		}

		public async Task<T> GetJson<T>(string url, string localFileFullName)
		{
			try
			{
				var json = await _client.GetStringAsync(url);
				// Parsing comes before saving, so a download that is not valid JSON for T throws
				// here and leaves the previous local copy untouched.
				var result = JsonConvert.DeserializeObject<T>(json);
				// If writing the copy fails, that also lands in the catch, so the method then
				// returns the value re-read from the older local file.
				File.WriteAllText(localFileFullName, json);
				return result;
			}
			catch (Exception e)
			{
				_logger.Warn($"Cannot get '{url}': {e.Message}. Using the local copy '{localFileFullName}'");
			}

			try
			{
				// With no local file the result is default, which is null for reference types, and
				// only the warning above is logged.
				return File.Exists(localFileFullName) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(localFileFullName)) : default;
			}
			catch (Exception e)
			{
				_logger.Error($"Cannot read '{localFileFullName}'", e);
				return default;
			}
		}

		public async Task<bool> TryGetZipFile(string url, string fileName, string downloadPath, string extractPath)
		{
			try
			{
				var zipFileName = Path.Combine(downloadPath, fileName);
				using (var response = await _client.GetAsync($"{url}/{fileName}"))
				{
					// A non-success status throws here, before the download folder is created or
					// any file is written, so the method returns false.
					response.EnsureSuccessStatusCode();
					Directory.CreateDirectory(downloadPath);
					File.WriteAllBytes(zipFileName, await response.Content.ReadAsByteArrayAsync());
				}

				if (extractPath != null)
				{
					Directory.CreateDirectory(extractPath);
					ZipFileHalper.ExtractToDirectory(zipFileName, extractPath, true);
				}

				_logger.Info($"'{fileName}' downloaded to '{downloadPath}'{(extractPath != null ? $" and extracted to '{extractPath}'" : "")}");
				return true;
			}
			catch (Exception e)
			{
				_logger.Error($"Cannot get '{url}/{fileName}'", e);
				return false;
			}
		}

		public async Task<(HttpStatusCode, LicenseResponse)> TryCheckLicense(string url, LicenseRequest request)
		{
			try
			{
				var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
				using var response = await _client.PostAsync(url, content);
				var body = await response.Content.ReadAsStringAsync();
				LicenseResponse licenseResponse = null;
				try
				{
					licenseResponse = JsonConvert.DeserializeObject<LicenseResponse>(body);
				}
				catch (JsonException)
				{
					_logger.Warn($"License response is not JSON: '{body}'");
				}

				// The status is returned whatever it is, with a null response when the body did
				// not parse, so the caller must check both.
				return (response.StatusCode, licenseResponse);
			}
			catch (Exception e)
			{
				_logger.Error($"Cannot check license at '{url}'", e);
				// ServiceUnavailable is returned for any failure to reach the service at all, such
				// as a connection error, because no real status exists then.
				return (HttpStatusCode.ServiceUnavailable, null);
			}
		}

		public void Dispose()
		{
			_client.Dispose();
		}
	}
}
