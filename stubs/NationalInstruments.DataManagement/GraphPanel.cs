// Stands in for the host framework's data viewer graph panel (NationalInstruments.DataManagement.Design, .SourceModel,
// NationalInstruments.DataInfrastructure, and the periodic updates of NationalInstruments.Core): the view a graph panel
// shows in (its thumbnail and the content of its mode), the panel view model (the time-domain graph with its plot
// binders, the statistics, the mode shown, the thumbnail range), what feeds a live graph, the labels of the axis ends,
// captured data elements, the waveforms of a time range, and listeners updated on the UI thread at a steady rate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.DataInfrastructure;
using NationalInstruments.DataManagement.SourceModel;
using NationalInstruments.DataTypes;
using NationalInstruments.Shell;

namespace NationalInstruments.DataManagement.Design
{
    /// <summary>The view a graph panel shows in.</summary>
    public interface IGraphDataView
    {
        CardPanelView CardPanelView { get; }

        GraphThumbnail ThumbnailGraph { get; }

        /// <summary>Where the view of the panel's mode goes.</summary>
        ContentControl ContentContainer { get; }
    }

    /// <summary>What a live graph is given.</summary>
    public interface IGraphUpdateListener
    {
        void StartUpdating();

        void StopUpdating();

        void DataConfigurationUpdated();

        void NewLiveData(IList<AnalogWaveform<double>> newData);

        void AddPlots(IEnumerable<string> plotNames);

        void InsertPlot(int index, string name);

        void RemovePlot(string name);

        void UpdateAxisInfo(IReadOnlyList<IPlotAxisInfo> completeChannelInfo, IReadOnlyList<IPlotAxisInfo> currentSelection);

        void ClearGraphDataBuffer();
    }

    /// <summary>Fits the time-domain graph's value axis to the plots selected.</summary>
    public sealed class TimeDomainGraphViewModel
    {
        private readonly Graph graph;

        public TimeDomainGraphViewModel(Graph graph)
        {
            this.graph = graph;
        }

        public void UpdateAxis(IReadOnlyList<IPlotAxisInfo> selection)
        {
            var ranges = selection.Where(info => info.IsPlotVisible && info.PlotRange.HasValue).Select(info => info.PlotRange.Value).ToList();
            if (ranges.Any())
            {
                ((Axis<double>)graph.Axes.First(a => a.Orientation == Orientation.Vertical)).Range = Range.Create(ranges.Min(r => r.Minimum), ranges.Max(r => r.Maximum));
            }
        }
    }

    public sealed class TimeDomainGraphView
    {
        public TimeDomainGraphView(Graph graph)
        {
            ViewModel = new TimeDomainGraphViewModel(graph);
        }

        public TimeDomainGraphViewModel ViewModel { get; }
    }

    /// <summary>The minimum, maximum and mean of each waveform the panel shows.</summary>
    public sealed class StatisticsViewModel : BaseViewModel
    {
        private readonly BaseGraphPanelViewModel panel;

        public StatisticsViewModel(BaseGraphPanelViewModel panel)
        {
            this.panel = panel;
        }

        public IList<(double Minimum, double Maximum, double Mean)> Statistics { get; private set; } = new List<(double, double, double)>();

        public void UpdateData()
        {
            var waveforms = (panel.TimeDomainGraph.DataSource as IEnumerable)?.OfType<AnalogWaveform<double>>().Where(w => w.SampleCount > 0) ?? Enumerable.Empty<AnalogWaveform<double>>();
            Statistics = waveforms.Select(w => w.GetRawData()).Select(s => (s.Min(), s.Max(), s.Average())).ToList();
            NotifyPropertyChanged(nameof(Statistics));
        }
    }

    public sealed class StatisticsView : ListBox
    {
        public StatisticsView(StatisticsViewModel viewModel)
        {
            StatisticsViewModel = viewModel;
            DataContext = viewModel;
            SetBinding(ItemsSourceProperty, new Binding(nameof(StatisticsViewModel.Statistics)));
        }

        public StatisticsViewModel StatisticsViewModel { get; }
    }

    /// <summary>
    /// A graph panel: its time-domain graph (the plots and their binders), its statistics and thumbnail range, shown in
    /// its view by mode. Subclasses give the data.
    /// </summary>
    public abstract class BaseGraphPanelViewModel : BaseViewModel, IGraphPanelViewModel
    {
        private List<GraphPlotBinder> graphBinders = new List<GraphPlotBinder>();
        private GraphViewerMode currentMode = GraphViewerMode.TimeDomain;
        private Range<double> thumbnailRange;

        protected BaseGraphPanelViewModel(DocumentEditSite editSite)
        {
            EditSite = editSite;
        }

        public DocumentEditSite EditSite { get; }

        public Graph TimeDomainGraph { get; private set; }

        public TimeDomainGraphView TimeDomainGraphView { get; private set; }

        public StatisticsView StatisticsView { get; private set; }

        public IGraphDataView GraphDataView { get; private set; }

