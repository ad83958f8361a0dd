/*
 * Drives a time-domain graph and its thumbnail graph from an AsyncDecimatedBuffer, in either a
 * live mode or a static mode. In live mode, NewLiveData appends waveforms to the buffer. Update is
 * registered with DispatcherPeriodicUpdateManager by StartUpdating, and it drains the decimated
 * sets the buffer produces into two ChartCollection caches. The main graph and the live thumbnail
 * adapter are both bound to those caches. Setting LiveData to false takes a merged snapshot of the
 * whole buffer, binds it as a static data source and switches the thumbnail to a resizable range
 * selector. The flags dataCacheStale and resetBufferRequired, together with sampleDepth, decide
 * when the buffer is recopied or reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Data;
using NationalInstruments.Core;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.DataManagement;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.DataManagement.SourceModel;
using NationalInstruments.DataInfrastructure;
using NationalInstruments.DataTypes;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.DataManagement.Design
{
    /// <summary>
    /// View model for the live data graph.  Includes buffering for quick redrawing of the graph.
    /// </summary>
    public sealed class LiveGraphPanelViewModel : BaseGraphPanelViewModel, IGraphUpdateListener, IPeriodicUpdateListener, IDisposable
    {
        /// <summary>
        /// Scales the main graph's largest decimated size into a cache capacity, which is then
        /// capped by sampleDepth. For example, a largest size of 400 gives 400000, so with a
        /// sampleDepth of 1001 the capacity is 1001.
        /// </summary>
        private const int MainCacheCapacityMultiplier = 1000;
        /// <summary>
        /// Holds a complete copy of the buffer, which the Data getter refreshes only while
        /// dataCacheStale is true.
        /// </summary>
        private IList<AnalogWaveform<double>[]> liveDataCache;
        private IList<AnalogWaveform<double>> staticDataCache;
        /// <summary>
        /// Starts as true so that the first read of Data pulls a copy from the buffer. NewLiveData
        /// sets it again, and ClearBuffer sets it to the current LiveData value.
        /// </summary>
        private bool dataCacheStale = true;
        private bool liveData;
        private AsyncDecimatedBuffer asyncBuffer;
        /// <summary>
        /// When set, the next non-empty NewLiveData resets the buffer with a recomputed
        /// sampleDepth, even if the channel count has not changed.
        /// </summary>
        private bool resetBufferRequired;
        /// <summary>
        /// Number of samples per channel that covers AcquisitionLength, computed as ceil(length /
        /// interval) + 1. It stays at 1 until the first data arrives.
        /// </summary>
        private int sampleDepth = 1;
        private double sampleInterval = 1.0;
        private bool useThumbnailAdorners = true;
        private double historyLength = 10;
        private PrecisionDateTime? startTime;
        private PrecisionTimeSpan? relativeTimeOffset;
        /// <summary>
        /// A trait named "Allow Joins" with value false, attached to each decimated index buffer
        /// before that buffer is appended to a cache.
        /// </summary>
        private static readonly NamedValueTrait DisableJoins = new NamedValueTrait(StringExtensions.NotLocalized("Allow Joins"), false);
        /// <summary>
        /// Bound as the main graph's DataSource in live mode and handed to
        /// LiveDataThumbnailGraphAdapter. Update replaces this collection rather than clearing it,
        /// so every holder of the old reference must be rebound.
        /// </summary>
        private ObservableCollection<ChartCollection<double, double>> mainGraphDecimatedCache;
        /// <summary>
        /// Stays null until the first two-part decimated set arrives, which forces the first cache
        /// reset in Update.
        /// </summary>
        private ObservableCollection<ChartCollection<double, double>> thumbnailDecimatedCache;
        private readonly List<IPlotAxisInfo> plotAxisInformation = new List<IPlotAxisInfo>();
        private bool isRegistered;
        /// <summary>
        /// Passed to GetMergedData to select all buffered data instead of just the visible window.
        /// </summary>
        private static readonly Range<double> InfiniteRange = Range.Create(double.NegativeInfinity, double.PositiveInfinity);

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveGraphPanelViewModel"/> class.
        /// </summary>
        public LiveGraphPanelViewModel(DocumentEditSite editSite, PlatformVisual dataView) : base(editSite)
        {
            BindToView(dataView);

            InitializeViews();

            // Takes a buffer from the document when the document implements
            // IAsyncDecimatedBufferFactory, and otherwise builds one directly. The 800x800 size is
            // only a starting value, because Update later supplies the real plot-area sizes
            // through SetScreenSize.
            IAsyncDecimatedBufferFactory bufferFactory = null;
            if (editSite != null)
            {
                bufferFactory = editSite.EditControl.Document as IAsyncDecimatedBufferFactory;
            }

            // At first only the main graph's horizontal mapper is given to the buffer;
            // UpdateDataMappers adds the thumbnail's mapper once the thumbnail adapter has axes.
            var mapper = ((IScale)TimeDomainGraph.Axes.First(a => a.Orientation == Orientation.Horizontal)).GetDataMapper(TimeDomainGraph).DataMapper;
            var dataMappers = new List<IRangeDataMapper> { mapper };
            if (bufferFactory != null)
            {
                asyncBuffer = bufferFactory.GetNewAsyncDecimatedBuffer(100000, new Size(800, 800), dataMappers, Host);
            }
            else
            {
                asyncBuffer = new AsyncDecimatedBuffer(100000, new Size(800, 800), dataMappers, Host);
            }

            // The weak subscription means that the buffer's handler list does not keep this view
            // model alive; every DataChanged raised by the buffer becomes OnDataChanged.
            WeakEventManager<AsyncDecimatedBuffer, EventArgs>.AddHandler(asyncBuffer, StringExtensions.NotLocalized("DataChanged"), AsyncBufferDataChanged);
            mainGraphDecimatedCache = new ObservableCollection<ChartCollection<double, double>>();
            // In FreeWell mode the graph gets no data source. The same rule is applied everywhere
            // DataSource is assigned.
            TimeDomainGraph.DataSource = CurrentMode != GraphViewerMode.FreeWell ? mainGraphDecimatedCache : null;

            var axis = TimeDomainGraph.Axes.First(a => a.Orientation == Orientation.Horizontal) as AxisDouble;
            if (axis != null)
            {
                // Turns off user zooming and panning on the horizontal axis, so its range follows
                // the data.
                axis.InteractionMode = ScaleInteractionModes.None;
            }
        }

        /// <inheritdoc />
        public override IEnumerable<IDataElement> FilteredCaptureDataItems => GetDataElements(false);

        /// <inheritdoc />
        public override IEnumerable<IDataElement> CaptureDataItem => GetDataElements(true);

        /// <inheritdoc />
        public override bool LiveData
        {
            get
            {
                return liveData;
            }

            set
            {
                // Acts only on a real change. Turning live mode on clears the caches and the
                // buffer, and turning it off takes a static snapshot before listeners are
                // notified.
                if (liveData != value)
                {
                    liveData = value;
                    if (liveData)
                    {
                        GraphShowLiveData();
                    }
                    else
                    {
                        GraphShowStaticData();
                    }

                    NotifyPropertyChanged(StringExtensions.NotLocalized("LiveData"));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the enhanced graph adornments for the live data thumbnail graph be used.
        /// </summary>
        public bool UseThumbnailGraphAdorners
        {
            get => useThumbnailAdorners;

            set
            {
                if (useThumbnailAdorners != value)
                {
                    useThumbnailAdorners = value;
                    // In live mode the thumbnail can only be moved; in static mode its handles and
                    // resize bars are enabled as well, which is the same rule GraphShowLiveData
                    // and GraphShowStaticData apply.
                    if (useThumbnailAdorners)
                    {
                        GraphDataView.ThumbnailGraph.MouseInteractionAreas
                            = LiveData
                                  ? RangeCursorMouseInteractionAreas.ThumbnailMove
                                  : RangeCursorMouseInteractionAreas.ThumbnailMove
                                    | RangeCursorMouseInteractionAreas.LeftHandle
                                    | RangeCursorMouseInteractionAreas.RightHandle
                                    | RangeCursorMouseInteractionAreas.LeftResizeBar
                                    | RangeCursorMouseInteractionAreas.RightResizeBar;
                    }
                    else
                    {
                        GraphDataView.ThumbnailGraph.MouseInteractionAreas = RangeCursorMouseInteractionAreas.None;
                    }
                }
            }
        }

        /// <inheritdoc />
        public override double HistoryLength => historyLength;

        /// <inheritdoc />
        public override double SampleInterval => sampleInterval;

        /// <summary>
        /// Aquisition length in seconds
        /// </summary>
        public double AcquisitionLength
        {
            get
            {
                return HistoryLength;
            }

            set
            {
                // There is no equality check here, so any assignment, even of the same value,
                // rebuilds the thumbnail adapter and resets the buffer through
                // UpdateAcquisitionLength.
                historyLength = value;
                UpdateAcquisitionLength();
            }
        }

        /// <inheritdoc />
        public override IReadOnlyList<IPlotAxisInfo> PlotAxisInformation => plotAxisInformation;

        /// <inheritdoc />
        public override object Data
        {
            get
            {
                // While the cache is stale, a fresh complete copy is taken and returned whatever
                // the mode; after that, the LiveData flag chooses between the live copy and the
                // static snapshot.
                if (dataCacheStale && asyncBuffer != null)
                {
                    liveDataCache = asyncBuffer.GetCompleteBufferCopy();
                    dataCacheStale = false;
                    return liveDataCache;
                }

                return liveData ? liveDataCache : staticDataCache;
            }
        }

        /// <inheritdoc />
        public override object RawFilteredData
        {
            get
            {
                // Returns null when no start time is known or no graph exists; otherwise it
                // returns the merged data for the main graph's visible range as an array.
                var dataRange = GetDataRange();
                if (dataRange == null)
                {
                    return null;
                }

                var data = GetMergedData(dataRange);
                return data?.ToArray();
            }
        }

        /// <inheritdoc />
        public override PrecisionDateTime? StartTime => startTime;

        /// <inheritdoc />
        public override PrecisionTimeSpan? RelativeTimeOffset => relativeTimeOffset;

        private IList<ChartCollection<double, double>> MainDecimatedCache => mainGraphDecimatedCache;

        private IList<ChartCollection<double, double>> ThumbnailDecimatedCache => thumbnailDecimatedCache;

        /// <inheritdoc />
        public void Update(PeriodicUpdateCondition condition)
        {
            // Drains every queued decimated set on each tick. A set with no entries clears the
            // graph, and a set with two entries is read as main-graph data followed by thumbnail
            // data. Sets of any other size are taken from the queue but have no effect.
            try
            {
                IList<IList<WaveformBufferInfo>> decimatedData = null;
                // When the queue is empty, TryTake leaves decimatedData null, so the tick returns
                // without doing anything.
                asyncBuffer.DecimatedData.TryTake(out decimatedData);
                if (decimatedData == null)
                {
                    return;
                }

                var resetCache = false;
                do
                {
                    if (decimatedData.Count == 0)
                    {
                        // No data, clear graph.
                        TimeDomainGraph.DataSource = null;
                        StatisticsView.StatisticsViewModel.UpdateData();
                    }
                    else if (decimatedData.Count == 2)
                    {
                        var graphData = decimatedData[0];
                        var thumbnailData = decimatedData[1];

                        // The earliest initial timestamp across all channels becomes the graph's
                        // start time. If graphData is empty, Min throws InvalidOperationException,
                        // which the catch below turns into StopUpdating.
                        var minTimeStamp = graphData.Min(d => d.InitialTimestamp);
                        var shouldResetGraphDecimatedCaches = ShouldResetGraphDecimatedCaches(
                            minTimeStamp,
                            thumbnailData,
                            graphData);

                        if (shouldResetGraphDecimatedCaches)
                        {
                            // Fresh collections are created with one empty ChartCollection per
                            // channel, so that cache indexes line up with channel indexes in
                            // AppendDecimatedDataHelper. The DataSource and the thumbnail adapter
                            // are then reassigned, because both still hold the old references.
                            mainGraphDecimatedCache = new ObservableCollection<ChartCollection<double, double>>();
                            thumbnailDecimatedCache = new ObservableCollection<ChartCollection<double, double>>();
                            foreach (var _ in graphData)
                            {
                                mainGraphDecimatedCache.Add(new ChartCollection<double, double>());
                                thumbnailDecimatedCache.Add(new ChartCollection<double, double>());
                            }

                            TimeDomainGraph.DataSource = CurrentMode != GraphViewerMode.FreeWell ? mainGraphDecimatedCache : null;
                            SetStartTime(minTimeStamp);
                            // After a reset, the thumbnail window spans the full history, for
                            // example 0 to 10 when HistoryLength is 10.
                            ThumbnailRange = new Range<double>(0, HistoryLength);

                            GraphDataView.ThumbnailGraph.GraphAdapter = new LiveDataThumbnailGraphAdapter(MainDecimatedCache, ThumbnailDecimatedCache, HistoryLength)
                            {
                                Graph = TimeDomainGraph
                            };

                            resetCache = true;
                        }

                        if (TimeDomainGraph != null && GraphDataView.ThumbnailGraph != null)
                        {
                            var mainGraphPlotAreaSize = TimeDomainGraph.GetPlotAreaSize(includeLabelSpace: false);
                            var thumbnailGraphPlotAreaSize = GraphDataView.ThumbnailGraph.GetPlotAreaSize(includeLabelSpace: false);

                            // Sizes are sent only after layout has produced real plot areas. Index
                            // 0 is the main graph and index 1 is the thumbnail, which matches the
                            // order of the decimated sets and the data mappers.
                            if (IsSizeValid(mainGraphPlotAreaSize) && IsSizeValid(thumbnailGraphPlotAreaSize))
                            {
                                // for thumbnail graph, we need to have a minimum of 2:1 max to min ratio in rendering
                                asyncBuffer.SetScreenSize(
                                    new List<Size>
                                    {
                                        new Size(mainGraphPlotAreaSize.Width / 2, mainGraphPlotAreaSize.Height / 2),
                                        new Size(thumbnailGraphPlotAreaSize.Width * 2, thumbnailGraphPlotAreaSize.Height)
                                    });
                            }
                        }

                        var maxDecimatedDataSizes = asyncBuffer.GetDecimatedDataMaxSizes();

                        var mainGraphCapacity = Math.Min(maxDecimatedDataSizes[0] * MainCacheCapacityMultiplier, sampleDepth);
                        // The thumbnail cache is capped at the buffer's largest thumbnail size and
                        // is not limited by sampleDepth.
                        var thumbnailCapacity = maxDecimatedDataSizes[1];

                        AppendDecimatedDataHelper(thumbnailData, ThumbnailDecimatedCache, thumbnailCapacity);
                        AppendDecimatedDataHelper(graphData, MainDecimatedCache, mainGraphCapacity);

                        // The graph won't get updated when the data is changed unless we notify.
                        OnDataChanged(null);
                    }

                    asyncBuffer.DecimatedData.TryTake(out decimatedData);
                }
                while (decimatedData != null);

                // The axes are redrawn once, after the whole queue has been drained, and only if
                // at least one set caused a cache reset.
                if (resetCache)
                {
                    RedrawGraphAxis();
                }
            }
            catch (InvalidOperationException)
            {
                // Unregisters from periodic updates and sets LiveData to false, which switches the
                // graph to a static snapshot.
                StopUpdating();
            }
            catch (ArgumentNullException)
            {
            }
        }

        /// <inheritdoc />
        public void StartUpdating()
        {
            // LiveData is set before registering, so the caches and buffer are cleared before the
            // first Update tick. The isRegistered flag prevents a second registration when
            // StartUpdating is called twice.
            LiveData = true;
            if (!isRegistered)
            {
                DispatcherPeriodicUpdateManager.Register(this);
                isRegistered = true;
            }
        }

        /// <inheritdoc />
        public void StopUpdating()
        {
            // Unregistering happens first, so no tick can run while the static snapshot is being
            // taken.
            if (isRegistered)
            {
                DispatcherPeriodicUpdateManager.Unregister(this);
                isRegistered = false;
            }

            LiveData = false;
        }

        /// <inheritdoc />
        public void DataConfigurationUpdated()
        {
            // Clears nothing directly; it only marks the buffer for a reset on the next data and
            // rebuilds the data mappers.
            ClearBuffer();
        }

        /// <inheritdoc />
        public void NewLiveData(IList<AnalogWaveform<double>> newData)
        {
            // Empty batches are ignored. A change in channel count, or a pending reset, resets the
            // buffer before the batch is appended. Otherwise, a batch whose first waveform lacks a
            // positive sample interval is dropped.
            if (newData.Count > 0)
            {
                dataCacheStale = true;
                if (asyncBuffer.Count != newData.Count || resetBufferRequired)
                {
                    ResetBuffers(newData);
                    asyncBuffer.Append(newData);
                    resetBufferRequired = false;
                }
                else if (this.IsTimingValid(newData))
                {
                    // For example, a 0.01 s interval with a 10 s acquisition length gives
                    // ceil(1000) + 1 = 1001 samples. Only this path updates sampleInterval.
                    sampleInterval = newData[0].PrecisionTiming.SampleInterval.TotalSeconds;
                    sampleDepth = (int)(Math.Ceiling(AcquisitionLength / newData[0].PrecisionTiming.SampleInterval.TotalSeconds) + 1);
                    asyncBuffer.Append(newData);
                }
            }
        }

        /// <inheritdoc />
        public void AddPlots(IEnumerable<string> plotNames)
        {
            TimeDomainGraph.Plots.BeginInit();
            // Wrapping the change in BeginInit and EndInit batches it into one update, and each
            // new plot gets a line renderer. The binders are then rebuilt so they match the plots,
            // and GetDataElements relies on that match.
            TimeDomainGraph.Plots.AddRange(plotNames.Select(plotName => new Plot(plotName) { Renderer = new LinePlotRenderer() }));
            TimeDomainGraph.Plots.EndInit();
            ResetGraphBinders();
        }

        /// <inheritdoc />
        public void InsertPlot(int index, string name)
        {
            TimeDomainGraph.Plots.BeginInit();
            TimeDomainGraph.Plots.Insert(index, new Plot(name) { Renderer = new LinePlotRenderer() });
            TimeDomainGraph.Plots.EndInit();
            ResetGraphBinders();
        }

        /// <inheritdoc />
        public void RemovePlot(string name)
        {
            // Single throws unless exactly one plot has this label. A null name throws
            // NullReferenceException on the Equals call.
            var plotToRemove = TimeDomainGraph.Plots.Single(plot => name.Equals(plot.Label));

            TimeDomainGraph.Plots.BeginInit();
            TimeDomainGraph.Plots.Remove(plotToRemove);
            TimeDomainGraph.Plots.EndInit();
            ResetGraphBinders();
        }

        /// <inheritdoc />
        public void UpdateAxisInfo(IReadOnlyList<IPlotAxisInfo> completeChannelInfo, IReadOnlyList<IPlotAxisInfo> currentSelection)
        {
            // Replaces the stored channel information wholesale; only currentSelection is passed
            // on to the graph's axes.
            plotAxisInformation.Clear();
            plotAxisInformation.AddRange(completeChannelInfo);
            TimeDomainGraphView.ViewModel.UpdateAxis(currentSelection);
            RedrawGraphAxis();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // After this call the buffer is disposed, so no further data calls should be made.
            StopUpdating();
            asyncBuffer.Dispose();
        }

        /// <inheritdoc />
        public void ClearGraphDataBuffer()
        {
            // The buffer is reset immediately, and the next incoming batch triggers a second reset
            // that uses a recomputed sampleDepth.
            asyncBuffer.ResetBuffer();
            liveDataCache = null;
            staticDataCache = null;
            TimeDomainGraph.DataSource = null;
            DataConfigurationUpdated();
        }

        /// <inheritdoc/>
        protected override void UpdateGraphTimestamp()
        {
            // In live mode the timestamp comes from SetStartTime in Update, so the base update is
            // skipped.
            if (!LiveData)
            {
                base.UpdateGraphTimestamp();
            }
        }

        /// <inheritdoc />
        protected override void OnResetGraphBinders(IEnumerable<GraphPlotBinder> newBinders)
        {
        }

        /// <summary>
        /// A size of 0, 1 or NaN in either dimension, as happens before layout, counts as invalid.
        /// </summary>
        private static bool IsSizeValid(Size size)
        {
            return !PlatformSupport.IsNaN(size.Width) && size.Width > 1 &&
                !PlatformSupport.IsNaN(size.Height) && size.Height > 1;
        }

        private void AsyncBufferDataChanged(object sender, EventArgs e)
        {
            OnDataChanged(null);
        }

        /// <summary>
        /// Returns false, meaning the caches are kept, only when the start time is unchanged or the
        /// graph is not live, both caches exist, and each cache's count matches its incoming
        /// channel count. For example, an unchanged start with 3 cached and 3 incoming channels
        /// keeps the caches, while a new start time in live mode forces a reset.
        /// </summary>
        private bool ShouldResetGraphDecimatedCaches(PrecisionDateTime minTimeStamp, IList<WaveformBufferInfo> thumbnailData, IList<WaveformBufferInfo> mainGraphData)
        {
            if (StartTime == minTimeStamp || !LiveData)
            {
                if (mainGraphDecimatedCache != null)
                {
                    if (thumbnailDecimatedCache != null)
                    {
                        if (thumbnailDecimatedCache.Count == thumbnailData.Count)
                        {
                            return mainGraphDecimatedCache.Count != mainGraphData.Count;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The cache is indexed by the channel's position in newData, so it must hold at least as
        /// many entries as newData has channels; the count check in ShouldResetGraphDecimatedCaches
        /// ensures this. Capacity is set again on each call, so changes to the buffer's sizes or to
        /// sampleDepth take effect.
        /// </summary>
        private void AppendDecimatedDataHelper(
            IList<WaveformBufferInfo> newData,
            IList<ChartCollection<double, double>> cache,
            int capacity)
        {
            for (var i = 0; i < newData.Count; i++)
            {
                cache[i].Capacity = capacity;
                newData[i].IndexBuffer.Traits.Add(DisableJoins);
                if (cache[i].Count > 0)
                {
                    var lastEntry = cache[i].Last();
                    var timeStampFirstElement = newData[i].IndexBuffer.First();

                    // clear the previous buffer's data if we have looped around.
                    if (lastEntry.Index > timeStampFirstElement)
                    {
                        cache[i].Clear();
                    }
                }

                cache[i].Append(newData[i].IndexBuffer, newData[i].ValueBuffer);
            }
        }

        /// <summary>
        /// Builds one named data element per visible binder. Thumbnail capture uses all data, and
        /// filtered capture uses only the main graph's visible range.
        /// </summary>
        private IEnumerable<IDataElement> GetDataElements(bool isCaptureForThumbnail)
        {
            var dataElements = Data as IList;
            if (dataElements == null || dataElements.Count == 0)
            {
                return Enumerable.Empty<IDataElement>();
            }

            var captureDataElements = new List<IDataElement>(dataElements.Count);

            var graphBinders = GraphBinders.ToList();
            // When live, one binder per data set is required, because binders are matched to
            // waveforms by index; on a mismatch nothing is captured rather than giving mislabelled
            // data. Frozen data needs at least a binder per data set for the same reason.
            if (dataElements.Count > graphBinders.Count || LiveData && dataElements.Count != graphBinders.Count)
            {
                Log.ReportErrorInternal(1915863413, "Data set count does not match plot count; can't guarantee valid captured data elements.");
                return Enumerable.Empty<IDataElement>();
            }

            // Thumbnail capture always counts as having a start time. Filtered capture needs a
            // data range, and without one every element receives an empty waveform.
            IList<AnalogWaveform<double>> mergedWaveform;
            bool hasStartTime;
            if (isCaptureForThumbnail)
            {
                hasStartTime = true;
                mergedWaveform = GetMergedData(InfiniteRange);
            }
            else
            {
                var dataRange = GetDataRange();
                hasStartTime = dataRange != null;
                mergedWaveform = hasStartTime ? GetMergedData(dataRange) : null;
            }

            // The NI type is worked out once from a one-sample waveform and shared by all the
            // elements.
            var niType = new AnalogWaveform<double>(1).GetNIType();

            for (var index = 0; index < dataElements.Count; ++index)
            {
                // Hidden plots are skipped, so the position of an element in the result can differ
                // from its data index.
                if (graphBinders[index].IsVisible)
                {
                    // The fallback is an empty waveform with a zero regular interval, so that a
                    // consumer still gets a waveform with timing set.
                    var captureData = mergedWaveform != null && hasStartTime
                        ? mergedWaveform[index]
                        : new AnalogWaveform<double>(0) { PrecisionTiming = PrecisionWaveformTiming.CreateWithRegularInterval(default(PrecisionTimeSpan)) };

                    var dataElementName = graphBinders[index].Label;
                    // The lambda captures the loop-local captureData, so each element returns its
                    // own waveform.
                    var dataElement = new NativeDataElement(
                        () => captureData,
                        dataElementName,
                        EditSite.EditControl.Document.DocumentName,
                        true,
                        niType)
                        {
                            DocumentTypeIdentifier = EditSite.EditControl.Document.Envoy.ModelDefinitionType.ToString()
                        };

                    captureDataElements.Add(dataElement);
                }
            }

            return captureDataElements;
        }

        private IRange GetDataRange()
        {
            // Returns null until a start time has been set, for example before the first live
            // reset or snapshot.
            if (StartTime.HasValue && TimeDomainGraph != null)
            {
                IRange captureRange = null;

                // need to do this in UI thread to get the graph plot area size
                Host.InvokeIfNecessary(() => captureRange = GraphAxisHelper.GetDataRange(TimeDomainGraph, StartTime.Value), StringExtensions.NotLocalized("GetDataRange"));
                return captureRange;
            }

            return null;
        }

        /// <summary>
        /// Tries three ways to get the data, in order. First a subset of a waveform array is taken.
        /// Next a list of waveform arrays is merged over the range, which yields null when every
        /// merged waveform is empty. Last, plot data is read from the graph on the UI thread.
        /// </summary>
        private IList<AnalogWaveform<double>> GetMergedData(IRange dataRange)
        {
            var originalData = Data;

            if (originalData != null && TimeDomainGraph != null)
            {
                var subsetOfWaveformArray = originalData.GetSubsetOfWaveformArray(dataRange);
                if (subsetOfWaveformArray != null)
                {
                    return new List<AnalogWaveform<double>>(((object[])subsetOfWaveformArray).Cast<AnalogWaveform<double>>());
                }

                var listOfData = originalData as IList<AnalogWaveform<double>[]>;
                if (listOfData != null)
                {
                    var mergedWaveform = listOfData.MergeWaveformArray(dataRange);
                    return mergedWaveform.Any(w => w.SampleCount > 0) ? mergedWaveform : null;
                }

                // Otherwise try the PlotData stuff.
                object plotData = null;
                Host.InvokeIfNecessary(
                    () =>
                    {
                        // This branch reads the graph's plot data using ThumbnailRange rather than
                        // dataRange, and it refreshes the graph timestamp as a side effect.
                        plotData = originalData.GetPlotData(TimeDomainGraph, ThumbnailRange, false);
                        UpdateGraphTimestamp();
                    },
                    StringExtensions.NotLocalized("GetMergedData"));

                return plotData as IList<AnalogWaveform<double>>;
            }

            return null;
        }

        private void GraphShowLiveData()
        {
            // The existing collections are cleared in place because they may still be bound, and
            // then the data source is detached until Update rebinds it.
            if (MainDecimatedCache != null)
            {
                MainDecimatedCache.Clear();
            }

            if (ThumbnailDecimatedCache != null)
            {
                ThumbnailDecimatedCache.Clear();
            }

            TimeDomainGraph.DataSource = null;
            SetRelativeTimeOffset(null);

            DisableCursorSnapping();
            TimeDomainGraph.DefaultInteraction = GraphInteraction.None;

            if (useThumbnailAdorners)
            {
                GraphDataView.ThumbnailGraph.MouseInteractionAreas = RangeCursorMouseInteractionAreas.ThumbnailMove;
            }

            // The horizontal axis scrolls with the data as it arrives; GraphShowStaticData
            // restores RangeAdjuster.None.
            TimeDomainGraph.Axes.First(a => a.Orientation == Orientation.Horizontal).Adjuster = RangeAdjuster.ContinuousChart;

            UpdateAcquisitionLength();
            ClearBuffer(); // handle subsequent start and stops
        }

        /// <summary>
        /// The snapshot is taken first, and dataCacheStale is cleared afterwards so that Data
        /// returns this static copy until ClearBuffer or NewLiveData marks the cache stale again.
        /// </summary>
        private void GraphShowStaticData()
        {
            EnableCursorSnapping();
            staticDataCache = GetMergedData(InfiniteRange);
            dataCacheStale = false;

            var thumbnailStartAdjustment = 0.0;
            var mainAxis = TimeDomainGraph.Axes.FirstOrDefault(x => x.Orientation == Orientation.Horizontal) as Axis<double>;
            var thumbnailAxis = GraphDataView.ThumbnailGraph.GraphAdapter.Axes.FirstOrDefault(x => x.Orientation == Orientation.Horizontal) as Axis<double>;
            if (mainAxis != null && thumbnailAxis != null)
            {
                // Measured on the old thumbnail adapter before it is replaced. For example, a main
                // minimum of 4 and a thumbnail minimum of 1 give an offset of 3, and negative
                // results are clamped to 0.
                thumbnailStartAdjustment = Math.Max(mainAxis.Range.Minimum - thumbnailAxis.Range.Minimum, 0);
            }

            TimeDomainGraph.DataSource = CurrentMode != GraphViewerMode.FreeWell ? staticDataCache : null;

            if (useThumbnailAdorners)
            {
                GraphDataView.ThumbnailGraph.MouseInteractionAreas = RangeCursorMouseInteractionAreas.ThumbnailMove
                                                                     | RangeCursorMouseInteractionAreas.LeftHandle
                                                                     | RangeCursorMouseInteractionAreas.RightHandle
                                                                     | RangeCursorMouseInteractionAreas.LeftResizeBar
                                                                     | RangeCursorMouseInteractionAreas.RightResizeBar;
            }

            if (CurrentMode != GraphViewerMode.FreeWell)
            {
                UpdateGraphTimestamp();
            }

            TimeDomainGraph.Axes.First(a => a.Orientation == Orientation.Horizontal).Adjuster = RangeAdjuster.None;
            TimeDomainGraph.Axes.Where(a => a.Orientation == Orientation.Vertical).ForEach(a => a.Adjuster = RangeAdjuster.GrowLoosely);
            GraphDataView.ThumbnailGraph.GraphAdapter = new StaticDataThumbnailGraphAdapter { Graph = TimeDomainGraph };

            if (!(GraphDataView.ThumbnailGraph.GraphAdapter.Axes.FirstOrDefault(x => x.Orientation == Orientation.Horizontal) is Axis<double> temporalAxis))
            {
                return;
            }

            // Subscribes MainGraphAxisLimiting to range changes on the new static thumbnail's time
            // axis.
            temporalAxis.RangeChanged += MainGraphAxisLimiting;

            // A thumbnail range longer than the history is clipped, so 0 to 25 becomes 0 to 10
            // when HistoryLength is 10.
            if (temporalAxis.Range.Maximum - temporalAxis.Range.Minimum > HistoryLength)
            {
                temporalAxis.Range = Range.Create(0, HistoryLength);
            }

            // An offset beyond the clipped maximum would give an inverted range, so the axis
            // minimum is used instead.
            if (thumbnailStartAdjustment > temporalAxis.Range.Maximum)
            {
                thumbnailStartAdjustment = temporalAxis.Range.Minimum;
            }

            ThumbnailRange = new Range<double>(thumbnailStartAdjustment, temporalAxis.Range.Maximum);
            if (StartTime != null)
            {
                var oldStartTime = StartTime;
                // The start time is re-based on the thumbnail axis, and the shift from the
                // previous start time is published as RelativeTimeOffset.
                SetStartTime(GraphAxisHelper.GetPrecisionOffsetFromAxis(temporalAxis));

                SetRelativeTimeOffset(StartTime - oldStartTime);
            }

            RedrawGraphAxis();

            TimeDomainGraph.DefaultInteraction = GraphInteraction.PanHorizontal;
        }

        private void UpdateAcquisitionLength()
        {
            // Sets the flag so the next batch recomputes sampleDepth for the new length, and
            // installs the thumbnail adapter that matches the current mode. The buffer is then
            // reset with the new mappers.
            resetBufferRequired = true;

            if (LiveData)
            {
                GraphDataView.ThumbnailGraph.GraphAdapter = new LiveDataThumbnailGraphAdapter(MainDecimatedCache, ThumbnailDecimatedCache, HistoryLength)
                {
                    Graph = TimeDomainGraph
                };
            }
            else
            {
                GraphDataView.ThumbnailGraph.GraphAdapter = new StaticDataThumbnailGraphAdapter { Graph = TimeDomainGraph };
            }

            UpdateDataMappers();
        }

        private void EnableCursorSnapping()
        {
            foreach (var cursor in TimeDomainGraph.Children.OfType<MultiPlotCursor>())
            {
                cursor.SnapToData = true;
            }
        }

        private void DisableCursorSnapping()
        {
            foreach (var cursor in TimeDomainGraph.Children.OfType<MultiPlotCursor>())
            {
                cursor.SnapToData = false;
            }
        }

        /// <summary>
        /// Without usable timing, an interval of 0.01 s is assumed and no extra sample is added, so
        /// 10 s gives 1000. With valid timing of 0.001 s, 10 s gives 10001.
        /// </summary>
        private void ResetBuffers(IList<AnalogWaveform<double>> newData)
        {
            if (!this.IsTimingValid(newData))
            {
                const double defaultSampleInterval = 0.01;
                sampleDepth = (int)(Math.Ceiling(AcquisitionLength / defaultSampleInterval));
            }
            else
            {
                sampleDepth = (int)(Math.Ceiling(AcquisitionLength / newData[0].PrecisionTiming.SampleInterval.TotalSeconds) + 1);
            }

            UpdateDataMappers();
        }

        /// <summary>
        /// Builds the mappers on the UI thread. The thumbnail's mapper is included only when its
        /// adapter has axes, and it is also resolved against TimeDomainGraph. The buffer is then
        /// reset with the current sampleDepth and these mappers.
        /// </summary>
        private void UpdateDataMappers()
        {
            IList<IRangeDataMapper> dataMappers = null;

            Host.InvokeIfNecessary(
                () =>
                {
                    var mainGraphMapper = ((IScale)TimeDomainGraph.Axes.First(a => a.Orientation == Orientation.Horizontal)).GetDataMapper(TimeDomainGraph).DataMapper;
                    if (GraphDataView.ThumbnailGraph.GraphAdapter.Axes.Count > 0)
                    {
                        var thumbnailGraphMapper = ((IScale)GraphDataView.ThumbnailGraph.GraphAdapter.Axes.First(a => a.Orientation == Orientation.Horizontal)).GetDataMapper(TimeDomainGraph).DataMapper;
                        dataMappers = new List<IRangeDataMapper> { mainGraphMapper, thumbnailGraphMapper };
                    }
                    else
                    {
                        dataMappers = new List<IRangeDataMapper> { mainGraphMapper };
                    }
                },
                StringExtensions.NotLocalized("UpdateDataMappers"));

            asyncBuffer.ResetBuffer(sampleDepth, dataMappers);
        }

        private bool IsTimingValid<T>(IList<AnalogWaveform<T>> newData) where T : struct
        {
            // Only the first waveform is checked. The result is true only when that waveform's
            // precision timing is initialized and its interval is greater than zero, and an empty
            // list gives false.
            return newData.Any() && newData[0].IsPrecisionTimingInitialized
                ? newData[0].PrecisionTiming.SampleInterval.TotalMilliseconds > 0
                : false;
        }

        private void ClearBuffer()
        {
            // In live mode, the next read of Data takes a new copy; in static mode, the snapshot
            // stays in use.
            dataCacheStale = LiveData;
            resetBufferRequired = true;
            UpdateDataMappers();
        }

        private void RemoveDataForIndices(IEnumerable<int> indices)
        {
            // In live mode, any index at all clears the whole buffer and both caches, instead of
            // removing individual channels.
            if (LiveData && indices.Any())
            {
                asyncBuffer.ResetBuffer();
                liveDataCache = null;
                staticDataCache = null;
                TimeDomainGraph.DataSource = null;
                return;
            }

            // Each RemoveAt shifts later entries down, so every index is applied to the list as it
            // stands after the earlier removals.
            foreach (var index in indices)
            {
                staticDataCache.RemoveAt(index);
            }

            TimeDomainGraph.DataSource = CurrentMode != GraphViewerMode.FreeWell ? staticDataCache : null;
        }

        /// <summary>
        /// Raises StartTime change notification on every call, even when the value is the same.
        /// </summary>
        private void SetStartTime(PrecisionDateTime? value)
        {
            startTime = value;
            NotifyPropertyChanged(StringExtensions.NotLocalized("StartTime"));
        }

        /// <summary>
        /// Raises RelativeTimeOffset change notification on every call; GraphShowLiveData uses it
        /// to clear the offset to null.
        /// </summary>
        private void SetRelativeTimeOffset(PrecisionTimeSpan? value)
        {
            relativeTimeOffset = value;
            NotifyPropertyChanged(StringExtensions.NotLocalized("RelativeTimeOffset"));
        }
    }
}
