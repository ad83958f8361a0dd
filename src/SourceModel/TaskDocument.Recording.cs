using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The task document's instrument state: the state observer keeps the document's lock, recording and editor status
    /// in step with the instrument, the recording provider records the instrument's data, and the mediator keeps the
    /// task and the active instrument view model in step. The instrument view models its editors are made with are kept.
    /// </summary>
    public partial class TaskDocument : ITaskRecorderObserver, IInstrumentViewModelHost
    {
        private TaskDocumentInstrumentStateObserver _stateObserver;
        private TaskMediator _taskMediator;

        /// <summary>
        /// Gets the status of the task's recording; null before the instrument is made.
        /// </summary>
        public IRecordingStatus RecordingStatus => _stateObserver?.TaskDataRecordingProvider.RecordingStatus;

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
