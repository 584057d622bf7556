using System.Linq;

namespace Data.Helpers
{
	public static class VersionHelper
	{
		/// <summary>
		/// Версия файла в четырехчастный вид, который принимает Version.Parse: "1.2" → "1.2.0.0"
		/// </summary>
		public static string EnsureFullVersionFormat(string version)
		{
			var parts = version.Trim().Split('.').ToList();
			while (parts.Count < 4)
			{
				parts.Add("0");
			}

			return string.Join(".", parts);
		}
	}
}
