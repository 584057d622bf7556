using Get.Front.SamplePlugin.Services;
using System;
using System.Collections.Generic;

namespace Get.Front.SamplePlugin.Abstractions
{
	/// <summary>
	/// Сервис контроля перезагрузки плагина
	/// Контроль экземпляра плагина, запуск и перезапуск обновления экземпляра плагина
	/// </summary>
	/// <remarks>
	/// Public in <see cref="MefPluginInstanceHandler"/>
	/// </remarks>
	public interface IPluginInstanceHandler : IDisposable
	{
		/// <summary>
		/// Путь до экземпляра плагина с наибольшей версией
		/// </summary>
		string InstancePath { get; set; }

		/// <summary>
		/// Версия запущенного экземпляра с наибольшей версией
		/// </summary>
		Version InstanceVersion { get; set; }

		/// <summary>
		/// Попытка запустить экземпляр плагина с наибольшей версией
		/// </summary>
		/// <returns>True - старт экземпляра прошел успешно</returns>
		/// <exception cref="AggregateException">int - Id плагина; string - Name плагина</exception>
		bool TryStartInstance();

		/// <summary>
		/// Информация о запущенном на текущий момент экземпляре плагина КАССЕТЫ
		/// </summary>
		/// <returns>Информация о запущенном экземпляре</returns>
		KeyValuePair<string, Version>? GetMaxVersionInstanceInfo();

		/// <summary>
		/// Обновление конфигурации экземпляра плагина
		/// </summary>
		/// <returns>True - Обновление конфигурации экземпляра прошло успешно</returns>
		/// <exception cref="PluginUpdateConfigException"><inheritdoc cref="IPluginInstance.UpdateConfig(string)"/></exception>
		void UpdateConfig(string newConfig);
	}

	/// <summary>
	/// Adds format overloads on top of ILoggerService; the one- to three-argument forms avoid
	/// allocating a params array.
	/// </summary>
	internal interface IPluginLogger : Data.Abstractions.ILoggerService
	{
		void InfoFormat(string format, object arg);
		void InfoFormat(string format, object arg0, object arg1);
		void InfoFormat(string format, object arg0, object arg1, object arg2);
		void InfoFormat(string format, params object[] args);

		void WarnFormat(string format, object arg);
		void WarnFormat(string format, object arg0, object arg1);
		void WarnFormat(string format, object arg0, object arg1, object arg2);
		void WarnFormat(string format, params object[] args);

		void ErrorFormat(string format, object arg);
		void ErrorFormat(string format, object arg0, object arg1);
		void ErrorFormat(string format, object arg0, object arg1, object arg2);
		void ErrorFormat(string format, params object[] args);
	}
}
