using Data;
using Data.Enums;
using Get.Front.SamplePlugin.Dtos;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Get.Front.SamplePlugin.Helpers
{
	/// <summary>
	/// Static settings start from built-in defaults and may be overridden once by a settings.json
	/// file next to the assembly.
	/// </summary>
	public static class SettingsHelper
	{
		public const int LicenseId = 36031418;

		private const string SettingsFileName = "settings.json";

		/// <summary>
		/// Полное имя основного плагина
		/// </summary>
		public static string MainPluginName { get; private set; } = "SamplePlugin";

		/// <summary>
		///  Полный путь к папке загрузки в файловой системе
		/// </summary>
		public static string LocalPath { get; private set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

		/// <summary>
		/// Текущая версия плагина
		/// </summary>
		public static Version MainPluginVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version;

		/// <summary>
		/// Путь загрузки основного плагина
		/// </summary>
		public static string PluginPathUrl { get; private set; } = $"https://repo.vendor.example/Plugins/iiko/{nameof(SamplePlugin)}";

		/// <summary>
		/// Полный путь к файлу настроек
		/// </summary>
		public static string RulesUrl { get; private set; } = $"{PluginPathUrl}/rules.json";

		/// <summary>
		/// Полное имя обновлятора
		/// </summary>	
		public static string UpdaterPathUrl { get; private set; } = "https://repo.vendor.example/Plugins/Updater";

		/// <summary>
		/// Путь перехода со страницы партнеров при добавлении адреса сервера
		/// </summary>
		public static string PartnersUrl { get; private set; } = "https://partners.iiko.ru/service.html";

		/// <summary>
		/// Путь к файлу обновлятора
		/// </summary>
		public static string UpdaterFileFullName { get; private set; } = $@"{LocalPath}/Updater.exe";

		/// <summary>
		/// Terminal.Id <see cref="IEntity.Id"/>
		/// </summary>
		public static Guid TerminalId { get; } = PluginContext.Operations.GetHostTerminal().Id;

		/// <summary>
		/// Использовать ли <see cref="TerminalId"/> для загрузки правил
		/// </summary>
		public static bool UseTerminalId { get; private set; } = false;

		/// <summary>
		/// Тэги для правил плагина
		/// </summary>
		public static List<string> Tag { get; private set; } = new List<string>();

		/// <summary>
		/// Период запуска обновления основного плагина
		/// </summary>
		public static TimeSpan UpdatePeriodTime { get; private set; } = TimeSpan.FromHours(1);

		/// <summary>
		/// Адрес проверки лицензии
		/// </summary>
		public static string CheckLicenseUrl { get; private set; }

		/// <summary>
		/// Необходимо ли перезапускать плагин для обновления экземпляра (с перезаписью пути экземпляра с наибольшей версией-Default) (Менять на true для запуска перезапуска плагина и обновления экземпляра)
		/// Обновление экземпляра <see cref="IPluginInstanceHandler.TryStartInstance()"/>
		/// </summary>
		public static bool IsNeedReboot { get; private set; }

		/// <summary>
		/// Необходимо ли перезапускать плагин для обновления основного плагина (с остановкой экземпляра плагина) (Менять на true для запуска перезапуска плагина и обновления экземпляра)
		/// </summary>
		public static bool IsNeedUpdateMainPlugin { get; set; }

		/// <summary>
		/// Необходимо ли перезапускать плагин для обновления экземпляра плагина
		/// С истекшей версией
		/// </summary>
		/// <returns></returns>
		public static bool IsNeedUpdateInstance { get; set; }

		/// <summary>
		/// Обновлять ли экземпляр плагина вне зависимости от истечения срока действия текущего экземпляра?
		/// </summary>
		/// <returns></returns>
		public static bool IsNeedForceUpdate { get; private set; }

		/// <summary>
		/// Запускать ли обновление экземпляра плагина по закрытию кафе-сесии?
		/// </summary>
		/// <returns></returns>
		public static bool UpdateWhenCafeSassionClosed { get; private set; }

		/// <summary>
		/// Время запуска обновления экземпляра плагина
		/// </summary>
		/// <returns></returns>
		public static DateTime? UpdateInTime { get; private set; }

		/// <summary>
		/// автоматические обновления или только по команде?
		/// </summary>
		public static UpdaterType UpdaterType { get; private set; } = UpdaterType.Repository;

		/// <summary>
		/// Показывать ли бета версии?
		/// </summary>
		public static bool AllowPreview { get; private set; } = false;

		/// <summary>
		/// Ассоциации пользователей | объектов ПО | правил
		/// </summary>
		public static List<Guid> UsersAssotiations { get; set; }

		/// <summary>
		/// Дополнительые поля в настройках плагина
		/// </summary>
		public static Dictionary<string, object> AdditionalInfo { get; private set; }

		/// <summary>
		/// Метод проверки на наличие настроек в локальной папке. Если есть - проверка есть ли там какие-то нужные значения, не важно с каким регистров.Если значение есть - перезаписывается, если нет - остается прежним
		/// </summary>
		/// <returns></returns>
		public static void CheckAndOverrideSettings()
		{
			// The file is always looked up in the default LocalPath, since LocalPath is overridden
			// only after it is read.
			var settingsFileFullName = $@"{LocalPath}/{SettingsFileName}";

			if (!File.Exists(settingsFileFullName))
			{
				return;
			}

			// Malformed JSON throws from here to the caller; no setting is changed in that case.
			Settings settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(settingsFileFullName));
			if (settings is null)
			{
				return;
			}

			// Enum.TryParse here is case-sensitive; an unknown name keeps Repository.
			UpdaterType = !string.IsNullOrWhiteSpace(settings.UpdaterType) && Enum.TryParse<UpdaterType>(settings.UpdaterType, out var updaterType) ? updaterType : UpdaterType;
			MainPluginName = !string.IsNullOrWhiteSpace(settings.MainPluginName) ? settings.MainPluginName : MainPluginName;
			LocalPath = !string.IsNullOrWhiteSpace(settings.LocalPath) ? settings.LocalPath : LocalPath;
			UseTerminalId = settings.UseTerminalId ?? UseTerminalId;
			Tag = settings.Tag != null && settings.Tag.Any() ? settings.Tag : Tag;
			RulesUrl = !string.IsNullOrWhiteSpace(settings.RulesUrl) ? settings.RulesUrl : RulesUrl;
			PluginPathUrl = !string.IsNullOrWhiteSpace(settings.PluginPathUrl) ? settings.PluginPathUrl : PluginPathUrl;
			UpdaterFileFullName = !string.IsNullOrWhiteSpace(settings.UpdaterFullName) ? settings.UpdaterFullName : UpdaterFileFullName;
			UpdaterPathUrl = !string.IsNullOrWhiteSpace(settings.UpdaterPathUrl) ? settings.UpdaterPathUrl : UpdaterPathUrl;
			UpdatePeriodTime = !string.IsNullOrWhiteSpace(settings.UpdatePeriodTime) ? TimeSpan.TryParse(settings.UpdatePeriodTime, out var updatePeriodTime) ? updatePeriodTime : UpdatePeriodTime : UpdatePeriodTime;
			AllowPreview = settings.AllowPreview ?? AllowPreview;
			IsNeedForceUpdate = settings.IsNeedForceUpdate ?? IsNeedForceUpdate;
			UpdateWhenCafeSassionClosed = settings.UpdateWhenCafeSassionClosed ?? UpdateWhenCafeSassionClosed;
			// Parsed with the current culture; an unparsable value keeps the previous value (null
			// by default).
			UpdateInTime = !string.IsNullOrWhiteSpace(settings.UpdateInTime) ? DateTime.TryParse(settings.UpdateInTime, out var updateInTime) ? (DateTime?)updateInTime : UpdateInTime : UpdateInTime;
			CheckLicenseUrl = !string.IsNullOrWhiteSpace(settings.CheckLicenseUrl) ? settings.CheckLicenseUrl : CheckLicenseUrl;
			// Unlike the other values, these two are reset to null when absent or empty instead of
			// keeping their previous value.
			AdditionalInfo = settings.AdditionalInfo != null && settings.AdditionalInfo.Any() ? settings.AdditionalInfo : null;
			PartnersUrl = !string.IsNullOrWhiteSpace(settings.PartnersUrl) ? settings.PartnersUrl : PartnersUrl;
			UsersAssotiations = settings.UsersAssotiations != null && settings.UsersAssotiations.Any() ? settings.UsersAssotiations : null;
		}

		/// <summary>
		/// Метод изменения настройки IsNeedReboot (True - ExecuteAsync будет запускать плагин с обновлением основного плагина или без, False - ExecuteAsync будет запускать экземпляр плагина без перезапуска)
		/// </summary>
		public static void ChangeIsNeedRebootProp()
		{
			// Each call flips the flag, so two calls restore the original state.
			IsNeedReboot = !IsNeedReboot;
		}
	}
}
