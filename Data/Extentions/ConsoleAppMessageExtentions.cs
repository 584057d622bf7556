using Newtonsoft.Json.Linq;

namespace Data.Extentions
{
	/// <summary>
	/// Чтение данных сообщения консольной утилиты
	/// </summary>
	public static class ConsoleAppMessageExtentions
	{
		/// <summary>
		/// Данные сообщения (JSON после чтения или исходный объект) в тип V
		/// </summary>
		public static V Deserialize<V>(this object data)
		{
			return data is null ? default : JToken.FromObject(data).ToObject<V>();
		}
	}
}
