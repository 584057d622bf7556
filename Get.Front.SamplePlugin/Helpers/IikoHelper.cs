using Get.Front.SamplePlugin.Abstractions;
using HtmlAgilityPack;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Get.Front.SamplePlugin.Helpers
{
	internal static class IikoHelper
	{
		/// <summary>
		/// Resolved during static initialisation, so DependencyInjectionHelper.Initialize must have
		/// run before IikoHelper is first touched, or the type initialiser throws.
		/// </summary>
		private static readonly IPluginLogger _logger = DependencyInjectionHelper.GetService<IPluginLogger>();
		private static readonly string _pluginPathName = Path.GetFileName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));	

		private static string _pluginLogFullName;
		private static string _cashServerLogFullName;
		private static string _iikoFrontConfigFileName;

		/// <summary>
		/// Also read from the SDK at type initialisation, so PluginContext must already be
		/// available.
		/// </summary>
		private static readonly IReadOnlyList<string> _supportedSdkVersions = PluginContext.Integration.GetSupportedApiVersions(withoutDefaultVersion: true);

		private static Guid _restaurantId;
		/// <summary>
		/// Id ресторана
		/// </summary>
		public static Guid RestaurantId => _restaurantId;

		private static string _restaurantName;
		/// <summary>
		/// Название ресторана
		/// </summary>
		public static string RestaurantName => _restaurantName;

		private static string _departmentCode;
		/// <summary>
		/// Код заведения
		/// </summary>
		public static string DepartmentCode => _departmentCode;

		private static string _legalName;
		/// <summary>
		/// Юрлицо (название компании)
		/// </summary>
		public static string LegalName => _legalName;

		private static string _currency;
		/// <summary>
		/// Используемая валюта ресторана
		/// </summary>
		public static string Currency => _currency;

		private static string _companyName;
		/// <summary>
		/// Название компании (HQ)
		/// </summary>
		public static string CompanyName => _companyName;

		private static int? _crmId;
		/// <summary>
		/// Внутренний crm id ресторана
		/// </summary>
		public static int? CrmId => _crmId;

		private static string _iikoUid;
		/// <summary>
		/// Код системы iiko
		/// </summary>
		public static string IikoUid => _iikoUid;

		private static Guid _groupId;
		/// <summary>
		/// Id группы
		/// </summary>
		public static Guid GroupId => _groupId;

		private static string _groupName;
		/// <summary>
		/// Название группы
		/// </summary>
		public static string GroupName => _groupName;

		private static string _groupServiceMode;
		/// <summary>
		/// Тип обслуживания группы (каф / дост / вынос)
		/// </summary>
		public static string GroupServiceMode => _groupServiceMode;

		private static Guid _terminalId;
		/// <summary>
		/// Id терминала
		/// </summary>
		public static Guid TerminalId => _terminalId;

		private static string _terminalName;
		/// <summary>
		/// Название терминала
		/// </summary>
		public static string TerminalName => _terminalName;

		private static bool _isMainTerminal;
		/// <summary>
		/// Главный ли терминал
		/// </summary>
		public static bool IsMainTerminal => _isMainTerminal;

		private static string _cultureName;
		/// <summary>
		/// Имя языка терминала s
		/// </summary>
		public static string CultureName => _cultureName;

		private static CultureInfo _culture;
		/// <summary>
		/// <see cref="CultureInfo"/> терминала 
		/// </summary>
		public static CultureInfo Culture => _culture;

		private static Version _iikoVersion;
		/// <summary>
		/// Версия iikoFront (Из меты в "public string GetApplicationVersion()")
		/// </summary>
		public static Version IikoVersion
		{
			get
			{
				if (_iikoVersion is null)
				{
					throw new NullReferenceException($"You must first call the {nameof(SetProps)} method");
				}
				return _iikoVersion;
			}
		}

		private static string _currentSdkVersion;
		/// <summary>
		/// Используемая версия SDK
		/// </summary>
		public static string CurrentSdkVersion
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_currentSdkVersion))
				{
					throw new NullReferenceException($"You must first call the {nameof(SetProps)} method");
				}
				return _currentSdkVersion;
			}
		}

		/// <summary>
		/// Поддеживаемая версия SDK
		/// </summary>
		public static IReadOnlyList<string> SupportedSdkVersion => _supportedSdkVersions;

		private static string _hwid;
		/// <summary>
		/// LicenseClient HardwareProfile
		/// </summary>
		public static string Hwid => _hwid;

		private static string _dealerName;
		/// <summary>
		/// Название дилера партнера
		/// </summary>
		public static string DealerName => _dealerName;

		private static int _frontProcessId;
		/// iikoFront ProcessId
		public static int FrontProcessId => _frontProcessId;

		private static string _iikoServerUrl;
		/// <summary>
		/// Адрес iikoServer
		/// </summary>
		public static string IikoServerUrl => _iikoServerUrl;		

		/// <summary>
		/// The order matters. SetPropsFromSdk builds the log and config paths and the crm id that
		/// the later steps read, and the dealer lookup needs the hwid found in the log.
		/// </summary>
		public static async Task SetProps()
		{
			SetPropsFromSdk();

			SetVersionsFromLogFile();

			SetHwidFromLogFile();

			await SetDealerName();
			TrySetIikoServerUrl();
		}

		private static void SetPropsFromSdk()
		{
			IRestaurant restaurant = PluginContext.Operations.GetHostRestaurant();
			ITerminalsGroup terminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();
			ITerminal terminal = PluginContext.Operations.GetHostTerminal();
			IHostTerminalSettings terminalSettings = PluginContext.Operations.GetHostTerminalSettings();

			// Cuts the data path to end at "CashServer\" so that the log and config paths below
			// can be appended directly.
			string cashServerDir = TrimPath(PluginContext.Integration.GetDataStorageDirectoryPath(), "CashServer"); //строка вида "d:\iikoRMS\Front.Net\CashServer\"

			_pluginLogFullName = $"{cashServerDir}Logs/plugin-{_pluginPathName}.log";
			_cashServerLogFullName = $"{cashServerDir}Logs/cash-server.log";
			_iikoFrontConfigFileName = $"{cashServerDir}config.xml";

			_restaurantId = restaurant.DepartmentId;
			_restaurantName = restaurant.Name;

			_groupId = terminalsGroup.Id;
			_groupName = terminalsGroup.Name;
			_groupServiceMode = terminalsGroup.ServiceMode.ToString();

			_terminalId = terminal.Id;
			_terminalName = terminal.Name;

			_isMainTerminal = terminalSettings.IsMainTerminal;

			_cultureName = terminalSettings.UICulture.Name;
			_crmId = restaurant.CrmId;
			_legalName = restaurant.LegalName;
			_currency = restaurant.Currency.ShortName;
			_companyName = restaurant.CompanyName;

			_iikoUid = restaurant.IikoUid;
			_departmentCode = restaurant.DepartmentCode;
			// Throws if the application version is not in a Version format, which leaves every
			// later property unset.
			_iikoVersion = Version.Parse(PluginContext.Integration.GetApplicationVersion());

			_culture = terminalSettings.UICulture;
		}

		/// <summary>
		/// Установка Hwid
		/// </summary>
		private static void SetHwidFromLogFile()
		{
			try
			{
				// Runs only once; a hwid found earlier is kept.
				if (!string.IsNullOrWhiteSpace(_hwid))
				{
					return;
				}

				if (_crmId is null)
				{
					_logger.Warn("Cannot get HWID - crm id is null");
					return;
				}

				using (FileStream fs = new FileStream(_cashServerLogFullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					string currentLine = null;

					// Scans the log backwards one byte at a time so the newest matching entries
					// are found without reading the whole file.
					fs.Seek(0, SeekOrigin.End);
					long position = fs.Length;
					long lineEnd = fs.Length;
					while (position > 0)
					{
						// двигаемся по файлу назад в поисках перехода на новую строку
						fs.Seek(--position, SeekOrigin.Begin);

						bool isNewLine = fs.ReadByte() == '\n';
						if (isNewLine || position == 0)
						{
							// The line tested is the one that starts after the newline just found
							// (or the first line of the file), newest first.
							long lineStart = isNewLine ? position + 1 : 0;
							byte[] lineBytes = new byte[lineEnd - lineStart];
							fs.Seek(lineStart, SeekOrigin.Begin);
							fs.Read(lineBytes, 0, lineBytes.Length);
							currentLine = Encoding.UTF8.GetString(lineBytes);
							lineEnd = position;

							var hwidRegex = new Regex(@"[$]\d+[.]\d+[$](\w{40})");
							var hwidMatch = string.IsNullOrEmpty(currentLine) && string.IsNullOrWhiteSpace(currentLine) ? null : hwidRegex.Match(currentLine);
							// Only the first match is kept: the 40-character hwid captured by the
							// group, without the "$n.n$" prefix.
							_hwid = hwidMatch != null && hwidMatch.Success && string.IsNullOrEmpty(_hwid) ? hwidMatch.Groups[1].Value : _hwid;

							var processIdRegex = new Regex(@"ParentProcessId=\d+");
							var processIdMatch = string.IsNullOrEmpty(currentLine) && string.IsNullOrWhiteSpace(currentLine) ? null : processIdRegex.Match(currentLine);
							_frontProcessId = processIdMatch != null && processIdMatch.Success && _frontProcessId == 0 ? int.Parse(processIdMatch.Value.Replace("ParentProcessId=", string.Empty)) : _frontProcessId;

							// Stops as soon as both values are found; otherwise it runs to the
							// start of the file.
							if (!string.IsNullOrEmpty(_hwid) && _frontProcessId > 0)
							{
								break;
							}
						}
					}

					_logger.Info($@"iikoFront process id: {(_frontProcessId == 0 ? "Not Found" : (object)_frontProcessId)}");
					_logger.Info(@"HwId: """ + (string.IsNullOrEmpty(_hwid) ? "Not Found" : _hwid) + @"""");
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		/// <summary>
		/// Установка SDK Version и iikoFront Version
		/// Считываю лог файл с конца
		/// </summary>
		private static void SetVersionsFromLogFile()
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(_currentSdkVersion))
				{
					return;
				}

				// Reads 1 KB chunks from the end and prepends each one, so the text searched keeps
				// growing towards the start of the file.
				const int bufferSize = 1024;

				using (FileStream fs = new FileStream(_pluginLogFullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					fs.Seek(0, SeekOrigin.End);

					byte[] buffer = new byte[bufferSize];
					long remainingBytes = fs.Length;
					StringBuilder lines = new StringBuilder();

					while (remainingBytes > 0)
					{
						long bytesToRead = Math.Min(buffer.Length, remainingBytes);
						remainingBytes -= bytesToRead;

						fs.Seek(remainingBytes, SeekOrigin.Begin);
						fs.Read(buffer, 0, (int)bytesToRead);

						// A multi-byte UTF-8 character split across a chunk boundary decodes
						// incorrectly; the regex is ASCII, so matches are unaffected.
						string chunk = Encoding.UTF8.GetString(buffer, 0, (int)bytesToRead);
						lines.Insert(0, chunk);

						string text = lines.ToString();
						if (string.IsNullOrWhiteSpace(_currentSdkVersion))
						{
							Regex sdkRegex = new Regex(@"Initialized as (V\d?\w+) plugin");
							MatchCollection sdkMatches = sdkRegex.Matches(text);
							if (sdkMatches.Count > 0)
							{
								// Takes the last match in the text read so far and lowercases it,
								// e.g. "V8" becomes "v8".
								_currentSdkVersion = sdkMatches[sdkMatches.Count - 1].Groups[1].Value.ToLower();
							}
						}

						// _iikoVersion is already set from the SDK, so in practice this returns at
						// the first SDK-version match.
						if (!string.IsNullOrWhiteSpace(_currentSdkVersion) && _iikoVersion != null)
						{
							return;
						}
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		private static async Task SetDealerName()
		{
			string html = await TryGetDealerInfo();
			if (string.IsNullOrWhiteSpace(html))
			{
				_logger.Warn("Cannot set dealer name");
				return;
			}

			_dealerName = TryGetDealerName(html);
		}

		private static async Task<string> TryGetDealerInfo()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(_hwid))
				{
					throw new Exception("Cannot get dealer info - hwid is null");
				}

				// The hwid is sent as the salt parameter together with the crm id; a null crm id
				// gives an empty value.
				var requestUri = $"{SettingsHelper.PartnersUrl}?crmId={_crmId}&salt={_hwid}";
				using (var client = new HttpClient())
				{
					var response = await client.GetAsync(requestUri);
					// The body is read before the status check so that it can be included in the
					// error message.
					var html = await response.Content.ReadAsStringAsync();

					if (!response.IsSuccessStatusCode)
					{
						throw new Exception($"Send request error. Status code '{response.StatusCode}' - {html}");
					}

					return html;
				}
			}

			catch (Exception e)
			{
				_logger.Error(e);
				return string.Empty;
			}
		}

		private static void TrySetIikoServerUrl()
		{
			try
			{
				XDocument xmlDocument = XDocument.Load(_iikoFrontConfigFileName);
				if (xmlDocument is null)
					return;

				XElement serverUrlElement = xmlDocument.Root.Element("serverUrl");
				if (serverUrlElement is null)
				{
					_logger.Error("Failed to get server url - element not found.");
					return;
				}

				// Lowercases the URL and removes the "resto" path at its end only.
				_iikoServerUrl = Regex.Replace(serverUrlElement.Value.ToLower(), "resto/?$", string.Empty);
			}
			catch (Exception e)
			{
				_logger.Error($"Failed to get server url: {e}");
			}
		}

		private static string TryGetDealerName(string html)
		{
			try
			{
				var doc = new HtmlDocument();
				doc.LoadHtml(html);
				// SelectNodes returns null when there are no matches, and the ?? fallback then
				// reports the missing tag; either way the catch returns an empty string.
				return (doc.DocumentNode.SelectNodes("//h1")?.FirstOrDefault()
					?? throw new Exception("Not a single node with the “h1” tag in the html.")
					).InnerText;
			}
			catch (Exception e)
			{
				_logger.Error(e);
				return string.Empty;
			}
		}

		/// <summary>
		/// Обрезает путь, оставляя начало пути до конца папки в которой расположен "folderName", не включая ее имя
		/// </summary>
		/// <param name="path">path - полный путь, включащий/не включающий в себя folderName (Например:d:\iikoRMS\Front.Net\CashServer\Plugins\ для folderName= Plugins, или d:\iikoRMS\Front.Net\CashServer\ для folderName= Plugins)</param>
		/// <param name="folderName">folderName - папка до начала которой требуется обрезать и начиная с которой возвращаться</param>
		/// <returns></returns>
		private static string TrimPath(string path, string folderName)
		{
			// Uses the last occurrence, so a path containing the folder name twice is cut at the
			// later one.
			int index = path.LastIndexOf(folderName);
			if (index == -1)
			{
				return path;
			}

			// Always appends a backslash, even when the path already had one after the folder
			// name.
			return path.Substring(0, index + folderName.Length) + @"\";
		}
	}
}
