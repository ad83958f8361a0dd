using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Shell;
using Strings = NationalInstruments.InstrumentFramework.Document.Resources.Strings;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The view model of the unified task's editor: it hosts one document editor per container of the layout, keeps the
    /// hosted documents in step with the layout's containers and devices, and handles the editor's tool bar commands
    /// (data capture, screenshot, site filter, stop all outputs, small panels, edit workspace, API guide).
    /// </summary>
    public sealed class UnifiedTaskViewModel : DocumentEditControlViewModel, IMenuDataProvider, IContextMenuDataProvider, ILayoutInformationChangeObserver, IContainerLayoutSource
    {
        /// <summary>
        /// The site the site filter gives for all sites.
        /// </summary>
        private const int AllSites = -32768;

        private bool _smallPanelsVisible = true;

        public UnifiedTaskViewModel()
        {
            SiteFilterCommand = new ShellRelayCommand(OnSiteFilterChosen, CanFilterSites)
            {
                UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:SiteFilter",
                LabelTitle = Strings.SiteFilter,
            };
            SiteFilterIndicatorCommand = new ShellRelayCommand((parameter, host, site) => { }, CanShowSiteFilterIndicator)
            {
                UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:SiteFilterIndicator",
                LabelTitle = Strings.SiteFilterIndicator,
            };
            ActivePinMapLabelCommand = new ShellRelayCommand((parameter, host, site) => { }, TaskCommandUtility.CanAlwaysInvokeCommand)
            {
                UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:ActivePinMapLabel",
                LabelTitle = Strings.ActivePinMapToolBarLabel,
            };
            ActivePinMapTextBoxCommand = new ShellRelayCommand((parameter, host, site) => { }, CanShowActivePinMap)
            {
                UniqueId = "NI.InstrumentFramework.TaskDocumentCommands:ActivePinMap",
                LabelTitle = Strings.ActivePinMapNone,
            };
        }

        /// <summary>
        /// Gets or sets the path of the API guide the API guide command opens; none unless set.
        /// </summary>
        public static string ApiGuidePath { get; set; }

        public UnifiedTaskDocument UnifiedTaskDocument => (UnifiedTaskDocument)Document;

        public UnifiedTaskLayoutInformation LayoutInformation => UnifiedTaskDocument.UnifiedTask.UnifiedTaskLayoutInformation;

        /// <summary>
        /// Gets or sets the site the editor is shown in; the view sets it.
        /// </summary>
        public DocumentEditSite EditSite { get; set; }

        public ICommandEx SiteFilterCommand { get; }

        public ICommandEx SiteFilterIndicatorCommand { get; }

        public ICommandEx ActivePinMapLabelCommand { get; }

        public ICommandEx ActivePinMapTextBoxCommand { get; }

        public ShellToolBarButtonVisualFactory ToolbarIconButtonFactory { get; } = new ShellToolBarButtonVisualFactory { ShowToolTip = true };

        public ShellToolBarButtonVisualFactory ToolbarTextButtonFactory { get; } = new ShellToolBarButtonVisualFactory { ShowText = true };

        /// <summary>
        /// Gets a value indicating whether the sections of small panels are shown.
        /// </summary>
        public bool SmallPanelsVisible
        {
            get => _smallPanelsVisible;
            private set
            {
                _smallPanelsVisible = value;
                NotifyPropertyChanged(nameof(SmallPanelsVisible));
            }
        }

        /// <summary>
        /// The hosted editor of the container.
        /// </summary>
        public FrameworkElement GetContainerLayoutVisual(ContainerLayoutInformation containerLayoutInformation) =>
            (FrameworkElement)UnifiedTaskDocument.GetDocumentEditorForContainer(containerLayoutInformation).Editor.Visual;

        public FrameworkElement GetDefaultContainerLayoutVisual(PanelPresentation panelPresentation) => new DefaultLayoutComponentControl(panelPresentation);

        public static void ShowApiGuideWindow(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            Process.Start(ApiGuidePath);
        }

        /// <summary>
        /// Hosts the document of each container of the layout and observes the layout's changes.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            HostContainersAsync().IgnoreAwait(nameof(Initialize));
        }

        public bool CanCaptureUnifiedSfpData(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site) =>
            UnifiedTaskDocument.SupportsCaptureSfpData();

        /// <summary>
        /// Captures the data of the hosted instruments, and the editor's image, as the data capture preferences say.
        /// </summary>
        public void UnifiedSfpCaptureDataCommandHandler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            UnifiedTaskDocument.CaptureUnifiedSfpDataAsync(site, (FrameworkElement)View, new DataCapturePreferences(host)).IgnoreAwait(nameof(UnifiedSfpCaptureDataCommandHandler));
        }

        /// <summary>
        /// Captures only the editor's image, named by the data capture preferences.
        /// </summary>
        public void CaptureScreenshotCommandHandler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var preferences = new DataCapturePreferences(host);
            preferences.ImageFormat.CurrentValue = DataCaptureFormat.Png;
            preferences.DataFormat.CurrentValue = DataCaptureFormat.None;
            UnifiedTaskDocument.CaptureUnifiedSfpDataAsync(site, (FrameworkElement)View, preferences).IgnoreAwait(nameof(CaptureScreenshotCommandHandler));
        }

        public void StopAllOutputs(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            UnifiedTaskDocument.StopAllOutputs();
        }

        public void ToggleSmallPanelsCommandHandler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            SmallPanelsVisible = !SmallPanelsVisible;
        }

        /// <summary>
        /// Names the command after what it does next: hide the small panels while they show, else show them.
        /// </summary>
        public bool CanExecuteToggleSmallPanelsCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            if (parameter?.AssociatedVisual is FrameworkElement frameworkElement)
            {
                frameworkElement.ToolTip = SmallPanelsVisible ? Strings.HideSmalls : Strings.ShowSmalls;
            }

            return LayoutInformation.ContainersInLayoutInformation.Any(c => c.PanelPresentation == PanelPresentation.Small);
        }

        public bool CanExecuteShowApiGuideCommand(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site) =>
            File.Exists(ApiGuidePath);

        public bool CanEditWorkspace(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site) =>
            !UnifiedTaskDocument.TestStandEditModeInProgress;

        /// <summary>
        /// Lets the user change the layout in the instrument picker; the containers added and removed reach the document
        /// through the layout's observer.
        /// </summary>
        public void EditWorkspaceCommandHandler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            EditWorkspaceAsync(host).IgnoreAwait(nameof(EditWorkspaceCommandHandler));
        }

        public void OnContainerAdded(ColumnLayoutInformation parent, ContainerLayoutInformation containerLayoutInformation)
        {
            UnifiedTaskDocument.OnContainerAdded(containerLayoutInformation, this, EditSite);
            NotifyPropertyChanged(nameof(LayoutInformation));
        }

        public void OnContainerRemoved(ColumnLayoutInformation parent, ContainerLayoutInformation containerLayoutInformation)
        {
            UnifiedTaskDocument.OnContainerRemoved(containerLayoutInformation);
            NotifyPropertyChanged(nameof(LayoutInformation));
        }

        public void OnItemAdded(ContainerLayoutInformation parent, PickerLayoutInformation pickerLayoutInformation)
        {
            if (pickerLayoutInformation is DeviceLayoutInformation deviceLayoutInformation)
            {
                UnifiedTaskDocument.OnDeviceAdded(parent, deviceLayoutInformation);
            }
        }

        public void OnItemRemoved(ContainerLayoutInformation parent, PickerLayoutInformation pickerLayoutInformation)
        {
            if (pickerLayoutInformation is DeviceLayoutInformation deviceLayoutInformation)
            {
                UnifiedTaskDocument.OnDeviceRemoved(parent, deviceLayoutInformation);
            }
        }

        /// <summary>
        /// The filter offers all sites and each site of the active pin map.
        /// </summary>
        private bool CanFilterSites(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var pinMapService = PinMapServiceHelpers.GetActivePinMapService(host);
            if (parameter is ChoiceCommandParameter choiceParameter)
            {
                choiceParameter.Choices = new[] { new ChoiceCommandParameterChoice(AllSites, null, Strings.AllSites, true) }
                    .Concat(pinMapService.Sites.Select(s => new ChoiceCommandParameterChoice(s, null, $"{Strings.Site} {s}", true))).ToList();
            }

            return pinMapService.FileIsValid;
        }

        /// <summary>
        /// The box shows the name of the active pin map's file; None while no pin map is active.
        /// </summary>
        private static bool CanShowActivePinMap(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            if (parameter is TextCommandParameter textParameter)
            {
                textParameter.Text = host.GetActiveFileManager().GetActiveFileEnvoy(PinMapDefinition.ModelDefinitionTypeKeyword)?.Name.Last ?? Strings.ActivePinMapNone;
            }

            return true;
        }

        /// <summary>
        /// The parameter is the site chosen, or the all-sites site.
        /// </summary>
        private void OnSiteFilterChosen(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            UnifiedTaskDocument.NotifySiteFilterChanged(parameter.Parameter is int chosenSite ? chosenSite : AllSites);
        }

        /// <summary>
        /// The indicator shows while the hosted site filters are not all on all sites.
        /// </summary>
        private bool CanShowSiteFilterIndicator(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var show = PinMapServiceHelpers.GetActivePinMapService(host).IsActive && !UnifiedTaskDocument.IsFilterSetToAllSites();
            if (parameter != null)
            {
                parameter.Visible = show;
            }

            return show;
        }

        /// <summary>
        /// The document is loaded once every container hosts its document.
        /// </summary>
        private async System.Threading.Tasks.Task HostContainersAsync()
        {
            foreach (var container in LayoutInformation.ContainersInLayoutInformation.ToList())
            {
                await UnifiedTaskDocument.AddHostedDocumentForContainerAsync(container, this, EditSite);
            }

            LayoutInformation.Observer = this;
            UnifiedTaskDocument.OnDocumentLoaded();
        }

        private async System.Threading.Tasks.Task EditWorkspaceAsync(ICompositionHost host)
        {
            var pickerViewModel = await ShellUtilities.CreateInstrumentPickerViewModelWithBusyDialogAsync(host, LayoutInformation.Clone());
            var dialog = new InstrumentPickerView(pickerViewModel) { Owner = Application.Current.MainWindow };
            if (dialog.ShowDialog() == true)
            {
                LayoutInformation.ApplyLayoutModifications(pickerViewModel.LayoutInformationMemento);
            }

            pickerViewModel.CleanupPickerLayout();
        }
    }
}
