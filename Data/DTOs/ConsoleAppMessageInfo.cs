using Data.Abstractions;
using Data.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Data.DTOs
{
	/// <summary>
	/// Сообщение между плагином и консольной утилитой обновления, одна строка JSON
	/// </summary>
	public class ConsoleAppMessageInfo
	{
		public ConsoleAppMessageInfo(ConsoleAppMessageType type, ConsoleAppMethod method, object data)
		{
			Type = type;
			Method = method;
			Data = data;
		}

		/// <summary>
		/// Направление сообщения, записывается именем
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public ConsoleAppMessageType Type { get; set; }

		/// <summary>
		/// Метод, записывается именем
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public ConsoleAppMethod Method { get; set; }

		/// <summary>
		/// Данные <see cref="IConsoleAppMessageData"/>; после чтения - JSON, читается через Deserialize
		/// </summary>
		public object Data { get; set; }
	}
}
