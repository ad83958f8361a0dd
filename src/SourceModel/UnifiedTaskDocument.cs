using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.InstrumentFramework.DataCapture;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.Verification;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Strings = NationalInstruments.InstrumentFramework.Document.Resources.Strings;
using static NationalInstruments.InstrumentFramework.Converters.FileUtilities;
using System.ComponentModel;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.FeatureToggles;
using IFConvertersFeatureToggles = NationalInstruments.FeatureToggles.IFConvertersFeatureToggles;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
	/// <summary>
	/// Provides a unified view document implementation.
	/// </summary>
	[Export(typeof(UnifiedTaskDocument))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[DebuggerDisplay("{DocumentName} @ {StoragePath}")]
	public sealed class UnifiedTaskDocument : SourceFileDocument
	{
		#region Constructor

		/// <summary>
		/// Creates an instance of a UnifiedTaskDocument.
		/// </summary>
		/// <param name="host">The composition host.</param>
		/// <param name="envoy">The envoy.</param>
		public UnifiedTaskDocument(ICompositionHost host, Envoy envoy)
		{
			Host = host;
			Host.SatisfyImportsOnce(this);
			_finalized = false;
			_containerLayoutInformationViewModels = new List<ContainerLayoutInformationViewModel>();
			_hostedDocuments = new HashSet<Shell.Document>();
			ExportToTestStandShellCommand = new ShellRelayCommand(ExportTestStandConfigurationFileCommandHandler, CanExecuteExportTestStandConfigurationFile)
			{
				MenuParent = MenuPathCommands.FileMenu,
				UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:ExportTestStandConfigurationFile",
				LabelTitle = NationalInstruments.InstrumentFramework.Resources.Strings.ExportTestStandConfigurationFile,
				SmallImageSource = NationalInstruments.InstrumentFramework.Document.Resources.Images.exporttoteststand_16x16,
				LargeImageSource = NationalInstruments.InstrumentFramework.Document.Resources.Images.exporttoteststand_16x16,
			};
			ExportToTestStandCommand = new RelayCommand(_ => ExportTestStandConfigurationFileCommandHandler(null, null, null), _ => CanExecuteExportTestStandConfigurationFile(null, null, null));
			_undoRedoService = UndoRedo.GetUndoRedoService(envoy);

			UndoRedoCommands.InitializeUndoRedoCommandBindings(InputBindings);
		}

		#endregion Constructor

		#region Initalize

		/// <inheritdoc/>
		public override void InitializeToEnvoy(Envoy envoy)
		{
			base.InitializeToEnvoy(envoy);
			var documentTypeManager = Host.GetSharedExportedValue<IDocumentTypeManager>();
			foreach (var containerLayoutInformation in UnifiedTask.UnifiedTaskLayoutInformation.ContainersInLayoutInformation)
			{
				Envoy containerEnvoy = FindMatchingEnvoyForContainer(containerLayoutInformation);
				// In some situations containers might not load right away and will need to be loaded manually via
				// AddHostedDocumentForContainers after the document is fully loaded.
				if (documentTypeManager.GetDocumentTypeInfo(containerEnvoy) is not null)
				{
					var hostedDocument = DocumentManager.BindDocument(containerEnvoy);
					_hostedDocuments.Add(hostedDocument);
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Event for when the document is finished loading.
		/// </summary>
		public event EventHandler? DocumentLoaded;

		#endregion Events

		#region Public Properties

		/// <summary>
		/// Returns the definition as an instance of UnifiedTask.
		/// </summary>
		public UnifiedTask UnifiedTask
		{
			get { return (UnifiedTask)Definition; }
		}

		/// <summary>
		/// Returns the TestStand configuration file edit session if the task is being opened to fix an
		/// incomplete TestStand configuration file export. Returns null otherwise.
		/// </summary>
		internal ITestStandConfigurationFileEditSession? TestStandConfigurationFileEditSession { get; private set; }

		/// <summary>
		/// Returns true if the TestStand configuration file edit session is in progress. False otherwise.
		/// </summary>
		public bool TestStandEditModeInProgress => TestStandConfigurationFileEditSession is not null;

		/// <summary>
		/// Gets an ICommandEx that exports all hosted instruments to a TestStand configuration file.
		/// </summary>
		public ICommandEx ExportToTestStandShellCommand { get; }

		/// <summary>
		/// Gets a command that exports all hosted instruments to a TestStand configuration file.
		/// </summary>
		public ICommand ExportToTestStandCommand { get; }

		/// <summary>
		/// Returns all hosted instruments in the unified task document
		/// </summary>
		private IEnumerable<IInstrument> HostedInstruments
		{
			get
			{
				List<IInstrument> instruments = new List<IInstrument>();
				foreach (TaskDocument hostedTaskDocument in GetTaskDocuments())
				{
					instruments.Add(hostedTaskDocument.Instrument);
				}
				return instruments;
			}
		}

		/// <summary>
		/// Returns the HashSet containing hosted document
		/// </summary>
		public IEnumerable<Shell.Document> HostedDocuments
		{
			get => _hostedDocuments;
		}

		/// <summary>
		/// Gets the task document
		/// </summary>
		public IEnumerable<TaskDocument> GetTaskDocuments()
		{
			return _hostedDocuments.OfType<TaskDocument>();
		}

		/// <summary>
		/// Gets the plugin document
		/// </summary>
		public IEnumerable<IPanelPluginDocument> GetPanelPluginDocuments()
		{
			return _hostedDocuments.OfType<IPanelPluginDocument>();
		}

		/// <summary>
		/// Returns the TestStand Application Launcher
		/// </summary>
		[Import]
		private ITestStandApplicationLauncher TestStandApplicationLauncher { get; set; } = null!;

		#endregion Public Properties

		#region DocumentHasNoCountextBarContent

		/// <inheritdoc/>
		public override bool CanDuplicateTab()
		{
			return false;
		}

		#endregion DocumentHasNoCountextBarContent

		#region ToolBar

		/// <inheritdoc/>
		public override DocumentToolBarViewModel CreateToolBarViewModel()
		{
			return new DocumentToolBarViewModel();
		}

		/// <inheritdoc/>
		public override void Save()
		{
			// Saving is suppressed during TestStand edit mode, so the task file is not overwritten
			// while the configuration file is being fixed.
			if (TestStandEditModeInProgress == false)
			{
				base.Save();
			}
		}

		#endregion ToolBar

		#region Hosted documents
		private IHostedDocumentEditor CreateHostedDocumentEditor(Shell.Document hostedDocument, DocumentEditSite unifiedViewEditSite)
		{
			// This subscription is removed in OnContainerRemoved, when the container is replaced in
			// CreateContainerViewModel and when the containers are cleared at finalization.
			if (hostedDocument is INotifyPropertyChanged notifyingDocument)
			{
				notifyingDocument.PropertyChanged += OnPropertyChanged;
			}
			IHostedDocumentEditor hostedDocumentEditor = DocumentManager.CreateHostedEditor(hostedDocument, unifiedViewEditSite);

			// In edit mode, hosted instruments are switched to simulated external sessions and
			// each integration provider is told about edit mode before the editor is used.
			if (TestStandEditModeInProgress)
			{
				(hostedDocument as TaskDocument)?.Instrument?.UpdateExternalSessionOverride(ExternalSessionOverride.SimulatedWithExternalSessions);
				var integrationOperationsProvider = hostedDocument.QueryService<ITestStandIntegrationOperationsProvider>().FirstOrDefault();
				if (integrationOperationsProvider is not null)
				{
					integrationOperationsProvider.TestStandEditModeInProgress = TestStandEditModeInProgress;
				}
			}

			// This is the instrument editor view model associated with the task document
			if (hostedDocumentEditor.EditControl.ViewModel is TaskViewModel taskViewModel)
			{
				taskViewModel.ShouldRestrictDesiredSize = true;
			}

			return hostedDocumentEditor;
		}

		/// <summary>
		/// Every time the running state changes in a Task document the tab headers are updated.
		/// </summary>
		/// <param name="sender">The document sender</param>
		/// <param name="e">The argument containing the property that has changed</param>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only running-state changes matter. If any hosted task or plug-in is running, every
			// editor shows the running status; otherwise the status is cleared to empty.
			if (e.PropertyName == nameof(Shell.Document.IsRunning))
			{
				string status = string.Empty;
				if (GetTaskDocuments().Any(doc => doc.IsRunning) ||
					GetPanelPluginDocuments().Any(plugin => plugin.IsRunning))
				{
					status = Strings.Running;
				}

				foreach (var hostedEditor in Editors)
				{
					hostedEditor.Status = status;
				}
			}
		}

		/// <summary>
		/// Notify that the document has been loaded.
		/// </summary>
		public void OnDocumentLoaded()
		{
			NotifyDocumentLoaded();
		}

		/// <summary>
		/// For each hosted instrument in the unified task document, we generate the data capture post-task.
		/// </summary>
		public System.Threading.Tasks.Task CaptureSingleSfpDataAsync(DocumentEditSite site, FrameworkElement view, IInstrument instrument, DataCapturePreferences dataCapturePreferences)
		{
			string documentName = CreateDocumentNameForSingleInstrument(instrument);
			return CaptureDataAsync(site, view, documentName, instrument.ToEnumerable(), dataCapturePreferences);
		}

		/// <summary>
		/// For each hosted instrument in the unified task document, we generate the data capture post-task.
		/// </summary>
		public System.Threading.Tasks.Task CaptureUnifiedSfpDataAsync(DocumentEditSite site, FrameworkElement view, DataCapturePreferences dataCapturePreferences)
		{
			// NullInstrument placeholders are excluded. Capture is skipped entirely when no real
			// instrument remains.
			var hostedInstruments = HostedInstruments.NotOfType<NullInstrument, IInstrument>();

			return hostedInstruments.Any()
				? CaptureDataAsync(site, view, DocumentName, hostedInstruments, dataCapturePreferences)
				: System.Threading.Tasks.Task.CompletedTask;
		}

		/// <summary>
		/// Returns string containing all custom data capture messages
		/// </summary>
		public string GetDataCaptureNotificationPopupMessages(DataCaptureFormat dataFormat)
		{
			var messages = GetAllDataCaptureMessages(dataFormat);
			return string.Join("\n\n", messages);
		}

		/// <summary>
		/// Notify containers when the pin site aware preferences such as start native states have changed
		/// Clear the results tab data if no active session exists for selected site.
		/// </summary>
		public void NotifyPinSiteAwarePreferencesChanged()
		{
			foreach (var containerLayoutInformationViewModel in _containerLayoutInformationViewModels)
			{
				containerLayoutInformationViewModel?.InstrumentPanelsInstrumentViewModel?.OnPinSiteAwarePreferencesChanged();
			}
		}

		/// <summary>
		/// Notifies all documents of the site filter change to filter their pin map
		/// </summary>
		/// <param name="chosenSite">The site number that was selected in the <see cref="SiteSelectorView"/></param>
		public void NotifySiteFilterChanged(int chosenSite)
		{
			// With no valid pin map, neither documents nor the stored selected site are updated.
			if (!PinMapServiceHelpers.GetActivePinMapService(Host).FileIsValid)
			{
				return;
			}

			foreach (var document in _hostedDocuments)
			{
				OnSiteFilterChanged(document, chosenSite);
			}

			UnifiedTask.UpdateSelectedSite(chosenSite);
		}

		/// <summary>
		/// Determines which site filter method to call for <paramref name="document"/> based on its document type.
		/// </summary>
		private void OnSiteFilterChanged(Shell.Document document, int chosenSite)
		{
			var viewModel = document.Editors.FirstOrDefault()?.ViewModel as BaseDocumentEditControlViewModel;
			if (viewModel?.InstrumentViewModel is IInstrumentPanelsInstrumentViewModel instrumentPanelsViewModel)
			{
				instrumentPanelsViewModel.OnSiteFilterChanged(chosenSite);
			}

			if (document is IPanelPluginDocument panelPluginDocument)
			{
				// With the all-sites sentinel, plug-ins receive every site from the active pin map
				// instead of the sentinel value itself.
				var sites = chosenSite == AllSites ? PinMapServiceHelpers.GetActivePinMapService(Host).Sites : chosenSite.ToEnumerable();
				panelPluginDocument.OnSiteFilterChanged(sites);
			}
		}

		private IHostedDocumentEditor CreateModelForContainer(ContainerLayoutInformation containerLayoutInformation, DocumentEditSite unifiedViewEditSite)
		{
			Envoy containerEnvoy = PanelEnvoyCreator.CreateContainer(containerLayoutInformation, Envoy);
			var hostedDocument = DocumentManager.BindDocument(containerEnvoy);
			IHostedDocumentEditor hostedDocumentEditor = CreateHostedDocumentEditor(hostedDocument, unifiedViewEditSite);

			// The new envoy's name is written back as the identifier, which is how
			// FindMatchingEnvoyForContainer locates it after reload.
			containerLayoutInformation.Identifier = hostedDocumentEditor.Document.Envoy.Name.Last;
			return hostedDocumentEditor;
		}

		/// <summary>
		/// Gets the <see cref="IHostedDocumentEditor"/> associated with a <see cref="ContainerLayoutInformation"/>
		/// </summary>
		/// <param name="containerLayoutInformation">The container to find the document for</param>
		/// <returns>The document editor for a container layout element</returns>
		public IHostedDocumentEditor GetDocumentEditorForContainer(ContainerLayoutInformation containerLayoutInformation)
		{
			// Single throws unless exactly one view model matches the container.
			return _containerLayoutInformationViewModels
				.Single(x => x.ContainerLayoutInformation == containerLayoutInformation)
				.DocumentEditor!;
		}
		/// <summary>
		/// Adding Hosted Container document editor from the Container layout information
		/// </summary>
		/// <param name="containerLayoutInformation">Container Layout Information received from Container</param>
		/// <param name="unifiedTaskViewModel">The Unified task document's view model</param>
		/// <param name="unifiedViewEditSite">The actual document edit site that is the editor</param>
		internal async System.Threading.Tasks.Task AddHostedDocumentForContainerAsync(ContainerLayoutInformation containerLayoutInformation, UnifiedTaskViewModel unifiedTaskViewModel, DocumentEditSite unifiedViewEditSite)
		{
			Envoy containerEnvoy = FindMatchingEnvoyForContainer(containerLayoutInformation);
			var hostedDocument = DocumentManager.BindDocument(containerEnvoy);
			// Remote device servers are connected before the editor is created. Only the first
			// server of the device list is considered.
			await ConnectRemoteDevicesAsync(hostedDocument);
			IHostedDocumentEditor hostedDocumentEditor = CreateHostedDocumentEditor(hostedDocument, unifiedViewEditSite);
			CreateContainerViewModel(containerLayoutInformation, unifiedTaskViewModel, hostedDocumentEditor);
		}

		/// <summary>
		/// Gets the filename for the embedded instrument panels editor represented by the provided <paramref name="instrumentViewModel"/>.
		/// </summary>
		/// <param name="instrumentViewModel">The instrumentViewModel for an embedded instrument panels editor. Gives null if the instrument view model is not found in any containers.</param>
		internal string? GetContainerLayoutInstrumentName(IInstrumentPanelsInstrumentViewModel instrumentViewModel)
		{
			var containerRecord = _containerLayoutInformationViewModels
				.SingleOrDefault(x => x.InstrumentPanelsInstrumentViewModel == instrumentViewModel);
			return containerRecord?.ContainerLayoutInformation.Type;
		}

		/// <summary>
		/// Finds the container editor for the provided <paramref name="instrumentViewModel"/>.
		/// </summary>
		/// <param name="instrumentViewModel">The instrumentViewModel for an embedded instrument panels editor. Gives an empty visual if the instrument view model is not found in any containers.</param>
		/// <returns>The <see cref="PlatformVisual"/> associated with the embedded instrument panels editor, or an empty visual if one does not exist.</returns>
		internal PlatformVisual GetEditorForInstrumentViewModel(IInstrumentPanelsInstrumentViewModel instrumentViewModel)
		{
			var editor = _containerLayoutInformationViewModels
				.SingleOrDefault(x => x.InstrumentPanelsInstrumentViewModel == instrumentViewModel)
				?.DocumentEditor?.Editor;
			// A null editor is converted to PlatformVisual to represent an empty visual.
			return editor ?? (PlatformVisual)(DependencyObject?)null;
		}

		/// <summary>
		/// Real time update triggered from layout tab editor instrument added.
		/// </summary>
		/// <param name="containerLayoutInformation">the added container</param>
		/// <param name="unifiedTaskViewModel">The Unified task document's view model</param>
		/// <param name="unifiedViewEditSite">The document edit site that hosts the tabbed EditControl.</param>
		internal void OnContainerAdded(ContainerLayoutInformation containerLayoutInformation, UnifiedTaskViewModel unifiedTaskViewModel, DocumentEditSite unifiedViewEditSite)
		{
			// If the container exists in layout tab, don't create a new document editor.
			if (_containerLayoutInformationViewModels.SingleOrDefault(x => x.ContainerLayoutInformation.IsEquivalent(containerLayoutInformation)) is not null)
			{
				return;
			}

			IHostedDocumentEditor hostedDocumentEditor = CreateModelForContainer(containerLayoutInformation, unifiedViewEditSite);
			CreateContainerViewModel(containerLayoutInformation, unifiedTaskViewModel, hostedDocumentEditor);
			// The layout is persisted after every add or remove so the saved JSON matches the
			// containers held here.
			UnifiedTask.ExportLayoutInformationToJson();
		}

		/// <summary>
		/// Notify layout tab about instrument removed from unified task document
		/// </summary>
		/// <param name="containerLayoutInformation">container layout information received from panel container</param>
		internal void OnContainerRemoved(ContainerLayoutInformation containerLayoutInformation)
		{
			var container = _containerLayoutInformationViewModels.SingleOrDefault(x => x.ContainerLayoutInformation.IsEquivalent(containerLayoutInformation));
			if (container is null)
			{
				return;
			}

			// Removal order matters: the document is unhooked from the hosted set and the list
			// before its editor and embedded envoy are cleaned up.
			_hostedDocuments.Remove(container.DocumentEditor!.Document);
			_containerLayoutInformationViewModels.Remove(container);
			container.DocumentEditor.Document.PropertyChanged -= OnPropertyChanged;
			container.CleanupEditorAndEmbeddedEnvoy(); // remove from project tab
			UnifiedTask.ExportLayoutInformationToJson();
		}

		/// <summary>
		/// Notify container when sfp changes like add a device
		/// </summary>
		/// <param name="parent">instrument</param>
		/// <param name="deviceLayoutInformation">device information</param>
		internal void OnDeviceAdded(ContainerLayoutInformation parent, DeviceLayoutInformation deviceLayoutInformation)
		{
			var containerViewModel = _containerLayoutInformationViewModels.SingleOrDefault(x => x.ContainerLayoutInformation.IsEquivalent(parent));
			if (containerViewModel is null)
			{
				return;
			}
			if (containerViewModel.DocumentEditor!.Document is TaskDocument instrumentDocument)
			{
				DeviceIdentificationInformation deviceIdentificationInformation = new DeviceIdentificationInformation(deviceLayoutInformation.Name, deviceLayoutInformation.ProductIdentifier);
				instrumentDocument.AddDevicesInInstrument(new List<DeviceIdentificationInformation>() { deviceIdentificationInformation });
			}
		}

		/// <summary>
		/// Notify container when sfp changes like remove a device
		/// </summary>
		/// <param name="parent">instrument</param>
		/// <param name="deviceLayoutInformation">device information</param>
		internal void OnDeviceRemoved(ContainerLayoutInformation parent, DeviceLayoutInformation deviceLayoutInformation)
		{
			var containerViewModel = _containerLayoutInformationViewModels.SingleOrDefault(x => x.ContainerLayoutInformation.IsEquivalent(parent));
			if (containerViewModel is null)
			{
				return;
			}
			if (containerViewModel.DocumentEditor!.Document is TaskDocument instrumentDocument)
			{
				DeviceIdentificationInformation deviceIdentificationInformation = new DeviceIdentificationInformation(deviceLayoutInformation.Name, deviceLayoutInformation.ProductIdentifier);
				instrumentDocument.RemoveDevicesInInstrument(new List<DeviceIdentificationInformation>() { deviceIdentificationInformation });
			}
		}

		/// <summary>
		/// Determines if the container for the given instrumentViewModel can be deleted from the layout
		/// </summary>
		/// <param name="instrumentViewModel">The instrument to be deleted</param>
		/// <returns>True if the container is allowed to be deleted from the layout, false otherwise</returns>
		internal bool CanDeleteContainerLayout(IInstrumentPanelsInstrumentViewModel? instrumentViewModel)
		{
			if (instrumentViewModel == null)
			{
				return false;
			}

			var container = _containerLayoutInformationViewModels.SingleOrDefault(x => x.InstrumentPanelsInstrumentViewModel == instrumentViewModel);
			// Null covers both an unknown view model and a top-level container. Neither can be
			// deleted.
			if (container?.ContainerLayoutInformation.Parent is null)
			{
				// Container does not exist or its parent is null(meaning it is top level)
				return false;
			}

			if (container.ContainerLayoutInformation.PanelPresentation == PanelPresentation.Tab)
			{
				// Something bad happens if the last tab container is deleted so don't allow it.
				if (UnifiedTask.UnifiedTaskLayoutInformation.ContainersInLayoutInformation.Where(x => x.PanelPresentation == PanelPresentation.Tab).HasExactly(1))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Performs the operation to delete the given container for the instrumentViewModel from the layout
		/// </summary>
		/// <param name="instrumentViewModel">The instrument to be deleted</param>
		internal void DeleteContainerLayout(IInstrumentPanelsInstrumentViewModel instrumentViewModel)
		{
			var container = _containerLayoutInformationViewModels.SingleOrDefault(x => x.InstrumentPanelsInstrumentViewModel == instrumentViewModel);
			container?.DeleteContainerLayout();
		}

		/// <summary>
		/// Used by unified task tab to remove device from containers in sync.
		/// </summary>
		internal void SynchronizeDeviceLayoutInformationInContainers()
		{
			foreach (var containerLayoutInformationViewModel in _containerLayoutInformationViewModels)
			{
				containerLayoutInformationViewModel.SynchronizeDeviceLayoutInformation();
			}
		}

		/// <summary>
		/// Return true if the pin map is active and any selected site is all sites
		/// </summary>
		internal bool IsFilterSetToAllSites()
		{
			// True when the pin map is active and any selected site is the all-sites sentinel.
			return PinMapServiceHelpers.GetActivePinMapService(Host).IsActive && UnifiedTask is not null
				&& UnifiedTask.UnifiedTaskPinAwareInformation.SelectedSites.Any(v => v == AllSites);
		}
		#endregion Hosted documents

		#region Export TestStand Configuration
		/// <summary>
		/// Returns true if ExportTestStandConfigurationFile should be shown, false otherwise
		/// </summary>
		/// <returns>True if ExportTestStandConfigurationFile should be shown, false otherwise</returns>
		internal bool CanShowExportTestStandConfigurationFile()
		{
			// A task document or unified task with no integration support is considered
			// not in the TestStand edit mode. In this situation, ExportTestStandConfigurationFile will
			// be shown in the UI if all hosted instruments have TestStand integration support.

			// When a user is opening a task or unified task to fix the incomplete sfp.
			// TestStand ExportTestStandConfigurationFile will be
			// shown in the UI if all hosted instruments have TestStand integration support.

			// The exception is if the task or unified task is in "TestStand edit mode".

			// When a user is opening a task or unified task to fix the incomplete sfp generated by TestStandExport , we want to export the configuration file and
			// nothing else. The UI is disabled while in TestStand edit mode so it should not be possible to call hostedDocumentEditor.CanExecute()
			// for tasks hosted in a unified task.  This means that a task is not allowed to be opened as opposed to unified task.

			if (TestStandEditModeInProgress)
			{
				// The export command stays hidden during edit mode. Export then happens only
				// through FinishEditingTestStandConfigurationFile.
				return false;
			}
			if (!TestStandApplicationLauncher.IsApplicationInstalled && !IFConvertersFeatureToggles.IsAllowExportToTestStandWithoutInstallationEnabled)
			{
				return false;
			}
			// One integration-capable hosted document is enough to show the command; it does not
			// require all of them.
			foreach (var testStandIntegrationOperationsProvider in CollectTestStandIntegrationOperationsProviders())
			{
				if (testStandIntegrationOperationsProvider.TestStandIntegrationOperations.IsIntegrationSupported)
				{
					return true;
				}
			}
			return false;
		}

		private async System.Threading.Tasks.Task ConnectRemoteDevicesAsync(Shell.Document document)
		{
			if (document is not TaskDocument taskDocument)
			{
				return;
			}

			IGrpcDeviceServerManager? grpcDeviceServerManager = Host.GetSharedExportedValue<IGrpcDeviceServerManager>();
			var servers = new DeviceListInformation(null, taskDocument.Task.DeviceList, true).GetServersForDevices();
			if (servers.Any())
			{
				var server = servers.First();
				if (server.IsRemote)
				{
					await grpcDeviceServerManager.ConnectAsync(server);
				}
			}
		}

		private bool ExportTestStandConfigurationFile(string? fileName, string exportDirectory, bool launchApplicationAfterExport, Predicate<IChannel> filter)
		{
			// With no configured name, the default format is expanded with the current time and
			// document name.
			if (string.IsNullOrEmpty(fileName))
			{
				fileName = ConvertFilenameWithKeywords(ExportTestStandConfigurationPreferences.DefaultConfigurationNameFormat, DateTime.Now, DocumentName);
			}
			var testStandIntegrationOperationsProviders = CollectTestStandIntegrationOperationsProviders();
			// The export is skipped and false is returned when no hosted document offers TestStand
			// integration.
			return testStandIntegrationOperationsProviders.Any() && ExportTestStandConfigurationFile(fileName, exportDirectory, testStandIntegrationOperationsProviders, launchApplicationAfterExport, filter);
		}

		/// <summary>
		/// Creates a session that allows a TestStand configuration file to be edited and exported.
		/// </summary>
		/// <param name="session">The <see cref="ITestStandConfigurationFileEditSession"/> that allows TestStand configuration file editing.</param>
		public void StartEditingTestStandConfigurationFile(ITestStandConfigurationFileEditSession session)
		{
			// Only one edit session may exist at a time. A second call overwrites the first after
			// the assert.
			Log.Assert(TestStandConfigurationFileEditSession is null, "A TestStand edit session already exists");
			TestStandConfigurationFileEditSession = session;
		}

		/// <summary>
		/// Completes the TestStand edit session by saving the configuration file and exiting the edit mode
		/// </summary>
		/// <param name="saveConfiguration">If true, saves the configuration file once the editing is complete.</param>
		public void FinishEditingTestStandConfigurationFile(bool saveConfiguration)
		{
			if (saveConfiguration)
			{
				// Requires an active edit session. The null-forgiving operator means calling this
				// with saveConfiguration true and no session throws.
				var fileName = LongPath.GetFileNameWithoutExtension(TestStandConfigurationFileEditSession!.StoragePath);
				var exportDirectory = LongPath.GetDirectoryName(TestStandConfigurationFileEditSession.StoragePath);
				var siteForExport = TestStandConfigurationFileEditSession.ExportedSiteNumber;
				NotifySiteFilterChanged(siteForExport);
				// The site filter is applied before export so the hosted panels reflect the
				// exported site. A successful export returns here; the session is then closed by
				// the exporter's completion callback. Only a declined save or a failed export
				// closes it directly below.
				if (ExportTestStandConfigurationFile(fileName, exportDirectory, launchApplicationAfterExport: false, channel => channel.IsSelectedSiteOrSystemPin(siteForExport)))
				{
					return;
				}
			}
			// Closes and clears the edit session, which ends TestStand edit mode and re-enables
			// Save.
			FinalizeTestStandExportOrEdit();
		}
		#endregion Export TestStand Configuration

		#region Halt Task
		/// <summary>
		/// Returns a task that completes until either the instruments task is cancelled or pending updates and queries are completed.
		/// </summary>
		/// <param name="cancellationToken">token that allows the updates and queries to cancel early.</param>
		/// <returns>task to await for pending instrument updates and queries</returns>
		public System.Threading.Tasks.Task WaitForPendingUpdatesAndQueriesAsync(CancellationToken cancellationToken)
		{
			return System.Threading.Tasks.Task.WhenAll(HostedInstruments.Select(instrument => WaitForPendingUpdatesAndQueriesAsync(instrument, cancellationToken)).ToArray());
		}

		private async System.Threading.Tasks.Task WaitForPendingUpdatesAndQueriesAsync(IInstrument instrument, CancellationToken cancellationToken)
		{
			// Polls every 10 ms until the instrument is idle or cancellation is requested.
			// Cancellation during the delay throws TaskCanceledException.
			while ((instrument.IsUpdatingOrUpdated || instrument.IsQueryingOrQueried) && !cancellationToken.IsCancellationRequested)
			{
				await System.Threading.Tasks.Task.Delay(10, cancellationToken);
			}
		}

		/// <summary>
		/// Stops all outputs on the hosted task documents and panel plugin documents.
		/// </summary>
		public void StopAllOutputs()
		{
			foreach (var taskDocument in GetTaskDocuments())
			{
				taskDocument.Instrument.StopAllOutputs();
			}

			foreach (var panelDocument in GetPanelPluginDocuments())
			{
				panelDocument.StopAllOutputs();
			}
		}

		internal bool SupportsCaptureSfpData()
		{
			return GetTaskDocuments().Any(taskDocument => taskDocument.SupportsCaptureData);
		}
		#endregion Halt Task

		#region Commands

		/// <inheritdoc/>
		protected override void FinalizeCloseInternal(bool removeFromProject)
		{
			// Hosted editors are cleaned up before the base close runs.
			FinalizeUnifiedTaskDocument();
			base.FinalizeCloseInternal(removeFromProject);
		}

		/// <inheritdoc/>
		protected override void CreateCommandContentForDocument(ICommandPresentationContext context)
		{
			base.CreateCommandContentForDocument(context);
			using (ShellCommands.AddMenuContent(context))
			{
				context.Add(new ShellCommandInstance(ExportToTestStandShellCommand) { Weight = 0.65 } );
				context.Add(new ShellCommandInstance(UndoRedoCommands.UndoCommand));
				context.Add(new ShellCommandInstance(UndoRedoCommands.RedoCommand));
			}
		}

		/// <inheritdoc/>
		protected override IEnumerable<IDocumentEditControlInfo> CreateDefaultEditControls()
		{
			// Layouts or pin data saved in an incompatible format show a version error view
			// instead of the editor.
			if (UnifiedTask.UnifiedTaskLayoutInformation.CreatedFromIncompatiblePersistenceFormat ||
				UnifiedTask.UnifiedTaskPinAwareInformation.CreatedFromIncompatiblePersistenceFormat)
			{
				var host = Envoy.Host;
				if (host != null)
				{
					return ShellUtilities.CreateApplicationVersionErrorDocumentInformation(Host.GetSharedExportedValue<IApplicationFeatureSet>().ApplicationDisplayName, this);
				}
			}
			return
				new[]
				{
					new UnifiedTaskViewInformation(this),
				};
		}
		
		private static Envoy AddLinkToProject(ICompositionHost host, string filePath)
		{
			var project = host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
			
			// The file link is added inside a committed transaction marked as affecting the source
			// file.
			using (IActiveTransaction transaction = project.TransactionManager.BeginTransaction("Add file link to project.", TransactionPurpose.AffectsSourceFile))
			{
				var fileEnvoy = project.AddExistingFile(null, filePath);
				transaction.Commit();
				return fileEnvoy;
			}
		}

		private static bool TryGetDataCaptureFilename(DataCapturePreferences dataCapturePreferences, string documentName, out string path)
		{
			string dataCaptureDirectory = dataCapturePreferences.DefaultDirectory.CurrentValue;
			path = string.Empty;
			if (!string.IsNullOrEmpty(dataCaptureDirectory))
			{
				path = ConvertFilenameWithKeywords(dataCapturePreferences.FilePrefix.CurrentValue, DateTime.Now, documentName);
				path = LongPath.Combine(dataCaptureDirectory, path);
				return true;
			}

			return false;
		}

		private static void HighlightFileInProjectPane(ICompositionHost host, DocumentEditSite site, Envoy fileEnvoy)
		{
			if (fileEnvoy is not null)
			{
				ProjectItemViewModel projectItemViewModel = ProjectExplorerViewModelUtilities.GetProjectItemViewModel(fileEnvoy, site);
				if (projectItemViewModel is not null)
				{
					site.ShowToolWindow(StandardToolWindowIDs.ProjectExplorerWindowID, true);
					host.BeginInvoke(AsyncTaskPriority.Medium, projectItemViewModel.FlashHighlight, "HighlightFileInProjectPane");
				}
			}
		}

		private void AddFilesToProject(
			DataCapturePreferences dataCapturePreferences,
			DocumentEditSite site,
			string pathToPngFile,
			string prefixToTdmsFilePaths,
			string prefixToCsvFilePaths)
		{
			var fileEnvoysToAdd = new List<Envoy>();

			// Project files are generated before custom data capture so we can add files here
			if (CanAddToProject(pathToPngFile, dataCapturePreferences.ImageFormat.CurrentValue, DataCaptureFormat.Png))
			{
				fileEnvoysToAdd.Add(AddLinkToProject(Host, pathToPngFile));
			}
			// Both searches run in the capture directory. Only the first added file is highlighted
			// and optionally revealed in the folder.
			var csvFiles = GetMatchingFiles(dataCapturePreferences.DefaultDirectory.CurrentValue, prefixToCsvFilePaths, _csvOrJsonExtensions);
			var tdmsFiles = GetMatchingFiles(dataCapturePreferences.DefaultDirectory.CurrentValue, prefixToTdmsFilePaths, _tdmsExtensions);
			foreach (var capturedFile in csvFiles.Concat(tdmsFiles))
			{
				fileEnvoysToAdd.Add(AddLinkToProject(Host, capturedFile));
			}

			if (fileEnvoysToAdd.Any())
			{
				var fileEnvoy = fileEnvoysToAdd.First();
				HighlightFileInProjectPane(Host, site, fileEnvoy);
				if (dataCapturePreferences.OpenLocationAfterCapture.CurrentValue)
				{
					ProjectExplorerViewModelUtilities.OpenFolderAndSelectFile(fileEnvoy.GetFilePath());
				}
			}
		}

		private void FinalizeTestStandExportOrEdit()
		{
			TestStandConfigurationFileEditSession?.Close();
			TestStandConfigurationFileEditSession = null;
		}

		private void FinalizeUnifiedTaskDocument()
		{
			// Guarded so a repeated close does not clean up editors twice or clear the undo stacks
			// again.
			if (!_finalized)
			{
				foreach (var container in _containerLayoutInformationViewModels)
				{
					container.DocumentEditor!.Document.PropertyChanged -= OnPropertyChanged;
					container.CleanupEditor();
				}
				_containerLayoutInformationViewModels.Clear();
				_hostedDocuments.Clear();

				_undoRedoService?.ClearStacks();
			}
			_finalized = true;
		}

		#endregion Commands

		#region Private Methods
		private bool CanAddToProject(string absoluteFilePath, DataCaptureFormat formatFromPreference, DataCaptureFormat format)
		{
			// A PNG is added only when it exists and PNG is the chosen image format.
			return LongPathFile.Exists(LongPath.EnsureLongPathCompatible(absoluteFilePath)) && (formatFromPreference == format);
		}

		private void CreateContainerViewModel(ContainerLayoutInformation containerLayoutInformation, UnifiedTaskViewModel unifiedTaskViewModel, IHostedDocumentEditor hostedDocumentEditor)
		{
			// If a container with the same identifier exists, dispose of the edit control, and update the references
			// so we can use the updated view model instrument identifier as a means to get to view model related to
			// layout information.

			var existingContainerViewModel = _containerLayoutInformationViewModels.FirstOrDefault(layout => layout.ContainerLayoutInformation == containerLayoutInformation);
			// A container seen again replaces its previous entry. The old editor is cleaned up so
			// that hosted documents and view models stay one-to-one.
			if (existingContainerViewModel != null)
			{
				_hostedDocuments.Remove(existingContainerViewModel.DocumentEditor!.Document);
				existingContainerViewModel.DocumentEditor.Document.PropertyChanged -= OnPropertyChanged;
				_containerLayoutInformationViewModels.Remove(existingContainerViewModel);
				existingContainerViewModel.CleanupEditor();
			}

			var containerViewModel = new ContainerLayoutInformationViewModel(containerLayoutInformation, hostedDocumentEditor, unifiedTaskViewModel);
			_containerLayoutInformationViewModels.Add(containerViewModel);
			_hostedDocuments.Add(hostedDocumentEditor.Document);

			// New containers adopt the current site filter only when the pin map file is valid.
			if (PinMapServiceHelpers.GetActivePinMapService(Host).FileIsValid)
			{
				// With no site selected, the all-sites sentinel is used, so a new container starts
				// unfiltered.
				var chosenSite = UnifiedTask.UnifiedTaskPinAwareInformation.SelectedSites.FirstOrDefault(AllSites);
				OnSiteFilterChanged(hostedDocumentEditor.Document, chosenSite);
			}
		}

		/// <summary>
		/// Captures data for the task. This includes the .png of the task, along custom data capture
		/// requests from any hosted instrument.
		/// </summary>
		/// <param name="site">The document edit site containing the document which data capture is occurring on.</param>
		/// <param name="view">A framework element to capture a png image from.</param>
		/// <param name="documentName">The document name to embed in data capture file names.</param>
		/// <param name="hostedInstruments">One or more hosted instruments associated with the document</param>
		/// <param name="dataCapturePreferences">The current data capture preferences</param>
		private async System.Threading.Tasks.Task CaptureDataAsync(DocumentEditSite site, FrameworkElement view, string documentName, IEnumerable<IInstrument> hostedInstruments, DataCapturePreferences dataCapturePreferences)
		{
			string pathToPngFile = string.Empty;
			string pathToTdmsFile = string.Empty;
			string prefixToTdmsFilePaths = string.Empty;
			string prefixToCsvFilePaths = string.Empty;
			var dataCaptureWorkProviders = new List<IDataCaptureWorkProvider>();
			try
			{
				// An empty capture directory means capture is off, so the method returns without
				// writing anything.
				if (!TryGetDataCaptureFilename(dataCapturePreferences, documentName, out var path))
				{
					return;
				}

				string dataCaptureDirectory = dataCapturePreferences.DefaultDirectory.CurrentValue;
				if (dataCapturePreferences.ImageFormat.CurrentValue == DataCaptureFormat.Png)
				{
					pathToPngFile = path + DataCapturePreferences.FileExtensionForDataCaptureFormat[dataCapturePreferences.ImageFormat.CurrentValue];
					// A unique path keeps an earlier capture with the same expanded name from
					// being overwritten.
					pathToPngFile = GetUniqueFilePath(pathToPngFile);
					ScreenshotUtility.GenerateScreenshotFile(view, pathToPngFile);
				}
				if (dataCapturePreferences.DataFormat.CurrentValue == DataCaptureFormat.Tdms)
				{
					pathToTdmsFile = path + DataCapturePreferences.FileExtensionForDataCaptureFormat[dataCapturePreferences.DataFormat.CurrentValue];
					pathToTdmsFile = GetUniqueFilePath(pathToTdmsFile);
					// The TDMS file name without extension becomes the pattern later used to find
					// capture files to add to the project.
					prefixToTdmsFilePaths = LongPath.GetFileNameWithoutExtension(pathToTdmsFile);
					if (!string.IsNullOrEmpty(pathToTdmsFile))
					{
						dataCaptureWorkProviders.Add(DataCaptureUtilities.CreateTdmsDataCaptureWorkProvider(Host, pathToTdmsFile));
					}
				}
				else if (dataCapturePreferences.DataFormat.CurrentValue == DataCaptureFormat.Csv)
				{
					prefixToCsvFilePaths = GetPrefixToCsvFilePaths(dataCapturePreferences, documentName);
					if (!string.IsNullOrEmpty(prefixToCsvFilePaths))
					{
						dataCaptureWorkProviders.Add(DataCaptureUtilities.CreateCsvDataCaptureWorkProvider(dataCaptureDirectory, prefixToCsvFilePaths));
					}
				}

				if (dataCapturePreferences.DataFormat.CurrentValue != DataCaptureFormat.None)
				{
					foreach (var instrument in hostedInstruments)
					{
						if (instrument is ICustomDataCapture customInstrument)
						{
							IList<IDataItem> dataItems = new List<IDataItem>();
							instrument.CollectDataForDataCapture(dataItems);
							var allowedExtensions = new List<string>()
									{
										DataCapturePreferences.FileExtensionForDataCaptureFormat[DataCaptureFormat.Csv],
										DataCapturePreferences.FileExtensionForDataCaptureFormat[DataCaptureFormat.Tdms]
									};
							// Custom-capturing instruments get a prefix unique across both CSV and
							// TDMS files. That prefix then replaces both search prefixes, so only
							// the last instrument's files are added to the project.
							prefixToCsvFilePaths = GetPrefixToFilePaths(dataCapturePreferences, documentName, allowedExtensions);
							prefixToTdmsFilePaths = prefixToCsvFilePaths;
							DataCaptureFormat dataFormat = dataCapturePreferences.DataFormat.CurrentValue;
							await customInstrument.PerformCustomDataCaptureAsync(site.Host, dataCaptureDirectory, prefixToCsvFilePaths, dataFormat);
						}
					}
				}

				// The shared capture runs after the custom captures. Files are linked to the
				// project only once it completes.
				await DataCaptureUtilities.CreateDataCapture(site.Host.GetSharedExportedValue<IScheduledActivityManager>(), pathToTdmsFile, prefixToCsvFilePaths, dataCaptureWorkProviders).CaptureDataAsync(hostedInstruments);
				AddFilesToProject(dataCapturePreferences, site, pathToPngFile, prefixToTdmsFilePaths, prefixToCsvFilePaths);
			}
			catch (Exception e) when (Core.ExceptionHelper.ShouldExceptionBeCaught(e))
			{
				// Only I/O and access errors show a message. Other exceptions go on to the caller,
				// so a failed capture is not taken for a finished one.
				if (e is UnauthorizedAccessException || e is System.IO.IOException)
				{
					Core.NIMessageBox.Show(string.Format(NationalInstruments.InstrumentFramework.Resources.Strings.DataCaptureIOError, dataCapturePreferences.DefaultDirectory.CurrentValue));
				}
				else
				{
					throw;
				}
			}
		}

		private string GetPrefixToCsvFilePaths(DataCapturePreferences dataCapturePreferences, string documentName)
		{
			return GetPrefixToFilePaths(dataCapturePreferences, documentName, _csvOrJsonExtensions);
		}

		private string GetPrefixToFilePaths(DataCapturePreferences dataCapturePreferences, string documentName, IEnumerable<string> allowedExtensions)
		{
			var filePrefix = ConvertFilenameWithKeywords(dataCapturePreferences.FilePrefix.CurrentValue, DateTime.Now, documentName);
			var directory = dataCapturePreferences.DefaultDirectory.CurrentValue;
			
			return GetUniqueFilePrefix(filePrefix, directory, allowedExtensions);
		}

		/// <summary>
		/// Appends " (2)", " (3)", … to the original prefix until no file in the directory contains
		/// it with an allowed extension. For example, "Capture" becomes "Capture (2)" when
		/// "Capture.csv" already exists. The counter is pre-incremented, so " (1)" is never
		/// produced.
		/// </summary>
		private string GetUniqueFilePrefix(string prefix, string parentDirectory, IEnumerable<string> allowedExtensions)
		{
			var count = 1;
			var initialPrefix = prefix;
			while (GetMatchingFiles(parentDirectory, prefix, allowedExtensions).Count > 0)
			{
				prefix = $"{initialPrefix} ({++count})";
			}
			return prefix;
		}

		private IReadOnlyCollection<string> GetMatchingFiles(string parentDirectoryToSearch, string keywordToMatch, IEnumerable<string> allowedExtensions)
		{
			// if keywordToMatch is empty, we can assume that the user does not want to do a data capture, so we will do a no-op.
			if (string.IsNullOrEmpty(keywordToMatch))
			{
				return Array.Empty<string>();
			}

			// The match is a prefix match: a top-level file counts only when its name starts with
			// the keyword.
			var pattern = keywordToMatch + "*";
			return LongPathDirectory.GetFiles(parentDirectoryToSearch, pattern, SearchOption.TopDirectoryOnly)
									.Where(file => allowedExtensions.Contains(LongPath.GetExtension(file)))
									.ToList();
		}

		private string CreateDocumentNameForSingleInstrument(IInstrument instrument)
		{
			instrument.VerifyArgumentIsNotNull(nameof(instrument));
			// Characters that are invalid in file names are replaced with spaces. For example,
			// "A/B" becomes "A B", giving "Doc A B.ext" for the document "Doc.ext".
			string formattedInstrumentName = string.Join(" ", instrument.Memento.Name.CurrentValue.Split(LongPath.GetInvalidFileNameChars()));
			return LongPath.GetFileNameWithoutExtension(DocumentName) + " " + formattedInstrumentName + LongPath.GetExtension(DocumentName);
		}

		private IEnumerable<ITestStandIntegrationOperationsProvider> CollectTestStandIntegrationOperationsProviders()
		{
			foreach (var hostedDocument in _hostedDocuments)
			{
				var operationsProvider = hostedDocument.QueryService<ITestStandIntegrationOperationsProvider>().FirstOrDefault();
				if (operationsProvider is not null)
				{
					yield return operationsProvider;
				}
			}
		}

		private bool ExportTestStandConfigurationFile(string documentName, string exportDirectory, IEnumerable<ITestStandIntegrationOperationsProvider> testStandIntegrationOperationsProviders, bool launchApplicationAfterExport, Predicate<IChannel> filter)
		{
			var testStandConfigurationFileExporter = new TestStandConfigurationFileExporter(Host, TestStandApplicationLauncher, documentName, exportDirectory, ".sfp", Envoy.GetDocumentAsString(), launchApplicationAfterExport, filter);
			// FinalizeTestStandExportOrEdit is passed as the completion callback, so an edit
			// session ends when export finishes.
			return testStandConfigurationFileExporter.ExportConfigurationFile(testStandIntegrationOperationsProviders, null, FinalizeTestStandExportOrEdit);
		}
		private void NotifyDocumentLoaded()
		{
			DocumentLoaded?.Invoke(this, EventArgs.Empty);
		}

		private ExportTestStandConfigurationViewModel CreateExportTestStandConfigurationViewModel(int activeSite)
		{
			var icon = Host.GetSharedExportedValue<IApplicationFeatureSet>().ApplicationIcon;
			if (IFConvertersFeatureToggles.IsPinCentricTestStandExportEnabled && PinMapServiceHelpers.GetActivePinMapService(Host).FileIsValid)
			{
				return new PinCentricExportTestStandConfigurationViewModel(DocumentName, icon, Project.GetProject(Envoy), PinMapServiceHelpers.GetActivePinMapService(Host), channel => channel.IsSelectedSiteOrSystemPin(activeSite));
			}
			else
			{
				return new SessionCentricExportTestStandConfigurationViewModel(DocumentName, icon, TestStandApplicationLauncher.GetExportDirectoryPath());
			}
		}

		private void ExportTestStandConfigurationFileCommandHandler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			// With no site selected the all-sites sentinel is used, so the export filter keeps
			// every site.
			var activeSite = UnifiedTask.UnifiedTaskPinAwareInformation.SelectedSites.FirstOrDefault(AllSites);
			var exportTestStandConfigurationViewModel = CreateExportTestStandConfigurationViewModel(activeSite);
			var testStandIntegrationOperationsProviders = CollectTestStandIntegrationOperationsProviders();
			exportTestStandConfigurationViewModel.InitializeData(testStandIntegrationOperationsProviders);
			var exportTestStandConfigurationView = new ExportTestStandConfigurationView(exportTestStandConfigurationViewModel);
			try
			{
				// Observation is stopped in the finally block so the view model stops tracking
				// instruments even if the dialog throws.
				exportTestStandConfigurationViewModel.StartInstrumentStateObservation();
				exportTestStandConfigurationView.ShowDialog();
			}
			finally
			{
				exportTestStandConfigurationViewModel.StopInstrumentStateObservation();
			}
			// Nothing is exported unless the dialog was accepted. Usage is logged only after an
			// export attempt, whatever its outcome.
			if (exportTestStandConfigurationView.DialogResult == true)
			{
				ExportTestStandConfigurationFile(
					exportTestStandConfigurationViewModel.ConfigurationName,
					exportTestStandConfigurationViewModel.ExportDirectoryString,
					exportTestStandConfigurationViewModel.LaunchTestStandAfterExport,
					channel => channel.IsSelectedSiteOrSystemPin(activeSite));
				CeipLogger.UnifiedTaskUsageLoggerInstance.LogExportToTestStandUsed();
			}
		}

		private bool CanExecuteExportTestStandConfigurationFile(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
		{
			var canShowExportTestStandConfigurationFile = CanShowExportTestStandConfigurationFile();
			var allSitesSelected = IsFilterSetToAllSites() && IFConvertersFeatureToggles.IsPinCentricTestStandExportEnabled;
			// The parameter is null when the command is run through ExportToTestStandCommand. In
			// that case only the enabled state is computed.
			if (parameter is not null)
			{
				parameter.Visible = canShowExportTestStandConfigurationFile;
				var label = NationalInstruments.InstrumentFramework.Resources.Strings.ExportTestStandConfigurationFile;
				// The info tip id switches so that the tooltip can explain why export is disabled
				// for all sites.
				var helpId = allSitesSelected ? "NI.InstrumentFramework.TaskDocumentCommands:ExportToTestStandNotAllowedWithAllSites" : "NI.InstrumentFramework.TaskDocumentCommands:ExportTestStandConfigurationFile";
				if (parameter.AssociatedVisual is FrameworkElement frameworkElement)
				{
					ContextualHelp.InfoTipHelper.SetupInfoTip(frameworkElement, label, helpId);
				}
			}
			// Export is disabled while the filter is on all sites with pin-centric export turned
			// on. Visibility is set separately, from CanShowExportTestStandConfigurationFile.
			return !allSitesSelected;
		}

		private IEnumerable<string> GetAllDataCaptureMessages(DataCaptureFormat dataFormat)
		{
			return HostedInstruments.OfType<ICustomDataCapture>().Select(instrument => instrument.GetCustomDataCaptureNotificationPopupMessage(dataFormat)).Where(message => !string.IsNullOrEmpty(message)).ToList();
		}
		#endregion Private Methods

		#region Find matching envoy for saved db container name
		private Envoy FindMatchingEnvoyForContainer(ContainerLayoutInformation container)
		{
			// First throws if no envoy in the source file carries the container's identifier.
			// Callers assume the identifier was saved from a bound envoy.
			return Envoy.GetReferencedEnvoyManager()
						.EnvoysInSourceFile
						.First(envoy => envoy.Name.Last == container.Identifier);
		}

		#endregion Find matching envoy for saved db container name
		#region Private fields
		/// <summary>
		/// Sentinel site number meaning "all sites". It is compared against selected sites and used
		/// as the default when no site is selected. It must never collide with a real site number.
		/// </summary>
		private const int AllSites = -32768;

		private static readonly string[] _csvOrJsonExtensions = new string[]
									{
										DataCaptureUtilities.CsvFileExtension,
										DataCaptureUtilities.JsonFileExtension
									};

		private static readonly string[] _tdmsExtensions = new string[]
									{
										DataCapturePreferences.FileExtensionForDataCaptureFormat[DataCaptureFormat.Tdms]
									};

		private readonly IList<ContainerLayoutInformationViewModel> _containerLayoutInformationViewModels;
		private readonly HashSet<Shell.Document> _hostedDocuments;
		private readonly IUndoRedo _undoRedoService;
		private bool _finalized;
		#endregion Private fields
	}
}
