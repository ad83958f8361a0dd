// Stands in for the host framework's data capture (NationalInstruments.InstrumentFramework.DataCapture): the writers
// a capture runs (a TDMS file at the path given, or CSV files named by a prefix in a directory), each writing one
// line per data item of each instrument, the items an instrument offers (the data it records), and the screenshot
// of a view as a PNG file.
using System.Collections.Generic;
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

        string DataType { get; }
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

        /// <summary>Adds an item for each kind of data the instrument records.</summary>
        public static void CollectDataForDataCapture(this IInstrument instrument, IList<IDataItem> items) =>
            instrument.DataNamesAndTypes.ForEach(d => items.Add(new DataItem(d.Name, d.DataType.ToString())));

        private sealed class DataItem : IDataItem
        {
            public DataItem(string name, string dataType)
            {
                Name = name;
                DataType = dataType;
            }

            public string Name { get; }

            public string DataType { get; }
        }

        private sealed class FileWriter : IDataCaptureWorkProvider
        {
            private readonly System.Func<IInstrument, string> pathOf;

            public FileWriter(System.Func<IInstrument, string> pathOf)
            {
                this.pathOf = pathOf;
            }

            public void Write(IInstrument instrument, IEnumerable<IDataItem> items) =>
                File.AppendAllLines(pathOf(instrument), items.Select(i => $"{i.Name},{i.DataType}"));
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