        public IEnumerable<GraphPlotBinder> GraphBinders => graphBinders;

        public GraphViewerMode CurrentMode
        {
            get => currentMode;
            set
            {
                currentMode = value;
                ShowCurrentMode();
                NotifyPropertyChanged();
            }
        }

        /// <summary>The part of the history the main graph shows.</summary>
        public Range<double> ThumbnailRange
        {
            get => thumbnailRange;
            set
            {
                thumbnailRange = value;
                NotifyPropertyChanged();
            }
        }

        public abstract IEnumerable<IDataElement> FilteredCaptureDataItems { get; }

        public abstract IEnumerable<IDataElement> CaptureDataItem { get; }

        public abstract bool LiveData { get; set; }

        public abstract double HistoryLength { get; }

        public abstract double SampleInterval { get; }

        public abstract IReadOnlyList<IPlotAxisInfo> PlotAxisInformation { get; }

        public abstract object Data { get; }

        public abstract object RawFilteredData { get; }

        public abstract PrecisionDateTime? StartTime { get; }

        public abstract PrecisionTimeSpan? RelativeTimeOffset { get; }

        protected ICompositionHost Host => EditSite?.EditControl?.Document?.Host;

        protected void BindToView(PlatformVisual dataView) => GraphDataView = (IGraphDataView)dataView.Visual;

        /// <summary>Makes the graph and views of the modes and shows the current one in the panel's view.</summary>
        protected void InitializeViews()
        {
            TimeDomainGraph = new Graph();
            TimeDomainGraphView = new TimeDomainGraphView(TimeDomainGraph);
            StatisticsView = new StatisticsView(new StatisticsViewModel(this));
            ((FrameworkElement)GraphDataView).DataContext = this;
            ShowCurrentMode();
        }

        /// <summary>The graph draws its data again.</summary>
        protected void OnDataChanged(object sender)
        {
            TimeDomainGraph.DataSource = TimeDomainGraph.DataSource;
            NotifyPropertyChanged(nameof(Data));
        }

        /// <summary>The main graph's time axis spans the thumbnail range.</summary>
        protected void RedrawGraphAxis() => ((Axis<double>)TimeDomainGraph.Axes.First(a => a.Orientation == Orientation.Horizontal)).Range = ThumbnailRange;

        /// <summary>One plot binder per plot of the graph, made again.</summary>
        protected void ResetGraphBinders()
        {
            graphBinders = TimeDomainGraph.Plots.Select(plot => new GraphPlotBinder(plot.Label)).ToList();
            OnResetGraphBinders(graphBinders);
            NotifyPropertyChanged(nameof(GraphBinders));
        }

        /// <summary>When the thumbnail's time axis changes, the main graph shows its range.</summary>
        protected void MainGraphAxisLimiting(object sender, EventArgs e)
        {
            ThumbnailRange = ((Axis<double>)sender).Range;
            RedrawGraphAxis();
        }

        protected virtual void UpdateGraphTimestamp() => NotifyPropertyChanged(nameof(StartTime));

        protected abstract void OnResetGraphBinders(IEnumerable<GraphPlotBinder> newBinders);

        private void ShowCurrentMode()
        {
            if (GraphDataView != null)
            {
                GraphDataView.ContentContainer.Content = currentMode switch
                {
                    GraphViewerMode.TimeDomain => TimeDomainGraph,
                    GraphViewerMode.FreeWell => TimeDomainGraph,
                    GraphViewerMode.Statistics => StatisticsView,
                    _ => null
                };
            }
        }
    }

    /// <summary>The text of the start of a time axis: empty when the panel shows nothing.</summary>
    public sealed class MinimumAxisRangeConverter : IValueConverter
    {
        private readonly IGraphPanelViewModel viewModel;

