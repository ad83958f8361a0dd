using NationalInstruments.DataManagement.Design;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Defines operations for the task recorder.
    /// </summary>
    public interface ITaskRecorder : IDataRecordingProvider, IDataRecorderObserver
    {
        /// <summary>
        /// Gets whether the task is recording.
        /// </summary>
        bool IsRecording
        {
            // Expected to become false after StopRecording or FinalizeRecording completes.
            get;
        }

        /// <summary>
        /// Stops recording.
        /// </summary>
        void StopRecording();

        /// <summary>
        /// Saves the recorded data and finalize recording.
        /// </summary>
        void FinalizeRecording();
    }
}
