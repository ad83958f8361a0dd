// Stands in for the host framework's data recording (NationalInstruments.DataManagement.Design): what records data (an
// instrument, as a data recorder that hands each new batch to its observer), the recording provider the data viewer
// drives, and the recording manager that keeps the mode, duration and elapsed time of a recording, whether it runs,
// and calls back when it is finished; (NationalInstruments.DataManagement.IO) the data log writer, kept in memory: each session holds the
// records written to it; (NationalInstruments.DataTypes) the data type of a value.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.InstrumentFramework;

namespace NationalInstruments.DataManagement.Design
{
    /// <summary>The name and data type of one kind of data a recorder gives.</summary>
    public sealed class DataInformation
    {
        public DataInformation(string name, NIType dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; }

        public NIType DataType { get; }
    }

    public interface IDataRecorder
    {
        /// <summary>The megabytes of data the recorder gives per second.</summary>
        double Throughput { get; }

        IEnumerable<DataInformation> DataNamesAndTypes { get; }

        bool CanRecord { get; }

        /// <summary>Gets each new batch of data while set.</summary>
        IDataRecorderObserver RecorderObserver { get; set; }
    }

    public interface IDataRecorderObserver
    {
        void OnNewData(IDataRecorder dataRecorder, IEnumerable<string> dataName, IEnumerable<object> data, IInstrumentNotificationCollection notificationCollection);
    }

    public delegate void RecordingCompleteCallback(string filePath);

    public enum RecordingMode
    {
        /// <summary>Records until stopped.</summary>
        Continuous,

        /// <summary>Records for the duration set.</summary>
        Timed
    }

    public interface IRecordingStatus
    {
        /// <summary>The mode of the recording started last.</summary>
        RecordingMode LastMode { get; }

        /// <summary>The length of a timed recording, in milliseconds.</summary>
        double Duration { get; }

        /// <summary>The seconds since the recording started.</summary>
        double TimeElapsed { get; }

        /// <summary>Whether a recording started and has not finished.</summary>
        bool IsRecording { get; }
    }

    public interface IDataRecordingProvider
    {
        IEnumerable<Tuple<string, NIType>> DataNamesAndTypes { get; }

        bool IsEnabled { get; }

        IRecordingStatus RecordingStatus { get; }

        double Throughput { get; }

        bool CanRecord();

        void StartRecording(string logFilePath, string groupName, PrecisionDateTime timestamp, RecordingCompleteCallback onComplete);

        void StopRecording();
    }

    /// <summary>The status of a provider's recordings: the mode chosen for the next one, its duration, the time since it started and whether it runs.</summary>
    public sealed class RecordingManager : IRecordingStatus, IDisposable
    {
        private readonly Stopwatch elapsed = new Stopwatch();
        private RecordingCompleteCallback onComplete;

        public RecordingManager(bool startsTimed, IDataRecordingProvider provider, ICompositionHost host)
        {
            Mode = startsTimed ? RecordingMode.Timed : RecordingMode.Continuous;
        }

        public string SuggestedName { get; set; }

        /// <summary>The mode the next recording starts in.</summary>
        public RecordingMode Mode { get; set; }

        public RecordingMode LastMode { get; private set; }

        public double Duration { get; set; }

        public double TimeElapsed => elapsed.Elapsed.TotalSeconds;

        public bool IsRecording => elapsed.IsRunning;

        public void Start(RecordingCompleteCallback onComplete)
        {
            LastMode = Mode;
            this.onComplete = onComplete;
            elapsed.Restart();
        }

        /// <summary>Ends the recording written to the file and calls back with it.</summary>
        public void Finish(string filePath)
        {
            elapsed.Stop();
            onComplete?.Invoke(filePath);
        }

        public void Dispose() => elapsed.Stop();
    }
}

namespace NationalInstruments.DataManagement.IO
{
    public enum FileOpenMode
    {
        Overwrite
    }

    public interface IDataIOSession : IDisposable
    {
        string FilePath { get; }

        IDataIOProvider IOProvider { get; }
    }

    public interface IDataIOProvider
    {
        IDataIOSession NewSession(string filePath, FileOpenMode mode, PrecisionDateTime timestamp);

        /// <summary>Writes data to a channel of a group; the first write of a recording starts the channel.</summary>
        void RecordData(IDataIOSession session, string groupName, string dataName, NIType dataType, object data, bool firstWrite);
    }

    /// <summary>The data log writers of the host; the default one writes recordings.</summary>
    public sealed class DataIOHelper
    {
        public DataIOHelper(IDataIOProvider defaultIOProvider)
        {
            DefaultIOProvider = defaultIOProvider;
        }

        public IDataIOProvider DefaultIOProvider { get; }
    }

    /// <summary>A data log writer that keeps its sessions and what is written to them.</summary>
    public sealed class DataLogIOProvider : IDataIOProvider
    {
        public IList<DataLogSession> Sessions { get; } = new List<DataLogSession>();

        public IDataIOSession NewSession(string filePath, FileOpenMode mode, PrecisionDateTime timestamp)
        {
            var session = new DataLogSession(this, filePath, timestamp);
            Sessions.Add(session);
            return session;
        }

        public void RecordData(IDataIOSession session, string groupName, string dataName, NIType dataType, object data, bool firstWrite)
        {
            ((DataLogSession)session).Records.Add(new DataLogRecord(groupName, dataName, dataType, data, firstWrite));
        }
    }

    public sealed class DataLogSession : IDataIOSession
    {
        public DataLogSession(IDataIOProvider provider, string filePath, PrecisionDateTime timestamp)
        {
            IOProvider = provider;
            FilePath = filePath;
            Timestamp = timestamp;
        }

        public string FilePath { get; }

        public IDataIOProvider IOProvider { get; }

        public PrecisionDateTime Timestamp { get; }

        public IList<DataLogRecord> Records { get; } = new List<DataLogRecord>();

        public bool IsClosed { get; private set; }

        public void Dispose() => IsClosed = true;
    }

    public sealed class DataLogRecord
    {
        public DataLogRecord(string groupName, string dataName, NIType dataType, object data, bool firstWrite)
        {
            GroupName = groupName;
            DataName = dataName;
            DataType = dataType;
            Data = data;
            FirstWrite = firstWrite;
        }

        public string GroupName { get; }

        public string DataName { get; }

        public NIType DataType { get; }

        public object Data { get; }

        public bool FirstWrite { get; }
    }
}

namespace NationalInstruments.DataTypes
{
    public static class NITypeExtensions
    {
        /// <summary>The data type of the value: the plain data type named by its type.</summary>
        public static NIType GetNIType(this object value)
        {
            var type = value.GetType();
            return new NIType(type.IsGenericType
                ? type.Name.Substring(0, type.Name.IndexOf('`')) + "<" + string.Join(",", Array.ConvertAll(type.GetGenericArguments(), a => a.Name)) + ">"
                : type.Name);
        }
    }
}
