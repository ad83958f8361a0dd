/*
 * Declares callbacks that take the TaskRecorder when recording starts and when it stops.
 */
namespace NationalInstruments.InstrumentFramework.Document.SourceModel {
    public interface ITaskRecorderObserver {
        void OnStartRecording(TaskRecorder taskRecorder);
        void OnStopRecording(TaskRecorder taskRecorder);
    }
}
