/*
 * Hosts one instrument task as an editable document. When the shell asks for edit controls, it
 * builds a TaskInstrumentManager from shared host services and takes the instrument it created,
 * registering itself as that instrument's state observer. If a driver or application version check
 * fails, it shows an error view instead. View models that register with it are kept in a list, and
 * the first entry receives the task's Configuration and DeviceList changes. IsRunning follows the
 * instrument's start and stop callbacks. Closing tears everything down once: the handed-out
 * buffers, the action collator, the instrument manager and the view models, before the state
 * becomes Finalized.
 */
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.DataManagement;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Document.DataManagement.Design;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.Utilities;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SystemManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    // NonShared creation gives each composition request its own document, so every field below
    // belongs to a single open task.
    [Export(typeof(TaskDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
#pragma warning disable SA1649 // FileNameMustMatchTypeName
    public partial class TaskDocument : SourceFileDocument, IServiceAggregator, IQueryService, IInstrumentStateObserver, IAsyncDecimatedBufferFactory, IProvideActionCollator
#pragma warning restore SA1649 // FileNameMustMatchTypeName
    {
        /// <summary>
        /// Borrows the Abort command's images, menu parent, shortcut and weight so Stop sits where
        /// Abort would; the constructor also binds it to Ctrl+Period.
        /// </summary>
        internal static readonly ShellRoutedCommand StopCommand = new ShellRoutedCommand
        {
            UniqueId = "NI.InstrumentFramework.TaskDocument:Stop",
            LabelTitle = InstrumentFramework.Resources.Strings.Stop,
            LargeImageSource = DebuggingCommands.Abort.LargeImageSource,
            SmallImageSource = DebuggingCommands.Abort.SmallImageSource,
            MenuParent = DebuggingCommands.Abort.MenuParent,
            Shortcut = DebuggingCommands.Abort.Shortcut,
            Weight = DebuggingCommands.Abort.Weight,
        };
        /// <summary>
        /// Milliseconds between action collator refreshes; InitializeToEnvoy turns this into a 200
        /// ms TimeSpan.
        /// </summary>
        private const int CollatorRefreshInterval = 200;
        /// <summary>
        /// These services are resolved from Host on first access through the private properties
        /// below, not in the constructor.
        /// </summary>
        private readonly Lazy<IDiscoveryCatalog> _discoveryCatalog;
        private readonly Lazy<IDiscoveryManager> _discoveryManager;
        /// <summary>
        /// Filled by RegisterInstrumentViewModel; InstrumentViewModel returns the first entry, so
        /// the earliest registration still present wins.
        /// </summary>
        private readonly IList<IInstrumentViewModel> _instrumentViewModelList = new List<IInstrumentViewModel>();
        private readonly Lazy<IInstrumentManager> _instrumentManager;
        /// <summary>
        /// Every buffer handed out by GetNewAsyncDecimatedBuffer is kept here so
        /// FinalizeTaskDocument can dispose it.
        /// </summary>
        private readonly IList<AsyncDecimatedBuffer> _buffers = new List<AsyncDecimatedBuffer>();
        private readonly Lazy<IScheduledActivityManager> _scheduledActivityManager;
        /// <summary>
        /// Last step of QueryService, used only when neither the document nor the instrument is of
        /// the requested type.
        /// </summary>
        private readonly ServiceAggregator _serviceAggregator = new ServiceAggregator();
        /// <summary>
        /// Starts as NullLogger and is replaced by the manager's logger in InitializeInstrument,
        /// whether or not creation succeeds.
        /// </summary>
        private ICeipLogger _logger;
        /// <summary>
        /// Set by OnInstrumentCreated, or to a NullInstrument when creation throws; stays null if
        /// creation fails without an exception.
        /// </summary>
        private IInstrument _instrument;
        private ActionCollator _actionCollator;
        private bool _isRunning;
        /// <summary>
        /// Makes Initialize a one-time call, so the auto start or stop decision is applied only on
        /// the first call.
        /// </summary>
        private bool _haveInitializedAutoStart;
        private TaskInstrumentManager _taskInstrumentManager;

        public TaskDocument(Composition.ICompositionHost host)
        {
            Host = host;
            // Fills this instance's composition imports from the host before the lazy services are
            // set up.
            Host.SatisfyImportsOnce(this);
            InputBindings.Add(new KeyBinding(DocumentCommands.Delete, new KeyGesture(Key.Delete)));
            InputBindings.Add(new KeyBinding(DebuggingCommands.Run, new KeyGesture(Key.R, ModifierKeys.Control)));
            InputBindings.Add(new KeyBinding(StopCommand, new KeyGesture(Key.OemPeriod, ModifierKeys.Control)));
            // Normal until FinalizeTaskDocument moves it to Finalizing and then Finalized; OnStop
            // reads it to decide whether to clear IsRunning.
            State = TaskDocumentState.Normal;

            _discoveryCatalog = new Lazy<IDiscoveryCatalog>(() => Host.GetSharedExportedValue<IDiscoveryCatalog>());
            _discoveryManager = new Lazy<IDiscoveryManager>(() => Host.GetSharedExportedValue<IDiscoveryManager>());
            _instrumentManager = new Lazy<IInstrumentManager>(() => Host.GetSharedExportedValue<IInstrumentManager>());
            _scheduledActivityManager = new Lazy<IScheduledActivityManager>(() => Host.GetSharedExportedValue<IScheduledActivityManager>());

            _logger = NullLogger.Instance;
        }

        public override EditorSwitcherVisibility EditorSwitcherVisibility => EditorSwitcherVisibility.Static;

        /// <summary>
        /// Reads _instrument through SupportPanelsView, so it needs CreateDefaultEditControls to
        /// have set an instrument first.
        /// </summary>
        public override bool ShowToolBar => !SupportPanelsView;

        public string TaskName => Task.TaskName;

        public IInstrument Instrument => _instrument;

        /// <summary>
        /// False when no view model is registered, because the null-conditional result is compared
        /// against true.
        /// </summary>
        public bool SupportsCaptureData => InstrumentViewModel?.SupportsCapture == true;

        /// <summary>
        /// Gets the ActionCollator instance associated with this document.
        /// </summary>
        public ActionCollator ActionCollator => _actionCollator;

        /// <summary>
        /// Gets the current State of the <see cref="TaskDocument"/>.
        /// </summary>
        public TaskDocumentState State { get; private set; }

        internal bool IsRunning
        {
            get => _isRunning;

            private set
            {
                _isRunning = value;
                NotifyPropertyChanged(nameof(IsRunning));
            }
        }

        public IInstrumentViewModel InstrumentViewModel => _instrumentViewModelList.FirstOrDefault();

        private bool SupportPanelsView => _instrument.SupportedViewTypes.HasFlag(ViewType.Panels);

        private IDiscoveryCatalog DiscoveryCatalog => _discoveryCatalog.Value;

        private IInstrumentManager InstrumentManager => _instrumentManager.Value;

        private IScheduledActivityManager ScheduledActivityManager => _scheduledActivityManager.Value;

        internal ICeipLogger Logger => _logger;

        /// <summary>
        /// Needs both an instrument and a registered view model; it starts the instrument only when
        /// auto start is on and the task is not marked stopped, and stops it explicitly otherwise.
        /// </summary>
        public void Initialize()
        {
            if (_haveInitializedAutoStart)
            {
                return;
            }

            _haveInitializedAutoStart = true;

            if (_instrument.AutoStartInstrument && !Task.IsStopped)
            {
                InstrumentViewModel.StartInstrument();
            }
            else
            {
                InstrumentViewModel.StopInstrument();
            }
        }

        public override DocumentToolBarViewModel CreateToolBarViewModel()
        {
            return new DocumentToolBarViewModel
            {
                ShowTargetSelector = _instrument.ShowTargetSelector,
            };
        }

        public override bool CanDuplicateTab() => false;

        public void OnStateTransitionStarted(IInstrument instrument, InstrumentState state)
        {
        }

        public void OnStateTransitionComplete(IInstrument instrument, InstrumentState state)
        {
        }

        public void OnInitialize(IInstrument instrument)
        {
        }

        /// <summary>
        /// Requerying command state first lets Run and Stop enablement refresh alongside the
        /// IsRunning change notification.
        /// </summary>
        public void OnStart(IInstrument instrument)
        {
            CommandExtensions.InvalidateRequerySuggested();
            IsRunning = true;
        }

        /// <summary>
        /// Only a transition out of a started state clears IsRunning, and never once the document
        /// is closing, so no property change is raised on a closed document.
        /// </summary>
        public void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted)
        {
            if (previousStateIsStarted && State == TaskDocumentState.Normal)
            {
                IsRunning = false;
            }
        }

        public void OnQueryConfiguration(IInstrument instrument)
        {
        }

        public void OnUpdateConfiguration(IInstrument instrument)
        {
        }

        public void OnChangeMonitorMode(IInstrument instrument, MonitorMode newMonitorMode)
        {
        }

        public void OnClose(IInstrument instrument)
        {
        }

        public void OnError(IInstrument instrument)
        {
        }

        public void AddDevicesInInstrument(IEnumerable<DeviceIdentificationInformation> devicesToAdd)
        {
            _instrument.AddDevices(devicesToAdd);
        }

        public void RemoveDevicesInInstrument(IEnumerable<DeviceIdentificationInformation> devicesToRemove)
        {
            _instrument.RemoveDevices(devicesToRemove);
        }

        /// <summary>
        /// Detaches this observer from the instrument that is shutting down.
        /// </summary>
        public void OnShutdown(IInstrument instrument)
        {
            instrument.RemoveStateObserver(this);
        }

        public override void InitializeToEnvoy(Envoy envoy)
        {
            base.InitializeToEnvoy(envoy);
            // The collator is created only after the base envoy initialization, and
            // FinalizeTaskDocument stops and disposes it.
            _actionCollator = new ActionCollator(Host, TimeSpan.FromMilliseconds(CollatorRefreshInterval), false);
        }

        /// <summary>
        /// Method to set the graph display type when toolbar button is clicked.
        /// This is being added to respond to same named method that is being called from
        /// the panel commands
        /// </summary>
        public void SetGraphDisplay(ICommandParameter parameter, NationalInstruments.Composition.ICompositionHost host, DocumentEditSite site)
        {
            // Only a checkable parameter carries a HideGraphOptions value; the cast throws if
            // Parameter holds another type.
            if (parameter is CheckableCommandParameter && InstrumentViewModel != null)
            {
                HideGraphOptions hideGraphsChoice = (HideGraphOptions)parameter.Parameter;

                InstrumentViewModel.ShouldHideGraph = hideGraphsChoice;
            }
        }

        /// <summary>
        /// Method to enable the graph display type to be checked when document is newly
        /// selected.
        /// This is being added to respond to same named method that is being called from
        /// the panel commands
        /// </summary>
        public bool CanSetGraphDisplay(ICommandParameter parameter, Composition.ICompositionHost host, DocumentEditSite site)
        {
            if (parameter is CheckableCommandParameter checkableParameter && InstrumentViewModel != null)
            {
                HideGraphOptions graphChoice = (HideGraphOptions)parameter.Parameter;
                // Marks the menu entry as checked when its option equals the view model's current
                // choice.
                checkableParameter.IsChecked = InstrumentViewModel.ShouldHideGraph == graphChoice;
            }

            // Enablement depends only on whether the site's task document is reserved, even when
            // no view model exists.
            return !TaskCommandUtility.TaskDocumentIsReserved(site);
        }

        public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            // A rename sends an empty implicit update through the instrument, so the hardware is
            // updated with no extra work attached.
            if (propertyName == "Name" && _instrument != null)
            {
                var updateAction = new UpdateAction(() => { }, UpdateBehavior.Implicit);
#pragma warning disable CS0618 // Type or member is obsolete
                _instrument.UpdateHardwareWithAction(updateAction);
#pragma warning restore CS0618 // Type or member is obsolete
            }
            else if (propertyName == "Configuration")
            {
                // Pushes the task's value only when it differs from the view model's, and likewise
                // for DeviceList below.
                if (InstrumentViewModel != null && InstrumentViewModel.Configuration != Task.Configuration)
                {
                    InstrumentViewModel.Configuration = Task.Configuration;
                }
            }
            else if (propertyName == "DeviceList")
            {
                if (InstrumentViewModel != null && InstrumentViewModel.DeviceList != Task.DeviceList)
                {
                    InstrumentViewModel.DeviceList = Task.DeviceList;
                }
            }
        }

        public AsyncDecimatedBuffer GetNewAsyncDecimatedBuffer(int sampleCapacity, Size screenSize, IList<IRangeDataMapper> rangeMappers, NationalInstruments.Composition.ICompositionHost host)
        {
            var asyncDecimatedBuffer = new AsyncDecimatedBuffer(sampleCapacity, screenSize, rangeMappers, host);
            // The document keeps a reference so it can dispose the buffer on close.
            _buffers.Add(asyncDecimatedBuffer);
            return asyncDecimatedBuffer;
        }

        /// <summary>
        /// Method to respond to call by user view and panel views creation to keep
        /// track of the InstrumentViewModel that is created.
        /// </summary>
        /// <param name="instrumentViewModel"><see cref="InstrumentViewModel"/> that is created.</param>
        public void RegisterInstrumentViewModel(IInstrumentViewModel instrumentViewModel)
        {
            // Appending leaves InstrumentViewModel unchanged unless the list was empty, so the
            // mediator receives the current first entry, which may not be the one just added.
            _instrumentViewModelList.Add(instrumentViewModel);
            _taskMediator?.UpdateInstrumentViewModel(InstrumentViewModel);
        }

        public void UnregisterInstrumentViewModel(IInstrumentViewModel instrumentViewModel)
        {
            _instrumentViewModelList.Remove(instrumentViewModel);
        }

        /// <summary>
        /// Lookup order is the document, then the instrument, then the attached services; for
        /// example, asking for IInstrumentStateObserver returns this document.
        /// </summary>
        public QueryResult<T> QueryService<T>() where T : class =>
            (this as T ?? Instrument as T) is T queryResult ? new QueryResult<T>(queryResult) : _serviceAggregator.QueryService<T>();

        public void AttachService(object service)
        {
            _serviceAggregator.AttachService(service);
        }

        public bool RemoveService(object service)
        {
            return _serviceAggregator.RemoveService(service);
        }

        public int RemoveAll(Predicate<object> match)
        {
            return _serviceAggregator.RemoveAll(match);
        }

        public void SetService<T>(object service) where T : class
        {
            _serviceAggregator.SetService<T>(service);
        }

        /// <summary>
        /// Returns an appropriate message to display in the document if the driver&apos;s plug-in is missing.
        /// </summary>
        /// <param name="task">The <see cref="ITask"/> containing the driver for the plug-in.</param>
        /// <returns>A message about the missing instrument vs panel driver plugin.</returns>
        internal static string GetMissingDriverPluginMessage(ITask task)
        {
            // DriverMissing applies when the task has been opened before or has a saved
            // configuration. A first open with an empty or null configuration gives
            // PanelHasNoAssociatedDriver.
            return !task.FirstOpen || !string.IsNullOrEmpty(task.Configuration)
                ? Strings.DriverMissing
                : Strings.PanelHasNoAssociatedDriver;
        }

        protected override void FinalizeCloseInternal(bool removeFromProject)
        {
            FinalizeTaskDocument();
            base.FinalizeCloseInternal(removeFromProject);
        }

        protected override IEnumerable<IDocumentEditControlInfo> CreateDefaultEditControls()
        {
            // Each catch below substitutes a NullInstrument, so members that read _instrument
            // still have an object, and returns an error view in place of the normal controls.
            try
            {
                InitializeInstrument();
            }
            catch (MinimumDriverVersionException missingMinimumDriverVersionException)
            {
                _instrument = new NullInstrument();

                var minimumVersionString = MinimumDriverVersionException.PublicVersionForVersionNumber(missingMinimumDriverVersionException.MinimumRequiredVersion);
                var errorMessageString = string.Format(
                Strings.MinimumDriverVersionNotInstalled,
                    $"{missingMinimumDriverVersionException.DriverName} {minimumVersionString}");

                string buttonText;
                string buttonMessageText;
                ICommand buttonCommand;
                // For a local server the button launches the package manager for this driver; for
                // a remote one it only shows text naming the host and has no command.
                if (!missingMinimumDriverVersionException.Server.IsRemote)
                {
                    var packageManagerName = PackageManagerHelper.GetLaunchPackageManagerString();
                    var openPackageManagerCommand = PackageManagerHelper.GetLaunchPackageManagerCommand(Host, missingMinimumDriverVersionException.DriverName);

                    buttonText = packageManagerName;
                    buttonCommand = openPackageManagerCommand;
                    buttonMessageText = packageManagerName;
                }
                else
                {
                    var packageManagerInformationMessage = Strings.InstallDriverVersionOnRemoteServer;

                    buttonText = string.Format(packageManagerInformationMessage, missingMinimumDriverVersionException.Server.Hostname ?? "");
                    buttonMessageText = buttonText;
                    buttonCommand = null;
                }

                return new[]
                {
                    new ErrorDocumentViewInformation(
                        this,
                        Strings.DriverUpdate,
                        errorMessageString,
                        buttonMessageText,
                        buttonCommand)
                };
            }
            catch (MinimumApplicationVersionException)
            {
                _instrument = new NullInstrument();

                return ShellUtilities.CreateApplicationVersionErrorDocumentInformation(
                   Host.GetSharedExportedValue<IApplicationFeatureSet>().ApplicationDisplayName,
                   this);
            }
            catch (MissingDriverFactoryException)
            {
                _instrument = new NullInstrument();

                // An empty driver name is passed, so the package manager opens without a specific
                // driver.
                return new[] { new ErrorDocumentViewInformation(this, string.Empty, GetMissingDriverPluginMessage(Task), PackageManagerHelper.GetLaunchPackageManagerString(), PackageManagerHelper.GetLaunchPackageManagerCommand(Host, string.Empty)) };
            }

            // Creation reported an error without throwing, so there is no instrument and no edit
            // controls are shown.
            if (_instrument == null)
            {
                return Enumerable.Empty<IDocumentEditControlInfo>();
            }

            // Instruments without panel support show their channels.
            return new[] { (IDocumentEditControlInfo)CreatePanelsViewInformation() ?? new ChannelViewContainerViewInformation(this, _instrument) };
        }

        /// <summary>
        /// Returns null when the instrument lacks the Panels view type, which makes the caller fall
        /// back to the channel view.
        /// </summary>
        private TaskViewInformation CreatePanelsViewInformation()
        {
            return SupportPanelsView
                ? new TaskViewInformation(this, _instrument, Task.PanelPresentation)
                : null;
        }

        private void InitializeInstrument()
        {
            // The sequencer and poll timer are built on the scheduled activity manager and handed
            // to the instrument manager.
            IWorkSequencer workSequencer = WorkSequencer.CreateAsynchronousWorkSequencer(ScheduledActivityManager);
            var pollTimer = PollTimer.CreateAsynchronousPollTimer(workSequencer, true);
            var pinMapService = PinMapServiceHelpers.GetActivePinMapService(Envoy.Host);

            _taskInstrumentManager = new TaskInstrumentManager(
                workSequencer,
                pollTimer,
                DiscoveryCatalog,
                Task,
                InstrumentManager,
                Host.GetSharedExportedValue<UnifiedDeviceManager>(),
                pinMapService);

            _logger = _taskInstrumentManager.Logger;

            // On failure _instrument stays null, which makes CreateDefaultEditControls return an
            // empty list.
            if (_taskInstrumentManager.IsInstrumentCreationSuccessful)
            {
                OnInstrumentCreated(_taskInstrumentManager);
            }
        }

        private void OnInstrumentCreated(TaskInstrumentManager taskInstrumentManager)
        {
            // The order is: store the instrument, observe it, start state observation, then hook
            // task saves so SaveConfiguration can reach the instrument.
            _instrument = taskInstrumentManager.Instrument;
            _instrument.AddStateObserver(this);
            ObserveInstrumentState();

            Task.SaveConfiguration += SaveConfiguration;
        }

        private void FinalizeTaskDocument()
        {
            // Only the first call from Normal tears down; any later call just sets Finalized
            // again.
            if (State == TaskDocumentState.Normal)
            {
                State = TaskDocumentState.Finalizing;
                // Finalizing is set before anything is shut down, so OnStop calls raised during
                // teardown no longer clear IsRunning.
                _stateObserver?.StartFinalizing();
                foreach (var asyncDecimatedBuffer in _buffers)
                {
                    asyncDecimatedBuffer.Dispose();
                }

                if (_actionCollator != null)
                {
                    _actionCollator.Stop();
                    _actionCollator.Dispose();
                    _actionCollator = null;
                }

                // Disposing the manager shuts the instrument down and detaches it from device
                // discovery.
                _taskInstrumentManager?.Dispose();

                foreach (var viewModel in _instrumentViewModelList)
                {
                    viewModel.FinalizeViewModel();
                }

                // After clearing, InstrumentViewModel returns null.
                _instrumentViewModelList.Clear();
                FinalizeInstrumentStateObservation();

                if (Task != null)
                {
                    Task.SaveConfiguration -= SaveConfiguration;
                }
            }

            State = TaskDocumentState.Finalized;
        }

        private void SaveConfiguration(object sender, EventArgs e)
        {
            // The save is logged even when there is no instrument to save.
            _instrument?.SaveConfiguration();
            _logger.LogTaskSaved();
        }
    }
}
