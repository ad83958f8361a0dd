using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.DataManagement.IO;
using NationalInstruments.DataTypes;
using DataNamesAndTypesTuple = System.Tuple<string, NationalInstruments.DataTypes.NIType>;
using NationalInstruments.InstrumentFramework.Document.Resources;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The recording provider that can be used to record task data.
    /// </summary>
    public class TaskRecorder : IDataRecordingProvider, IDataRecorderObserver
    {
        /// <summary>
        /// All mutable recording state below is read and written under recordingLock; the observers
        /// collection is not.
        /// </summary>
        private readonly IDataRecorder dataRecorder;
        private readonly object recordingLock = new object();
        private ICompositionHost host;
        private RecordingManager recordingManager;
        private IDataIOSession recordSession;
        private string recordGroupName;
        private bool firstWrite;
        private double timeUntilDataLimitReached;
        private bool warned;
        private PrecisionTimeSpan elapsedTime;
        private Collection<ITaskRecorderObserver> observers = new Collection<ITaskRecorderObserver>();
        /// <summary>
        /// Milliseconds, matching RecordingManager.Duration; also remembers the last positive
        /// duration so a cleared duration can be restored on stop.
        /// </summary>
        private double defaultTimedRecordingDuration = 15000; // default to 15 seconds

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskRecorder"/> class.
        /// </summary>
        /// <param name="dataRecorder"><see cref="IDataRecorder"/> instance that's responsible for recording data.</param>
        /// <param name="compositionHost"><see cref="ICompositionHost"/> that's used to get the current data IO provider.</param>
        
        public TaskRecorder(IDataRecorder dataRecorder, ICompositionHost compositionHost)
        {
            this.host = compositionHost;
            this.dataRecorder = dataRecorder;
            this.recordingManager = new RecordingManager(false, this, this.host)
            {
                SuggestedName = Strings.RecordingManagerSuggestedName,
                Duration = this.defaultTimedRecordingDuration
            };
        }

        /// <inheritdoc />
        public bool IsEnabled => true;

        /// <inheritdoc />
        public IRecordingStatus RecordingStatus
        {
            get
            {
                lock (this.recordingLock)
                {
                    // Returns the manager itself; after FinalizeRecording this is null, which
                    // ExceedsDataLimit checks for.
                    return this.recordingManager;
                }
            }
        }

        /// <inheritdoc />
        public double DataLimit => 4.0;

        /// <inheritdoc />
        public double Throughput => this.dataRecorder.Throughput;

        /// <inheritdoc />
        public IEnumerable<DataNamesAndTypesTuple> DataNamesAndTypes =>
            this.dataRecorder.DataNamesAndTypes.Select(dataInformation =>
                new DataNamesAndTypesTuple(dataInformation.Name, dataInformation.DataType));

        /// <inheritdoc />
        public bool IsRecording
        {
            get
            {
                lock (this.recordingLock)
                {
                    // A non-null session is the single source of truth for "recording"; every
                    // entry point tests it before touching the session.
                    return this.recordSession != null;
                }
            }
        }

        /// <inheritdoc />
        public bool CanRecord()
        {
            return this.dataRecorder != null && this.dataRecorder.CanRecord;
        }

        /// <summary>
        /// Starts recording data.
        /// </summary>
        /// <param name="logFilePath">File path to the log file where data should be recorded to.</param>
        /// <param name="groupName">The group name the scan data should be written into.</param>
        /// <param name="timestamp">The timestamp to be set on the log file.</param>
        /// <param name="onComplete">Callback after recording is completed.</param>
        public void StartRecording(
            string logFilePath,
            string groupName,
            PrecisionDateTime timestamp,
            RecordingCompleteCallback onComplete)
        {
            lock (this.recordingLock)
            {
                // A second start while recording is ignored, so the first session and callback
                // stay in effect.
                if (this.IsRecording)
                {
                    return;
                }

                var ioProvider = this.host.GetSharedExportedValue<DataIOHelper>().DefaultIOProvider;
                // Overwrite means an existing file at the path is replaced, not appended to.
                this.recordSession = ioProvider.NewSession(logFilePath, FileOpenMode.Overwrite, timestamp);
                this.recordGroupName = groupName;
                // Tells OnNewData to reset elapsed time on the first batch rather than here, so
                // timing counts from the first data received.
                this.firstWrite = true;
                this.recordingManager.Start(onComplete);
                // Registering as observer comes after the session exists so OnNewData never sees a
                // null session while recording.
                this.dataRecorder.RecorderObserver = this;
                // Must follow recordingManager.Start, because the calculation reads LastMode and
                // Duration from the status it sets.
                this.StartMonitoringDataLimit();
                this.OnRecordingStarted();
            }
        }

        /// <inheritdoc />
        void IDataRecordingProvider.StopRecording() { }

        /// <summary>
        /// Stops the ongoing recording. Passes any values waiting to be written to the data log file and
        /// completes the data log file creation nicely in case there is one.
        /// </summary>
        public void StopRecording()
        {
            lock (this.recordingLock)
            {
                if (!this.IsRecording)
                {
                    return;
                }

                // Detached first so no further OnNewData arrives while the session is being torn
                // down.
                this.dataRecorder.RecorderObserver = null;
                this.recordGroupName = string.Empty;

                this.StopMonitoringDataLimit();
                
                // A positive duration becomes the new default; zero or less is replaced by the
                // remembered default so the next timed recording has a usable length.
                if (this.recordingManager.Duration > 0)
                {
                    this.defaultTimedRecordingDuration = this.recordingManager.Duration;
                }
                else
                {
                    this.recordingManager.Duration = this.defaultTimedRecordingDuration;
                }

                string sessionPath = null;
                if (this.recordSession != null)
                {
                    sessionPath = this.recordSession.FilePath;
                    // Disposed before Finish so the file is complete when the manager is handed
                    // its path.
                    this.recordSession.Dispose();

                    this.recordingManager.Finish(sessionPath);
                    this.recordSession = null;
                }
                
                this.OnRecordingStopped();
            }
        }

        /// <inheritdoc />
        public void OnNewData(
            IDataRecorder dataRecorder, 
            IEnumerable<string> dataName, 
            IEnumerable<object> data,
            IInstrumentNotificationCollection notificationCollection)
        {
            lock (this.recordingLock)
            {
                if (!this.IsRecording)
                {
                    return;
                }
                
                if (this.firstWrite)
                {
                    // Elapsed time restarts at zero per recording; firstWrite is cleared after
                    // the writes below, so RecordData receives true for the first batch only.
                    this.elapsedTime = PrecisionTimeSpan.Zero;
                }
                
                // Update elapsed time and check if we have reached the duration without updating data
                UpdateElapsedTimeAndOutputData(
                    recordingManager, 
                    data, 
                    ref this.elapsedTime, 
                    out object[] outputData,
                    out bool stopRecording);

                if (stopRecording)
                {
                    // Stopping is deferred through the host rather than called inline; the batch
                    // that crossed the limit was already written on the previous call, so this one
                    // is dropped.
                    this.host.BeginInvokeIfNecessary(() => this.StopRecording(), "OnNewData");
                    return;
                }

                // Zip pairs names with data by position and stops at the shorter sequence, so
                // extra names or values are silently skipped.
                foreach (var namesAndData in dataName.Zip(outputData, (n, d) => new {Name = n, Data = d}))
                {
                    this.recordSession.IOProvider.RecordData(
                        this.recordSession,
                        this.recordGroupName,
                        namesAndData.Name,
                        namesAndData.Data.GetNIType(),
                        namesAndData.Data,
                        this.firstWrite);
                }

                this.firstWrite = false;

                // Warns once per recording; warned is reset only in StartMonitoringDataLimit.
                if (this.ExceedsDataLimit() && !this.warned)
                {
                    this.warned = true;
                    notificationCollection.Add(NotificationFactory.AnnounceFromWarning(
                        Strings.ExceedsDataLimitNotificationTitle,
                        string.Format(Strings.ExceedsDataLimitNotificationDescription, this.recordSession.FilePath),
                        notificationCollection,
                        NotificationIdentifier.Unclassified));
                }
            }
        }

        /// <summary>
        /// Called after a recording context is stopped.
        /// </summary>
        public void FinalizeRecording()
        {
            lock (this.recordingLock)
            {
                if (this.recordingManager != null)
                {
                    this.recordingManager.Dispose();
                    this.recordingManager = null;
                }
            }
        }

        /// <summary>
        /// Adds a new observer to the collection of observers.
        /// </summary>
        /// <param name="observer">A class implementing the ITaskRecorderObserver interface for handling data recorder
        /// event notifications.</param>
        public void AddRecorderObserver(ITaskRecorderObserver observer)
        {
            this.observers.Add(observer);
        }

        /// <summary>
        /// Removes an observer from the collection of observers.
        /// </summary>
        /// <param name="observer">A class implementing the ITaskRecorderObserver interface for handling data recorder
        /// event notifications.</param>
        /// <returns>A value indicating whether the observer was successfully removed from the collection.
        /// If <paramref name="observer"/> was not a member of the collection, the method will return false.</returns>
        public bool RemoveRecorderObserver(ITaskRecorderObserver observer)
        {
            return this.observers.Remove(observer);
        }

        /// <summary>
        /// Updates the amount of time in the elapsed time collection and also
        /// whether or not we should stop recording based on the data.
        /// </summary>
        internal static void UpdateElapsedTimeAndOutputData(
            RecordingManager recordingManager,
            IEnumerable<object> data,
            ref PrecisionTimeSpan elapsedTime,
            out object[] outputData,
            out bool stopRecording)
        {
            stopRecording = false; // default value
            // Untrimmed copy of the input; only changed when a timed recording overruns its
            // duration.
            outputData = data.ToArray();

            if (recordingManager.LastMode == RecordingMode.Timed)
            {
                // Reached only on the call after the trimmed batch, which is how OnNewData learns
                // to stop.
                if (elapsedTime.TotalMilliseconds >= recordingManager.Duration)
                {
                    stopRecording = true;
                    return;
                }

                // Convert data to waveform variant to get sample count and interval
                AnalogWaveform<double>[] waveforms = data as AnalogWaveform<double>[];

                // Batch length = interval × sample count, e.g. 1 ms × 1000 samples = 1000 ms.
                PrecisionTimeSpan timestep = waveforms[0].PrecisionTiming.SampleInterval * waveforms[0].SampleCount;
                PrecisionTimeSpan dataElapsedTime = elapsedTime + timestep;

                // If the data that just finished coming in will push us over the recording duration
                // then we need to take a subset of the data.
                if (dataElapsedTime.TotalMilliseconds > recordingManager.Duration)
                {
                    // Samples that still fit, e.g. duration 15000 ms, elapsed 14500 ms, interval 1
                    // ms gives 500 samples; a half sample rounds up.
                    int numSamplesCopied = (int)Math.Round(
                        (recordingManager.Duration - elapsedTime.TotalMilliseconds) /
                        waveforms[0].PrecisionTiming.SampleInterval.TotalMilliseconds,
                        MidpointRounding.AwayFromZero);
                    
                    // Copy first N samples & properties
                    for (int i = 0; i < data.Count(); ++i)
                    {
                        outputData[i] = WaveformUtility.CopySamplesAndProperties(waveforms[i], numSamplesCopied);
                    }

                    // we're going to finish data recording with this write
                }

                // Adds the full batch length even when trimmed, so elapsed reaches the duration
                // and the next call stops.
                elapsedTime = elapsedTime + timestep;
            }
        }

        /// <summary>
        /// Called when the <see cref="TaskRecorder" /> has started.
        /// </summary>
        private void OnRecordingStarted()
        {
            foreach (var observer in this.observers)
            {
                observer.OnStartRecording(this);
            }
        }

        /// <summary>
        /// Called when the <see cref="TaskRecorder" /> has stopped.
        /// </summary>
        private void OnRecordingStopped()
        {
            foreach (var observer in this.observers)
            {
                observer.OnStopRecording(this);
            }
        }

        /// <summary>
        /// Calculates when the data generation would exceed the
        /// data limit.
        /// </summary>
        private void StartMonitoringDataLimit()
        {
            this.warned = false;
            double throughput = this.Throughput;
            // Zero or negative throughput can never reach the limit, so the warning is disabled.
            if (throughput < double.Epsilon)
            {
                this.timeUntilDataLimitReached = double.PositiveInfinity;
            }
            else
            {
                IRecordingStatus recordingStatus = this.RecordingStatus;

                if (recordingStatus.LastMode == RecordingMode.Timed)
                {
                    // Expected size from duration in seconds times throughput, divided by 1024;
                    // e.g. 15000 ms at 300/s gives about 4.39, over a limit of 4.0, so the warning
                    // fires on the first data batch.
                    double maxDataSize = recordingStatus.Duration / 1000.0 * throughput / 1024;
                    // Round here to prevent innocuous rounding causing us to always show the message
                    maxDataSize = Math.Round(maxDataSize, 2, MidpointRounding.AwayFromZero);
                    // Zero means "already exceeded": any elapsed time above zero triggers the
                    // warning.
                    this.timeUntilDataLimitReached = maxDataSize >= this.DataLimit ? 0.0 : double.PositiveInfinity;
                }
                else
                {
                    // Time until the limit at a steady rate, e.g. 4.0 × 1024 / 512 = 8 in the
                    // units of TimeElapsed.
                    this.timeUntilDataLimitReached = (this.DataLimit * 1024) / throughput;
                }
            }
        }

        /// <summary>
        /// Reset monitor of data limit.
        /// </summary>
        private void StopMonitoringDataLimit()
        {
            this.timeUntilDataLimitReached = double.PositiveInfinity;
        }

        /// <summary>
        /// Calculates if the data generated by the device is over
        /// the data limit of the session.
        /// </summary>
        /// <returns>A value indicating whether the data generated by the device is over the session's data limit.</returns>
        private bool ExceedsDataLimit()
        {
            if (!this.IsRecording || this.RecordingStatus == null)
            {
                return false;
            }

            // Strictly greater, so a threshold of zero still needs some elapsed time.
            return this.RecordingStatus.TimeElapsed > this.timeUntilDataLimitReached;
        }
    }
}