        public MinimumAxisRangeConverter(IGraphPanelViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            viewModel.CurrentMode == GraphViewerMode.Empty ? string.Empty : ((Range<double>)value).Minimum.ToString("G4", culture) + " s";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The text of the end of a time axis: empty when the panel shows nothing.</summary>
    public sealed class MaximumAxisRangeConverter : IValueConverter
    {
        private readonly IGraphPanelViewModel viewModel;

        public MaximumAxisRangeConverter(IGraphPanelViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            viewModel.CurrentMode == GraphViewerMode.Empty ? string.Empty : ((Range<double>)value).Maximum.ToString("G4", culture) + " s";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Time ranges of a graph: its time axis counts seconds from the data's start.</summary>
    public static class GraphAxisHelper
    {
        /// <summary>The times the graph shows, in seconds since 0001-01-01.</summary>
        public static IRange GetDataRange(Graph graph, PrecisionDateTime startTime)
        {
            var range = ((Axis<double>)graph.Axes.First(a => a.Orientation == Orientation.Horizontal)).Range;
            return Range.Create(startTime.TotalSeconds + range.Minimum, startTime.TotalSeconds + range.Maximum);
        }

        /// <summary>The time at the start of an axis that counts seconds since 0001-01-01.</summary>
        public static PrecisionDateTime? GetPrecisionOffsetFromAxis(Axis<double> axis) => PrecisionDateTime.FromTotalSeconds(axis.Range.Minimum);
    }
}

namespace NationalInstruments.DataManagement.SourceModel
{
    /// <summary>Captured data, by name and document.</summary>
    public interface IDataElement
    {
        string Name { get; }

        string DocumentName { get; }

        NIType DataType { get; }

        object Data { get; }
    }

    public sealed class NativeDataElement : IDataElement
    {
        private readonly Func<object> getData;

        public NativeDataElement(Func<object> getData, string name, string documentName, bool isCaptured, NIType dataType)
        {
            this.getData = getData;
            Name = name;
            DocumentName = documentName;
            DataType = dataType;
        }

        public string Name { get; }

        public string DocumentName { get; }

        public NIType DataType { get; }

        public string DocumentTypeIdentifier { get; set; }

        public object Data => getData();
    }
}

namespace NationalInstruments.DataInfrastructure
{
    /// <summary>The samples of waveforms within a time range (seconds since 0001-01-01); waveforms with no start keep all.</summary>
    public static class WaveformRangeExtensions
    {
        /// <summary>Of one block (an array of waveforms), the samples in the range; null for other data.</summary>
        public static object GetSubsetOfWaveformArray(this object data, IRange range) =>
            data is AnalogWaveform<double>[] block ? block.Select(w => Subset(new[] { w }, range)).ToArray<object>() : null;

        /// <summary>Of blocks of waveforms, one per channel: each channel's samples in the range, joined.</summary>
        public static IList<AnalogWaveform<double>> MergeWaveformArray(this IList<AnalogWaveform<double>[]> blocks, IRange range) =>
            blocks.Count == 0
                ? new List<AnalogWaveform<double>>()
                : Enumerable.Range(0, blocks[0].Length).Select(channel => Subset(blocks.Select(block => block[channel]), range)).ToList();

        /// <summary>Of the waveforms a graph shows, the samples in the range given in seconds.</summary>
        public static object GetPlotData(this object data, Graph graph, Range<double> range, bool includeHidden) =>
            (data as IEnumerable)?.OfType<AnalogWaveform<double>>().Select(w => Subset(new[] { w }, range)).ToList();

        private static AnalogWaveform<double> Subset(IEnumerable<AnalogWaveform<double>> waveforms, IRange range)
        {
            var minimum = Convert.ToDouble(range.Minimum, CultureInfo.InvariantCulture);
            var maximum = Convert.ToDouble(range.Maximum, CultureInfo.InvariantCulture);
            var samples = new List<double>();
            PrecisionWaveformTiming timing = null;
            foreach (var waveform in waveforms)
            {
                var interval = waveform.PrecisionTiming?.SampleInterval.TotalSeconds ?? 0;
                var start = waveform.PrecisionTiming?.StartTime;
                var raw = waveform.GetRawData();
                var first = -1;
                for (var i = 0; i < raw.Length; i++)
                {
                    var time = start.HasValue ? start.Value.TotalSeconds + i * interval : minimum;
                    if (time >= minimum && time <= maximum)
                    {
                        first = first < 0 ? i : first;
                        samples.Add(raw[i]);
                    }
                }
                if (timing == null && first >= 0)
                {
                    timing = start.HasValue
                        ? PrecisionWaveformTiming.CreateWithRegularInterval(PrecisionTimeSpan.FromSeconds(interval), start.Value + PrecisionTimeSpan.FromSeconds(first * interval))
                        : waveform.PrecisionTiming;
                }
            }
            var subset = AnalogWaveform<double>.FromArray1D(samples.ToArray());
            subset.PrecisionTiming = timing;
            return subset;
        }
    }
}

namespace NationalInstruments.Core
{
    public enum PeriodicUpdateCondition
    {
        Timer
    }

    public interface IPeriodicUpdateListener
    {
        void Update(PeriodicUpdateCondition condition);
    }

    /// <summary>Updates the listeners registered, on the UI thread, thirty times a second.</summary>
    public static class DispatcherPeriodicUpdateManager
    {
        private static readonly List<IPeriodicUpdateListener> Listeners = new List<IPeriodicUpdateListener>();
        private static DispatcherTimer timer;

        public static void Register(IPeriodicUpdateListener listener)
        {
            Listeners.Add(listener);
            if (timer == null)
            {
                timer = new DispatcherTimer(TimeSpan.FromSeconds(1.0 / 30), DispatcherPriority.Render, (sender, e) => Listeners.ToList().ForEach(l => l.Update(PeriodicUpdateCondition.Timer)), Dispatcher.CurrentDispatcher);
            }
            timer.Start();
        }

        public static void Unregister(IPeriodicUpdateListener listener)
        {
            Listeners.Remove(listener);
            if (Listeners.Count == 0)
            {
                timer?.Stop();
            }
        }
    }
}
