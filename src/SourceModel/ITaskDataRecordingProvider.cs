namespace NationalInstruments.InstrumentFramework.Document.SourceModel {
    using NationalInstruments.DataManagement.Design;

    /// <summary>
    /// Recording control for a task data source, on top of IDataRecordingProvider.
    /// </summary>
    public interface ITaskDataRecordingProvider : IDataRecordingProvider {
        /// <summary>
        /// Gets a value indicating whether data recording is already started.
        /// </summary>
        bool IsRecording { get; }

        /// <summary>
        /// Starts the data recording.
        /// </summary>
        void StartRecording();

        /// <summary>
        /// Performs the necessary steps to finalize the recording.
        /// </summary>
        void FinalizeRecording();
    }
}
