using System;

namespace Data.Extentions
{
	public static class VersionExtentions
	{
		/// <summary>
		/// Версия в виде для имени архива: 1.2.3.4 → 1_2_3_4
		/// </summary>
		public static string TransformVersion(this Version version)
		{
			return version.ToString().Replace('.', '_');
		}
	}
}
