using Data.Abstractions;
using Data.Enums;

namespace Get.Front.SamplePlugin.Abstractions
{
	/// <summary>
	/// Сервис контроля экземпляра консольной утилиты обновления 
	/// Закрытие экземпляра консольной программы принудительно
	/// Запуск экземпляра консольной программы
	/// </summary>
	/// <remarks>
	/// Public in <see cref="ConsoleAppHandler"/>
	/// </remarks>	
	public interface IConsoleAppHandler
	{
		/// <summary>
		/// Запуск экземпляра консольной утилиты обновления
		/// </summary>
		/// <typeparam name="T">Тип данных возвращаемых процессом экземпляра консольной утилиты обновления</typeparam>
		/// <param name="method">Метод</param>
		/// <param name="obj">Объект для отправки на вход консольной утилиты экземпляра</param>
		/// <returns></returns>
		T LaunchConsoleAppUpdater<T>(ConsoleAppMethod method, IConsoleAppMessageData obj = null) where T : IConsoleAppMessageData;
	}
}
