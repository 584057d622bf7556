/*
 * Unpacks zip archives entry by entry and creates folders as needed. It works either on one
 * archive or on each matching archive of a folder in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Data.Helpers
{
	public static class ZipFileHalper
	{
		/// <summary>
		/// Распаковка архивов из sourceDir, имена которых начинаются с одного из префиксов, в destinationDir
		/// </summary>
		public static void ExtractToDirectory(string sourceDir, List<string> namePrefixes, string destinationDir, bool overwrite)
		{
			// Prefixes match the start of the file name, ignoring case. Archives are handled in
			// order of their paths, so with overwrite a later one replaces files of an earlier
			// one, e.g. plugin_1_0.zip is unpacked before plugin_1_1.zip.
			var zips = Directory.GetFiles(sourceDir, "*.zip")
				.Where(x => namePrefixes.Any(p => Path.GetFileName(x).StartsWith(p, StringComparison.OrdinalIgnoreCase)))
				.OrderBy(x => x);

			foreach (var zip in zips)
			{
				ExtractToDirectory(zip, destinationDir, overwrite);
			}
		}

		/// <summary>
		/// Распаковка одного архива в папку
		/// </summary>
		public static void ExtractToDirectory(string zipFileName, string destinationDir, bool overwrite)
		{
			using var archive = ZipFile.OpenRead(zipFileName);
			foreach (var entry in archive.Entries)
			{
				var fileName = Path.Combine(destinationDir, entry.FullName);
				// An entry with an empty Name is a folder entry such as "bin/", so only the folder
				// is made.
				if (string.IsNullOrEmpty(entry.Name))
				{
					Directory.CreateDirectory(fileName);
					continue;
				}

				Directory.CreateDirectory(Path.GetDirectoryName(fileName));
				// With overwrite false, an existing file throws IOException and the remaining
				// entries are not extracted.
				entry.ExtractToFile(fileName, overwrite);
			}
		}
	}
}
