using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.DataTypes;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The task document's instrument state: the state observer keeps the document's lock, recording and editor status
    /// in step with the instrument, the recording provider records the instrument's data, and the mediator keeps the
    /// task and the active instrument view model in step. The instrument view models its editors are made with are kept.
    /// </summary>
    public partial class TaskDocument : ITaskRecorderObserver, IInstrumentViewModelHost, IDataRecordingProvider
    {
        private TaskDocumentInstrumentStateObserver _stateObserver;
        private TaskMediator _taskMediator;

        /// <summary>
        /// Gets the status of the task's recording; null before the instrument is made.
        /// </summary>
        public IRecordingStatus RecordingStatus => RecordingProvider.RecordingStatus;

        /// <summary>
        /// The document records through its recording provider; one that does nothing before the instrument is made.
        /// </summary>
        private ITaskDataRecordingProvider RecordingProvider => _stateObserver?.TaskDataRecordingProvider ?? new NullTaskDataRecordingProvider();

        IEnumerable<Tuple<string, NIType>> IDataRecordingProvider.DataNamesAndTypes => RecordingProvider.DataNamesAndTypes;

        bool IDataRecordingProvider.IsEnabled => RecordingProvider.IsEnabled;

        double IDataRecordingProvider.Throughput => RecordingProvider.Throughput;

        bool IDataRecordingProvider.CanRecord() => RecordingProvider.CanRecord();

        void IDataRecordingProvider.StartRecording(string logFilePath, string groupName, PrecisionDateTime timestamp, RecordingCompleteCallback onComplete) =>
            RecordingProvider.StartRecording(logFilePath, groupName, timestamp, onComplete);

        void IDataRecordingProvider.StopRecording() => RecordingProvider.StopRecording();

        public void OnStartRecording(TaskRecorder taskRecorder) => _stateObserver.OnStartRecording(InstrumentViewModel);

        public void OnStopRecording(TaskRecorder taskRecorder) => _stateObserver.OnStopRecording(InstrumentViewModel);

        /// <summary>
        /// Lets the element run the document's Run and Stop commands (as their key bindings and tool bar buttons send
        /// them): Run starts the instrument while it is stopped, Stop stops it while it runs.
        /// </summary>
        public void AddCommandBindings(UIElement element)
        {
            element.CommandBindings.Add(new CommandBinding(
                DebuggingCommands.Run.RoutedCommand,
                (sender, e) => InstrumentViewModel.StartInstrument(),
                (sender, e) => e.CanExecute = InstrumentViewModel != null && !IsRunning));
            element.CommandBindings.Add(new CommandBinding(
                StopCommand.RoutedCommand,
                (sender, e) => InstrumentViewModel.StopInstrument(),
                (sender, e) => e.CanExecute = InstrumentViewModel != null && IsRunning));
            AddStartRecordingBinding(element, RecordingDataCommands.ContinuousRecordDataCommand, RecordingMode.Continuous);
            AddStartRecordingBinding(element, RecordingDataCommands.TimedRecordDataCommand, RecordingMode.Timed);
            AddStartRecordingBinding(element, RecordingDataCommands.CaptureFromRecordingCommand, null);
            element.CommandBindings.Add(new CommandBinding(
                RecordingDataCommands.StopRecordDataCommand.RoutedCommand,
                (sender, e) => RecordingProvider.StopRecording(),
                (sender, e) => e.CanExecute = RecordingProvider.IsRecording));
        }

        /// <summary>
        /// Records the task's data in the mode given (the status's own mode when none is) to a log file named after the
        /// document in the data capture directory, while no recording runs and the instrument can record.
        /// </summary>
        private void AddStartRecordingBinding(UIElement element, ShellRoutedCommand command, RecordingMode? mode)
        {
            element.CommandBindings.Add(new CommandBinding(
                command.RoutedCommand,
                (sender, e) =>
                {
                    if (mode != null && RecordingStatus is RecordingManager recordingManager)
                    {
                        recordingManager.Mode = mode.Value;
                    }
                    var logFilePath = Path.Combine(new DataCapturePreferences(Host).DefaultDirectory.CurrentValue, Path.ChangeExtension(DocumentName ?? Task.TaskName, ".tdms"));
                    RecordingProvider.StartRecording(logFilePath, Task.TaskName, PrecisionDateTime.Now, null);
                },
                (sender, e) => e.CanExecute = !RecordingProvider.IsRecording && RecordingProvider.CanRecord()));
        }

        private void ObserveInstrumentState()
        {
            _stateObserver = new TaskDocumentInstrumentStateObserver(() => Envoy.QueryService<TaskLockDocumentService>().FirstOrDefault())
            {
                ReadyForUIUpdates = true,
            };
            _stateObserver.TaskDataRecordingProvider = new TaskDataRecordingProvider(_instrument, Host, this, () => InstrumentViewModel?.StartInstrument());
            _stateObserver.PropertyChanged += OnEditorStatusChanged;
            _instrument.AddStateObserver(_stateObserver);
            AttachService(_stateObserver.TaskDataRecordingProvider);
            _taskMediator = new TaskMediator(Task);
        }

        private void OnEditorStatusChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            foreach (var editor in Editors)
            {
                editor.Status = _stateObserver.EditorStatus;
            }
        }

        private void FinalizeInstrumentStateObservation()
        {
            _taskMediator?.Dispose();
            if (_stateObserver != null)
            {
                _stateObserver.PropertyChanged -= OnEditorStatusChanged;
                _stateObserver.TaskDataRecordingProvider.FinalizeRecording();
                _stateObserver.CompleteFinalizing();
            }
        }
    }
}
