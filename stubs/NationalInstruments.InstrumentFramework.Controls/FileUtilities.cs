// Stands in for the host framework's NationalInstruments.InstrumentFramework.Converters.FileUtilities: expands
// the keywords a user may put in a file name.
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
    }
}
