/*
 * Logging contract at three levels; an error takes a message, an exception or both.
 */
using System;

namespace Data.Abstractions
{
	/// <summary>
	/// Сервис логирования
	/// </summary>
	public interface ILoggerService
	{
		void Info(string message);

		void Warn(string message);

		void Error(string message);

		void Error(Exception exception);

		void Error(string message, Exception exception);
	}
}
