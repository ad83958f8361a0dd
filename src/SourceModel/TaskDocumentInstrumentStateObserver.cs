using System;
using System.ComponentModel;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Observes the state of the instrument behind a task document and keeps the document lock,
    /// data recording and editor status in step with it.
    /// </summary>
    public class TaskDocumentInstrumentStateObserver : IInstrumentStateObserver, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved on each use, because the lock service may not exist when the observer is built.
        /// </summary>
        private readonly Func<TaskLockDocumentService> queryLockDocumentService;

        /// <summary>
        /// Creates an instance of the TaskDocumentInstrumentStateObserver, which maintains the state of the task document and recording status. 
        /// </summary>
        public TaskDocumentInstrumentStateObserver(Func<TaskLockDocumentService> lockDocumentServiceProvider)
        {
            this.queryLockDocumentService = lockDocumentServiceProvider;
            // Starts with a placeholder provider, so recording calls are safe before a real
            // provider is set.
            TaskDataRecordingProvider = new NullTaskDataRecordingProvider();
            this.State = TaskDocumentState.Normal;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Indicates whether the state observer is ready for UI updates.
        /// </summary>
        public bool ReadyForUIUpdates
        {
            get;
            set;
        }

        /// <summary>
        /// Retrieves data recording service to control recording start and stop.
        /// </summary>
        public ITaskDataRecordingProvider TaskDataRecordingProvider
        {
            get;
            set;
        }

        /// <summary>
        /// The state of the task document (Normal,Finalizing,Finalized).
        /// </summary>
        public TaskDocumentState State
        {
            get;
            private set;
        }

        private string editorStatus;
        /// <summary>
        /// The current state of the Task editor.
        /// </summary>
        public string EditorStatus
        {
            get
            {
                return this.editorStatus;
            }

            set
            {
                // A null current value always counts as changed, so setting null over null raises
                // the event again.
                if (!(this.editorStatus?.Equals(value) ?? false))
                {
                    this.editorStatus = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditorStatus)));
                }
            }
        }

        /// <summary>
        /// Watchdog event. Called prior to the closing of the document.
        /// </summary>
        public void OnClose(IInstrument instrument)
        {
            // A finalized document has already stopped recording, so the stop is skipped.
            if (State != TaskDocumentState.Finalized)
            {
                this.TaskDataRecordingProvider.StopRecording();
            }
        }

        /// <summary>
        /// Watchdog event. Called when an instrument encounters an uncorrectable error.
        /// </summary>
        public void OnError(IInstrument instrument)
        {
            this.TaskDataRecordingProvider.StopRecording();
            UpdateToolbarButtonsAndStatus();
        }

        /// <summary>
        /// Watchdog event. Called before the requesting the initializing the instrument.
        /// </summary>
        public void OnInitialize(IInstrument instrument)
        {
        }

        /// <summary>
        /// Watchdog event. Called before requesting the configuration settings on the instrument.
        /// </summary>
        public void OnQueryConfiguration(IInstrument instrument)
        {
            UpdateToolbarButtonsAndStatus();
        }

        /// <summary>
        /// Watchdog event. Called prior to shutting down an instrument.
        /// </summary>
        public void OnShutdown(IInstrument instrument)
        {
            // remove ourselves from the instrument.
            instrument.RemoveStateObserver(this);
        }

        /// <summary>
        /// Watchdog event. Called when an instrument is transitioning to the started state.
        /// </summary>
        public void OnStart(IInstrument instrument)
        {
            // The lock is taken before recording starts, so the document is read-only for the
            // whole run.
            queryLockDocumentService.Invoke()?.LockDocument();
            UpdateToolbarButtonsAndStatus();
            this.TaskDataRecordingProvider.StartRecording();
        }

        /// <summary>
        /// Watchdog event. Called when an instrument has stopped, regardless of how it was stopped.
        /// </summary>
        public void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted)
        {
            // Unlocks on every stop, even when the instrument never reached the started state.
            this.queryLockDocumentService.Invoke()?.UnlockDocument();

            // Recording is stopped only when the instrument really was running, and only if not
            // finalized; the status follows the unlock on every stop.
            if (previousStateIsStarted && State != TaskDocumentState.Finalized)
            {
                this.TaskDataRecordingProvider.StopRecording();
            }
            UpdateToolbarButtonsAndStatus();
        }

        /// <summary>
        /// Watchdog event. Called when an instrument receives the configuration settings.
        /// </summary>
        public void OnUpdateConfiguration(IInstrument instrument)
        {
        }

        /// <summary>
        /// Watchdog event. Called occasionally while the instrument waits for another instrument to change state.
        /// </summary>
        public void OnWait(IInstrument instrument)
        {
            // A synchronous invoke at idle priority lets pending UI work run before the wait
            // continues.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(
                () =>
                {
                    System.Threading.Thread.Sleep(1);
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// UI update event. Called when data record start has been requested by user.
        /// </summary>
        public void OnStartRecording(IInstrumentViewModel instrumentViewModel)
        {
            if (instrumentViewModel != null)
            {
                instrumentViewModel.CanConfigureChannel = false;
            }

            UpdateToolbarButtonsAndStatus();
        }

        /// <summary>
        /// UI update event. Called when data record stop has been requested by user.
        /// </summary>
        public void OnStopRecording(IInstrumentViewModel instrumentViewModel)
        {
            if (instrumentViewModel != null)
            {
                instrumentViewModel.CanConfigureChannel = true;
            }
            UpdateToolbarButtonsAndStatus();
        }

        /// <summary>
        /// Update toolbar buttons and the document editor with current values.
        /// </summary>
        public void UpdateToolbarButtonsAndStatus()
        {
            // Does nothing until the view is ready; callers before then leave the status
            // unchanged.
            if (!ReadyForUIUpdates)
            {
                return;
            }
            CommandExtensions.InvalidateRequerySuggested();

            var lockDocumentService = this.queryLockDocumentService();
            // The status is cleared first so that, when neither branch matches, it ends up empty.
            this.EditorStatus = string.Empty;

            // Recording takes precedence over Running in the status text.
            if (TaskDataRecordingProvider.IsRecording)
            {
                this.EditorStatus = Resources.Strings.Recording;
                return;
            }

            // Like the lock and unlock calls, a missing lock service counts as unlocked.
            if (lockDocumentService?.IsLocked == true)
            {
                this.EditorStatus = Resources.Strings.Running;
            }
        }

        /// <summary>
        /// Sets the Task document to Finalizing mode.
        /// </summary>
        public void StartFinalizing()
        {
            this.State = TaskDocumentState.Finalizing;
        }

        /// <summary>
        /// Sets the Task document to Finalized mode.
        /// </summary>
        public void CompleteFinalizing()
        {
            this.State = TaskDocumentState.Finalized;
        }
    }
}
