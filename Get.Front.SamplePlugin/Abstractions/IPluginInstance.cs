using System;

namespace Get.Front.SamplePlugin.Abstractions
{
	/// <summary>
	/// Сервис контроля экземпляра плагина
	/// Старт и остановка экземпляра плагина
	/// Экземпляр плагина, иницилизация экземпляра плагина, остановка экземпляра плагина, уничтожение экземпляра плагина
	/// </summary>
	public interface IPluginInstance : IDisposable
	{
		/// <summary>
		/// Имя плагина
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Путь до экземпляра плагина
		/// </summary>
		string InstancePath { get; }

		/// <summary>
		/// Полное имя плагина с версией
		/// </summary>
		string FullName { get; }

		/// <summary>
		/// Версия экземпляра плагина, загруженного в сессии iikoFront
		/// </summary>
		string Version { get; }

		/// <summary>
		/// Св-во инициализации экземпляра плагина
		/// </summary>
		bool IsInitialized { get; }

		/// <summary>
		/// Инициализация экземпляра плагина
		/// </summary>
		/// <exception cref="RepositoryExternalServiceClientException">Проверь метод "GetDatafromJsonFile". Не получилось загрузить файл классов плагина</exception>
		/// <exception cref="PluginLoadAssemblyException">Проверь метод "LoadAssemblyFile". Не получилось загрузить файл классов плагина</exception>
		/// <exception cref="PluginInitException">Проверь метод "Init". Плагин "{0}" не смог инициализироваться по соображениям обратной совместимости</exception>
		void Init();

		/// <summary>
		/// Запуск экземпляра плагина
		/// </summary>
		void Execute();

		/// <summary>
		/// Обновление конфигурации экземпляра плагина
		/// </summary>
		/// <exception cref="PluginUpdateConfigException">Конфигурация сломана и плагин заново инициализируется</exception>
		void UpdateConfig(string newConfig);

		/// <summary>
		/// Обработчик ексепшенов из main thread
		/// </summary>
		/// <param name="sender">Источник</param>
		/// <param name="e">Аргументы ексепшена</param>
		void OnUnhandledException(object sender, UnhandledExceptionEventArgs e);
	}
}
