// Stands in for the host framework's graph controls (NationalInstruments.Controls and its Data, Primitives and
// Rendering namespaces): ranges, the graph with its axes, plots, cursors and data source, the axes' data mappers,
// the thumbnail graph's adapters, chart collections (a capacity-bounded list of index/value points) and the
// buffers of indices and values handed to them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;

namespace NationalInstruments.Controls
{
    public interface IRange
    {
        object Minimum { get; }

        object Maximum { get; }
    }

    public readonly struct Range<T> : IRange
    {
        public Range(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; }

        public T Maximum { get; }

        object IRange.Minimum => Minimum;

        object IRange.Maximum => Maximum;
    }

    public static class Range
    {
        public static Range<T> Create<T>(T minimum, T maximum) => new Range<T>(minimum, maximum);
    }

    public static class PlatformSupport
    {
        public static bool IsNaN(double value) => double.IsNaN(value);
    }

    public enum RangeAdjuster
    {
        None,
        ContinuousChart,
        GrowLoosely
    }

    [Flags]
    public enum ScaleInteractionModes
    {
        None = 0
    }

    public enum GraphInteraction
    {
        None,
        PanHorizontal
    }

    [Flags]
    public enum RangeCursorMouseInteractionAreas
    {
        None = 0,
        ThumbnailMove = 1,
        LeftHandle = 2,
        RightHandle = 4,
        LeftResizeBar = 8,
        RightResizeBar = 16
    }

    /// <summary>Maps a data range onto the pixels of a graph's plot area.</summary>
    public interface IRangeDataMapper
    {
        IRange Range { get; }

        double PixelLength { get; }
    }

    public sealed class DataMapperInformation
    {
        public DataMapperInformation(IRangeDataMapper dataMapper)
        {
            DataMapper = dataMapper;
        }

        public IRangeDataMapper DataMapper { get; }
    }

    public interface IScale
    {
        DataMapperInformation GetDataMapper(Graph graph);
    }

    public abstract class Axis
    {
        public Orientation Orientation { get; set; }

        public RangeAdjuster Adjuster { get; set; }
    }

    public class Axis<T> : Axis, IScale
    {
        private Range<T> range;

        public Range<T> Range
        {
            get => range;
            set
            {
                range = value;
                RangeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler RangeChanged;

        public DataMapperInformation GetDataMapper(Graph graph) =>
            new DataMapperInformation(new AxisDataMapper(this, Orientation == Orientation.Horizontal ? graph.ActualWidth : graph.ActualHeight));

        private sealed class AxisDataMapper : IRangeDataMapper
        {
            private readonly Axis<T> axis;

            public AxisDataMapper(Axis<T> axis, double pixelLength)
            {
                this.axis = axis;
                PixelLength = pixelLength;
            }

            public IRange Range => axis.Range;

            public double PixelLength { get; }
        }
    }

    public class AxisDouble : Axis<double>
    {
        public ScaleInteractionModes InteractionMode { get; set; }
    }

    public sealed class Plot
    {
        public Plot(string label)
        {
            Label = label;
        }

        public string Label { get; }

        public PlotRenderer Renderer { get; set; }
    }

    /// <summary>The graph's plots; changes between BeginInit and EndInit count as one.</summary>
    public sealed class PlotCollection : ObservableCollection<Plot>
    {
        public bool IsInitializing { get; private set; }

        public void BeginInit() => IsInitializing = true;

        public void EndInit() => IsInitializing = false;
    }

    public sealed class MultiPlotCursor : FrameworkElement
    {
        public bool SnapToData { get; set; }
    }

    /// <summary>A graph of its data source on its axes; each frame it draws is told by DataProcessed.</summary>
    public class Graph : Control
    {
        private object dataSource;

        public IList<Axis> Axes { get; } = new List<Axis> { new AxisDouble { Orientation = Orientation.Horizontal }, new AxisDouble { Orientation = Orientation.Vertical } };

        public PlotCollection Plots { get; } = new PlotCollection();

        public IList<UIElement> Children { get; } = new List<UIElement>();

        public GraphInteraction DefaultInteraction { get; set; }

        public object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                DataProcessed?.Invoke(this, new DataProcessedEventArgs(value));
            }
        }

        public event EventHandler<DataProcessedEventArgs> DataProcessed;

        public Size GetPlotAreaSize(bool includeLabelSpace) => new Size(ActualWidth, ActualHeight);
    }

    /// <summary>What the thumbnail graph shows, over the main graph's data.</summary>
    public abstract class GraphAdapter
    {
        public Graph Graph { get; set; }

        public IList<Axis> Axes { get; } = new List<Axis> { new AxisDouble { Orientation = Orientation.Horizontal } };
    }

    /// <summary>Shows the whole static data of the graph.</summary>
    public sealed class StaticDataThumbnailGraphAdapter : GraphAdapter
    {
    }

    /// <summary>Shows the thumbnail charts of live data over the history length.</summary>
    public sealed class LiveDataThumbnailGraphAdapter : GraphAdapter
    {
        public LiveDataThumbnailGraphAdapter(IList<ChartCollection<double, double>> mainData, IList<ChartCollection<double, double>> thumbnailData, double historyLength)
        {
            MainData = mainData;
            ThumbnailData = thumbnailData;
            ((Axis<double>)Axes[0]).Range = Range.Create(0.0, historyLength);
        }

        public IList<ChartCollection<double, double>> MainData { get; }

        public IList<ChartCollection<double, double>> ThumbnailData { get; }
    }

    public struct ChartEntry<TIndex, TValue>
    {
        public ChartEntry(TIndex index, TValue value)
        {
            Index = index;
            Value = value;
        }

        public TIndex Index { get; }

        public TValue Value { get; }
    }

    /// <summary>The latest points appended, at most Capacity of them (older ones drop out).</summary>
    public sealed class ChartCollection<TIndex, TValue> : IEnumerable<ChartEntry<TIndex, TValue>>
    {
        private readonly List<ChartEntry<TIndex, TValue>> entries = new List<ChartEntry<TIndex, TValue>>();

        public int Capacity { get; set; } = int.MaxValue;

        public int Count => entries.Count;

        public void Append(IEnumerable<TIndex> indices, IEnumerable<TValue> values)
        {
            entries.AddRange(indices.Zip(values, (index, value) => new ChartEntry<TIndex, TValue>(index, value)));
            entries.RemoveRange(0, Math.Max(0, entries.Count - Capacity));
        }

        public void Clear() => entries.Clear();

        public IEnumerator<ChartEntry<TIndex, TValue>> GetEnumerator() => entries.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace NationalInstruments.Controls.Data
{
    public sealed class NamedValueTrait
    {
        public NamedValueTrait(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>A buffer of points carrying traits that tell a chart how to draw them.</summary>
    public sealed class DataBuffer<T> : List<T>
    {
        public DataBuffer(IEnumerable<T> items)
            : base(items)
        {
        }

        public ICollection<NamedValueTrait> Traits { get; } = new List<NamedValueTrait>();
    }
}

namespace NationalInstruments.Controls.Primitives
{
    public sealed class DataProcessedEventArgs : EventArgs
    {
        public DataProcessedEventArgs(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }
}

namespace NationalInstruments.Controls.Rendering
{
    public abstract class PlotRenderer
    {
    }

    public sealed class LinePlotRenderer : PlotRenderer
    {
    }
}
