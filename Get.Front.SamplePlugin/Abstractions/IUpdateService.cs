using System;
using System.Threading.Tasks;

namespace Get.Front.SamplePlugin.Abstractions
{
	/// <summary>
	///  Сервис обновления плагина <see cref="IPluginInstance"/> 
	///  Загрузка плагина <see cref="IPluginInstance"/>, формирование имени плагина по шаблону, сравнение версий по шаблону имени, запуск обновления ПО iiko
	/// </summary>
	public interface IUpdateService : IDisposable
	{
		/// <summary>
		/// Попытка получения последней версии плагина
		/// </summary>
		/// <returns>True - Успешное получения последней версии</returns>
		Task<bool> TryInit();

		/// <summary>
		/// Загрузка обновлений и частей плагина, если есть необходимые настройки
		/// </summary>
		/// <returns></returns>
		/// <exception cref="PluginInstanceHandlerException">Системные ошибки обновления плагина. Исключено главным потоком</exception>
		Task CheckUpdates();

		/// <summary>
		/// Запуск обновления основного плагина
		/// </summary>
		/// <param name="restartAfterUpdate">Перезапустить iikoFront после обновления</param>
		void StartUpdateMainPlugin(bool restartAfterUpdate);

		/// <summary>
		/// Поддерживает ли текущая версия плагина текущую версию SDK
		/// </summary>
		/// <param name="instancePluginVersion">Версия плагина</param>
		/// <returns>True - Поддерживает, False - не поддерживает</returns>
		bool SupportCurrentSDK(Version instancePluginVersion);

	}
}
