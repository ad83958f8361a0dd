// Stands in for the host framework's NationalInstruments.InstrumentFramework.Converters.FileUtilities: expands
// the keywords a user may put in a file name; numbers a file path that a file already has.
using System;

namespace NationalInstruments.InstrumentFramework.Converters
{
    public static class FileUtilities
    {
        /// <summary>Replaces &lt;date&gt;, &lt;time&gt; and &lt;document&gt; with the date, the time of day and the document name.</summary>
        public static string ConvertFilenameWithKeywords(string filename, DateTime time, string documentName)
        {
            return filename
                .Replace("<date>", time.ToString("yyyy-MM-dd"))
                .Replace("<time>", time.ToString("HH-mm-ss"))
                .Replace("<document>", documentName);
        }

        /// <summary>The path, or when a file has it, the first of "name (2).ext", "name (3).ext", ... that none has.</summary>
        public static string GetUniqueFilePath(string path)
        {
            var directory = System.IO.Path.GetDirectoryName(path);
            var name = System.IO.Path.GetFileNameWithoutExtension(path);
            var extension = System.IO.Path.GetExtension(path);
            for (var count = 2; System.IO.File.Exists(path); count++)
            {
                path = System.IO.Path.Combine(directory, $"{name} ({count}){extension}");
            }
            return path;
        }
    }
}
