// Stands in for the host framework's data capture (NationalInstruments.InstrumentFramework.DataCapture): the writers
// a capture runs (a TDMS file at the path given, or CSV files named by a prefix in a directory), each writing the
// latest acquired samples of each instrument as text, a column per data item under its name, the items an instrument
// offers (the data it records, with its latest samples), and the screenshot of a view as a PNG file.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.DataCapture
{
    public interface IDataItem
    {
        string Name { get; }

        IList<object> Samples { get; }
    }

    /// <summary>Writes the captured data items of instruments.</summary>
    public interface IDataCaptureWorkProvider
    {
        void Write(IInstrument instrument, IEnumerable<IDataItem> items);
    }

    public sealed class DataCapture
    {
        private readonly IList<IDataCaptureWorkProvider> workProviders;

        public DataCapture(IList<IDataCaptureWorkProvider> workProviders)
        {
            this.workProviders = workProviders;
        }

        public System.Threading.Tasks.Task CaptureDataAsync(IEnumerable<IInstrument> instruments)
        {
            foreach (var instrument in instruments)
            {
                var items = new List<IDataItem>();
                instrument.CollectDataForDataCapture(items);
                workProviders.ForEach(p => p.Write(instrument, items));
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public static class DataCaptureUtilities
    {
        public const string CsvFileExtension = ".csv";

        public const string JsonFileExtension = ".json";

        public static IDataCaptureWorkProvider CreateTdmsDataCaptureWorkProvider(ICompositionHost host, string path) => new FileWriter(instrument => path);

        /// <summary>One file per instrument: the prefix, then the instrument's name.</summary>
        public static IDataCaptureWorkProvider CreateCsvDataCaptureWorkProvider(string directory, string prefix) =>
            new FileWriter(instrument => Path.Combine(directory, $"{prefix} {instrument.Memento.Name.CurrentValue}{CsvFileExtension}".Trim()));

        public static DataCapture CreateDataCapture(IScheduledActivityManager scheduledActivityManager, string pathToTdmsFile, string prefixToCsvFilePaths, IList<IDataCaptureWorkProvider> workProviders) =>
            new DataCapture(workProviders);

        /// <summary>Adds an item for each kind of data the instrument records, with the samples it acquired last (none before).</summary>
        public static void CollectDataForDataCapture(this IInstrument instrument, IList<IDataItem> items) =>
            instrument.DataNamesAndTypes.ForEach(d => items.Add(new DataItem(d.Name,
                (instrument as Instrument)?.LatestData.TryGetValue(d.Name, out var data) == true ? SamplesOf(data) : new List<object>())));

        private static IList<object> SamplesOf(object data) => data switch
        {
            AnalogWaveform<double> waveform => waveform.GetRawData().Cast<object>().ToList(),
            IEnumerable values when !(data is string) => values.Cast<object>().ToList(),
            _ => new List<object> { data },
        };

        private sealed class DataItem : IDataItem
        {
            public DataItem(string name, IList<object> samples)
            {
                Name = name;
                Samples = samples;
            }

            public string Name { get; }

            public IList<object> Samples { get; }
        }

        private sealed class FileWriter : IDataCaptureWorkProvider
        {
            private readonly System.Func<IInstrument, string> pathOf;

            public FileWriter(System.Func<IInstrument, string> pathOf)
            {
                this.pathOf = pathOf;
            }

            /// <summary>A line of the items' names, then a line per sample index: each item's sample there (empty when it has fewer).</summary>
            public void Write(IInstrument instrument, IEnumerable<IDataItem> items)
            {
                var columns = items.ToList();
                var rows = Enumerable.Range(0, columns.Select(c => c.Samples.Count).DefaultIfEmpty().Max()).Select(i => string.Join(",",
                    columns.Select(c => i < c.Samples.Count ? System.Convert.ToString(c.Samples[i], CultureInfo.InvariantCulture) : string.Empty)));
                File.AppendAllLines(pathOf(instrument), new[] { string.Join(",", columns.Select(c => c.Name)) }.Concat(rows));
            }
        }
    }

    public static class ScreenshotUtility
    {
        public static void GenerateScreenshotFile(FrameworkElement view, string path)
        {
            var bitmap = new RenderTargetBitmap((int)view.ActualWidth, (int)view.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(view);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}
