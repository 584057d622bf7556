/*
 * Helpers that give each test a new, uniquely named temporary folder and write a zip holding a
 * single text entry.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Tests
{
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so concurrent tests get separate
            // folders.
            var folder = Path.Combine(Path.GetTempPath(), "sampleplugin-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A zip holding one file of that name and text.
        /// </summary>
        public static void Zip(string zipFileName, string entryName, string text)
        {
            // Create mode makes a new file and throws if it already exists; the writer is disposed
            // before the archive, so the entry text is flushed before the zip is finished.
            using var archive = ZipFile.Open(zipFileName, ZipArchiveMode.Create);
            using var writer = new StreamWriter(archive.CreateEntry(entryName).Open());
            writer.Write(text);
        }
    }
}
