/*
 * Keeps a filtered, sorted and grouped list of everything the instrument picker can place, drawn
 * from local devices, panel plug-in providers and remote gRPC device servers, and keeps it in step
 * with an editable clone of the unified task layout. Callers build it only through CreateAsync,
 * which runs the private constructor and then InitializeAsync; they call OnPickerViewLoading and
 * OnPickerViewClosing to start and stop the debuggable-device watcher, and CleanupPickerLayout
 * once at the end. Device-manager callbacks add, remove and rename items, while the layout clone
 * calls back through OnContainerAdded, OnContainerRemoved, OnItemAdded and OnItemRemoved.
 * DiscoveredItems is the single source list, feeding both ItemsCollectionViewSource and the
 * grouped DiscoveredItemsView, and after each change MainPanel is rebuilt from the clone by
 * PickerLayoutBuilder.
 */
using Grpc.Core;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Design;
using NationalInstruments.InstrumentFramework.Document.Design;
using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.MocCommon;
using NationalInstruments.Restricted.Shell;
using NationalInstruments.Shell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ResourceStrings = NationalInstruments.InstrumentFramework.Document.Resources.Strings;
using StatusCode = Grpc.Core.StatusCode;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// View-model of old instrument picker.
    /// </summary>
    public class OldInstrumentPickerViewModel : BaseViewModel, IUnifiedDeviceDiscoveryObserver, IContainerLayoutSource, ILayoutInformationChangeObserver, IDebuggableDevicesChangeObserver
    {
        /// <summary>
        /// Handed to DebuggableDevicesChangeWatcher in InitializeAsync as its polling period, so
        /// the picker checks for debuggable devices once a second while the watcher is running.
        /// </summary>
        private const double DebuggableDevicesWatcherPollIntervalInMilliSecond = 1000.0;

        /// <summary>
        /// Built with this instance as its container-layout source, so the layouts it produces get
        /// their container visuals from GetContainerLayoutVisual and
        /// GetDefaultContainerLayoutVisual.
        /// </summary>
        private readonly PickerLayoutBuilder _pickerLayoutBuilder;
        private readonly UnifiedDeviceManager _unifiedDeviceManager;
        private readonly IInstrumentManager _instrumentManager;
        /// <summary>
        /// Holds three fixed pseudo-containers made by CreatePrototypePickerContainers: create-new
        /// large, create-new small and unassigned. They never enter the layout; items use them as
        /// choices, and several lookups call Single on the unassigned one, so exactly one must
        /// exist.
        /// </summary>
        private readonly IList<PickerContainerLayoutInformationViewModel> _prototypeContainerInformations;
        /// <summary>
        /// One view model per real container in LayoutInformationMemento, filled at initialization
        /// and then kept in step by OnContainerAdded and OnContainerRemoved.
        /// GetContainerLayoutVisual requires a matching entry to exist.
        /// </summary>
        private readonly IList<PickerContainerLayoutInformationViewModel> _pickerContainerLayoutInformationViewModels;
        /// <summary>
        /// Items that currently sit in a layout container, including Missing items that are no
        /// longer in DiscoveredItems. Being a set, adding an item twice in OnItemAdded leaves one
        /// entry.
        /// </summary>
        private readonly HashSet<PickerLayoutInformationViewModel> _assignedItems;
        private readonly IPinMapService _pinMapService;
        private readonly IGrpcDeviceServerManager _serverManager;
        /// <summary>
        /// A second grouping of DiscoveredItems for DiscoveredItemsView; UpdateDiscoveredItemGroups
        /// mirrors every change of DiscoveredItems into it, and it filters with the same
        /// FilterPickerLayoutInformation as the collection view source.
        /// </summary>
        private readonly InstrumentPickerDiscoveredItems _discoveredItemGroups;

        /// <summary>
        /// Stays null until InitializeAsync runs, so OnPickerViewLoading, OnPickerViewClosing and
        /// CleanupPickerLayout need an instance obtained from CreateAsync.
        /// </summary>
        private DebuggableDevicesChangeWatcher _debuggableDevicesChangeWatcher;
        private Grid _mainPanel;

        #region Public properties

        /// <summary>
        /// Create a OldInstrumentPickerViewModel instance
        /// </summary>
        public static async Task<OldInstrumentPickerViewModel> CreateAsync(ICompositionHost host, UnifiedTaskLayoutInformation unifiedTaskLayoutInformation, string selectedPanelTypeName = null)
        {
            // The constructor only wires state; discovery is asynchronous, so the factory awaits
            // InitializeAsync before handing the instance out and callers never see a
            // half-initialized picker.
            var viewModel = new OldInstrumentPickerViewModel(host, unifiedTaskLayoutInformation);
            await viewModel.InitializeAsync(selectedPanelTypeName);
            return viewModel;
        }

        /// <summary>
        /// The root panel of the picker view model.
        /// </summary>
        public Grid MainPanel
        {
            // Created lazily, so after CleanupPickerLayout sets it to null the next read yields a
            // fresh empty grid rather than null.
            get => _mainPanel ?? (_mainPanel = new Grid());
            set
            {
                _mainPanel = value;
                NotifyPropertyChanged(nameof(MainPanel));
            }
        }

        /// <summary>
        /// The memento to record changes in current unified layout.
        /// </summary>
        public UnifiedTaskLayoutInformation LayoutInformationMemento { get; private set; }

        /// <summary>
        /// Collection of items recorded by picker.
        /// </summary>
        public ObservableCollection<PickerLayoutInformationViewModel> DiscoveredItems { get; private set; }

        /// <summary>
        /// Collection of layout panel types the picker has discovered.
        /// </summary>
        public ObservableCollection<PickerLayoutPanelTypeViewModel> DiscoveredLayoutPanelTypes { get; }

        /// <summary>
        /// Command to execute when layout gets applied.
        /// </summary>
        public ICommand ApplyCommand
        {
            get
            {
                // A new command object is returned on every read; whether it is enabled is decided
                // by CanApplyLayout.
                return new RelayCommand(
                    o => { },
                    CanApplyLayout);
            }
        }

        /// <summary>
        /// Command to execute when layout gets cleared.
        /// </summary>
        public ICommand ClearCommand
        {
            // Each read creates a new command bound to ClearLayoutHandler.
            get { return new RelayCommand(ClearLayoutHandler); }
        }

        /// <summary>
        /// Indicates if small panels are visible in the picker.
        /// </summary>
        public bool SmallPanelsVisible => true;

        private ICommand _selectFilterCommand;
        /// <summary>
        /// The command handles layout panel filtering.
        /// </summary>
        public ICommand SelectFilterCommand
        {
            get
            {
                // Cached after the first read so that all filter menu items built by
                // CreateFilterItems share the same command instance.
                return _selectFilterCommand ?? (_selectFilterCommand = new RelayCommand(SelectFilterHandler));
            }
        }

        /// <summary>
        /// The source of filter items.
        /// </summary>
        public IEnumerable<PopupMenuItem> FilterItemsSource => CreateFilterItems();

        /// <summary>
        /// If the picker is filtered by any layout panel type.
        /// </summary>
        public bool IsFilterSelected => !SelectedLayoutPanelType.Equals(_showAllDiscoveredPanels);

        /// <summary>
        /// The panel type of selected layout panel.
        /// </summary>
        public PickerLayoutPanelTypeViewModel SelectedLayoutPanelType
        {
            // Never null after construction: the field starts at the show-all filter and the
            // setter maps null to it.
            get => _selectedLayoutPanelType;
            set
            {
                var newValue = value;

                // Reference comparison; setting the same instance again skips the refresh and
                // logging.
                if (_selectedLayoutPanelType == newValue)
                {
                    return;
                }

                // A null value, or one that is not in the current list (for example a
                // per-instrument type from before RefreshDiscoveredLayoutPanelTypes rebuilt the
                // list), falls back to the show-all filter instead of leaving a filter nothing can
                // match.
                if (newValue == null || !DiscoveredLayoutPanelTypes.Contains(newValue))
                {
                    newValue = _showAllDiscoveredPanels;
                }

                // Notifies IsFilterSelected and FilterItemsSource too, because both are computed
                // from the selection and the check marks in the filter menu must move with it.
                _selectedLayoutPanelType = newValue;
                NotifyPropertyChanged(nameof(SelectedLayoutPanelType));
                NotifyPropertyChanged(nameof(IsFilterSelected));
                NotifyPropertyChanged(nameof(FilterItemsSource));
                // The view source is null until InitializeAsync creates it and again after
                // cleanup, so the refresh is skipped at those times; the grouped items are
                // refreshed as well so both views apply the new filter.
                ItemsCollectionViewSource?.View.Refresh();
                _discoveredItemGroups.RefreshItemsCollections();
                // Passes true here and false from the SearchText setter, so the usage logger can
                // tell a filter change from a search change.
                CeipLogger.UnifiedTaskUsageLoggerInstance.LogInstrumentPickerSearchAndFilter(_searchText, _selectedLayoutPanelType.Name, true);
            }
        }

        private string _searchText;

        /// <summary>
        /// The search text from the search control.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Plain string equality, so null and the empty string count as different and
                // switching between them still refreshes the views.
                if (_searchText == value)
                {
                    return;
                }

                // MatchesSearchText reads this value through the property during the refreshes
                // below, so it has to be stored first.
                _searchText = value;
                NotifyPropertyChanged(nameof(SearchText));
                ItemsCollectionViewSource?.View.Refresh();
                _discoveredItemGroups.RefreshItemsCollections();
                // Reads the backing field directly; it is never null because the
                // SelectedLayoutPanelType setter always stores a value.
                CeipLogger.UnifiedTaskUsageLoggerInstance.LogInstrumentPickerSearchAndFilter(_searchText, _selectedLayoutPanelType.Name, false);
            }
        }

        /// <summary>
        /// The collection view source of picker's discovered items (grouped off LayoutTypeName).
        /// </summary>
        public CollectionViewSource ItemsCollectionViewSource { get; private set; }

        /// <summary>
        /// The discovered items as the new picker shows them: their outer groups (measurements, instruments, add-ons,
        /// remote instruments), grouped by name, each holding its items grouped by server and name.
        /// </summary>
        public ICollectionView DiscoveredItemsView { get; private set; }

        /// <summary>
        /// The visibility of this control.
        /// </summary>
        public Visibility ItemVisible =>
            DiscoveredItems.Count > 0
                ? Visibility.Collapsed
                : Visibility.Visible;

        /// <summary>
        /// The default "show everything" filter, built with the parameterless constructor.
        /// Selection starts here, IsFilterSelected compares against it, and
        /// RefreshDiscoveredLayoutPanelTypes always puts it first in the list.
        /// </summary>
        private static readonly PickerLayoutPanelTypeViewModel _showAllDiscoveredPanels = new PickerLayoutPanelTypeViewModel();
        /// <summary>
        /// Each well-known filter gets its own priority near Int32.MaxValue (MaxValue - 1 down to
        /// MaxValue - 4) and no indentation. Per-instrument types use 1, so these sort apart from them.
        /// </summary>
        private static readonly PickerLayoutPanelTypeViewModel _showAllInstrumentPanels = new PickerLayoutPanelTypeViewModel(ResourceStrings.ShowAllInstrumentPanels, Int32.MaxValue - 1);
        /// <summary>
        /// Like the instrument filter above, these instances are shared statics, so
        /// MatchesPanelTypeFilter can recognise each well-known filter through Equals even after
        /// the list is rebuilt.
        /// </summary>
        private static readonly PickerLayoutPanelTypeViewModel _showAllMeasurementPanels = new PickerLayoutPanelTypeViewModel(ResourceStrings.ShowAllMeasurementPanels, Int32.MaxValue - 2);
        private static readonly PickerLayoutPanelTypeViewModel _showAllAddOnPanels = new PickerLayoutPanelTypeViewModel(ResourceStrings.ShowAllAddOnPanels, Int32.MaxValue - 3);
        private static readonly PickerLayoutPanelTypeViewModel _showAllRemoteServerPanels = new PickerLayoutPanelTypeViewModel(ResourceStrings.ShowAllRemoteServerPanels, Int32.MaxValue - 4);
        /// <summary>
        /// Items sort by priority first, then master devices before others, then group, panel type,
        /// slot, display name and name. The grouping rules below follow the same keys in order.
        /// </summary>
        private static readonly IEnumerable<SortDescription> _discoveredItemsSortingRules = new[]
        {
            new SortDescription(nameof(PickerLayoutInformationViewModel.Priority),ListSortDirection.Ascending),
            new SortDescription(nameof(DeviceLayoutInformationViewModel.IsMaster),ListSortDirection.Descending),
            new SortDescription(nameof(PickerLayoutInformationViewModel.ParentOrGroupNameUpperCase), ListSortDirection.Ascending),
            new SortDescription(nameof(PickerLayoutInformationViewModel.PanelTypeDisplayUpperCase), ListSortDirection.Ascending),
            new SortDescription(nameof(PickerLayoutInformationViewModel.IdentificationNumber), ListSortDirection.Ascending),
            new SortDescription(nameof(PickerLayoutInformationViewModel.DisplayName), ListSortDirection.Ascending),
            new SortDescription(nameof(PickerLayoutInformationViewModel.Name), ListSortDirection.Ascending),
        };
        /// <summary>
        /// The first description takes no property name; the others repeat the sort keys Priority,
        /// group name and panel type in order and end with DisplayIdentificationNumber in place of
        /// IdentificationNumber, so the groups come out in the same order as the sorted items.
        /// </summary>
        private static readonly IEnumerable<GroupDescription> _discoveredItemsGroupingRules = new[]
        {
            new PickerLayoutInformationGroupDescription(),
            new PickerLayoutInformationGroupDescription(nameof(PickerLayoutInformationViewModel.Priority)),
            new PickerLayoutInformationGroupDescription(nameof(PickerLayoutInformationViewModel.ParentOrGroupNameUpperCase)),
            new PickerLayoutInformationGroupDescription(nameof(PickerLayoutInformationViewModel.PanelTypeDisplayUpperCase)),
            new PickerLayoutInformationGroupDescription(nameof(PickerLayoutInformationViewModel.DisplayIdentificationNumber))
        };

        /// <summary>
        /// The view model for adding new remote hardware connections.
        /// </summary>
        public AddRemoteHardwareConnectionViewModel AddRemoteHardwareConnectionViewModel { get; }

        /// <summary>
        /// The tooltip (display name, description) for the server to tell the user that the connection succeeded.
        /// </summary>
        public (GrpcDeviceServerIdentifier server, string message) ServerTooltip { get; private set; }
        #endregion

        #region Import plugins
        /// <summary>
        /// Collection of import plugin provider information
        /// </summary>
        [ImportMany]
        private IEnumerable<Lazy<IPanelPluginProvider>> PanelPluginProviders { get; set; }

        /// <summary>
        /// Reads through LayoutInformationMemento, which CleanupPickerLayout sets to null, so this
        /// property may only be used before cleanup.
        /// </summary>
        private IEnumerable<ContainerLayoutInformation> ContainersInLayout =>
            LayoutInformationMemento.ContainersInLayoutInformation;

        #endregion

        /// <summary>
        /// Statics are initialized before instance fields, so this starts at the non-null show-all
        /// filter before any setter or filter code runs.
        /// </summary>
        private PickerLayoutPanelTypeViewModel _selectedLayoutPanelType = _showAllDiscoveredPanels;

        /// <summary>
        /// The order matters: the collections and the group mirror exist before any item is added;
        /// the prototype containers exist before any item needs the unassigned container as its
        /// parent; and ComposeParts runs last to fill PanelPluginProviders, which InitializeAsync
        /// needs.
        /// </summary>
        private OldInstrumentPickerViewModel(ICompositionHost host, UnifiedTaskLayoutInformation unifiedTaskLayoutInformation)
        {
            _prototypeContainerInformations = new List<PickerContainerLayoutInformationViewModel>();
            DiscoveredItems = new ObservableCollection<PickerLayoutInformationViewModel>();
            // The grouped list gets FilterPickerLayoutInformation so it filters the same way as
            // ItemsCollectionViewSource; the CollectionChanged handler is attached before any item
            // is added, so the groups mirror every add.
            _discoveredItemGroups = new InstrumentPickerDiscoveredItems(FilterPickerLayoutInformation);
            DiscoveredItems.CollectionChanged += UpdateDiscoveredItemGroups;
            _pickerContainerLayoutInformationViewModels = new List<PickerContainerLayoutInformationViewModel>();
            _assignedItems = new HashSet<PickerLayoutInformationViewModel>();
            _pickerLayoutBuilder = new PickerLayoutBuilder(this);
            DiscoveredLayoutPanelTypes = new ObservableCollection<PickerLayoutPanelTypeViewModel> { _showAllDiscoveredPanels };
            _pinMapService = PinMapServiceHelpers.GetActivePinMapService(host);
            // The remote-hardware view model gets AddNewServerContainerAsync as its callback, so a
            // server added from it goes through the same placeholder and connection handling as
            // stored servers.
            AddRemoteHardwareConnectionViewModel = new AddRemoteHardwareConnectionViewModel(AddNewServerContainerAsync, nameof(OldInstrumentPickerViewModel));

            // Edits made in the picker go to this clone, not to the instance passed in. Setting
            // Observer makes container and item changes on the clone call back into the
            // OnContainer and OnItem methods of this class.
            LayoutInformationMemento = unifiedTaskLayoutInformation.Clone();
            LayoutInformationMemento.Observer = this;

            CreatePrototypePickerContainers();

            // Shared exports from the composition host; _unifiedDeviceManager is also where this
            // picker registers as an observer during InitializeAsync.
            _unifiedDeviceManager = host.GetSharedExportedValue<UnifiedDeviceManager>();
            _instrumentManager = host.GetSharedExportedValue<IInstrumentManager>();
            _serverManager = host.GetSharedExportedValue<IGrpcDeviceServerManager>();
            // Fills the [ImportMany] PanelPluginProviders property that
            // InitializeDiscoveredCustomPluginInformationListAsync iterates.
            host.ComposeParts(this);
        }

        /// <summary>
        /// Fills DiscoveredItems first and only then creates the views over them. The requested
        /// filter is applied after UpdateDiscoveredItems has built the panel-type list, because the
        /// setter falls back to show-all for any type not yet in that list.
        /// </summary>
        private async Task InitializeAsync(string selectedPanelTypeName = null)
        {
            // Runs before ItemsCollectionViewSource exists, so the many UpdateDiscoveredItems
            // calls inside it skip the view refresh.
            await InitializePickerLayoutAsync();
            ItemsCollectionViewSource = new CollectionViewSource { Source = DiscoveredItems };
            ItemsCollectionViewSource.SortDescriptions.AddRange(_discoveredItemsSortingRules);
            ItemsCollectionViewSource.GroupDescriptions.AddRange(_discoveredItemsGroupingRules);
            // The sort and group rules are static shared collections added to each new view
            // source; the Filter handler is removed again in CleanupPickerLayout.
            ItemsCollectionViewSource.Filter += FilterPickerLayoutInformation;
            DiscoveredItemsView = new CollectionViewSource
            {
                Source = _discoveredItemGroups.Groups,
                GroupDescriptions = { new PropertyGroupDescription(nameof(InstrumentPickerGroupInformationViewModel.GroupName)) }
            }.View;
            // Builds DiscoveredLayoutPanelTypes from the items found so far, so
            // selectedPanelTypeName can match a per-instrument type by name.
            UpdateDiscoveredItems();
            // Only update the viewmodel after the UpdateDiscoveredItems to avoid a refresh
            SelectedLayoutPanelType = DiscoveredLayoutPanelTypes.FirstOrDefault(panelType => panelType.Name == selectedPanelTypeName) ?? _showAllDiscoveredPanels;
            // The watcher is only created here; it starts polling when OnPickerViewLoading runs.
            _debuggableDevicesChangeWatcher = new DebuggableDevicesChangeWatcher(_unifiedDeviceManager, this, DebuggableDevicesWatcherPollIntervalInMilliSecond);

            // For each known server: a disconnected one gets a placeholder and a connection
            // attempt that is not awaited, with isNewServer false so that a failure keeps the
            // placeholder and shows the stored-server failure text. A connected server with no
            // items gets a placeholder saying it has no devices.
            foreach (var server in _serverManager.GetAllServers())
            {
                if (!_serverManager.IsServerConnected(server))
                {
                    AddServerContainerAsync(server, false).IgnoreAwait(nameof(InitializeAsync));
                }
                else if (!DiscoveredItems.Any(i => i.PickerLayoutInformation.Server == server))
                {
                    // Server was connected but no device was discovered.
                    FindOrAddPlaceholderItemWithNoDevices(server);
                }
            }

            // Remote items are grouped by upper-cased parent or group name, so two devices on the
            // same server count as one for the logged server count.
            var remoteServerDevices = DiscoveredItems.Where(x => x.IsRemote);
            var remoteServerGroups = remoteServerDevices.GroupBy(x => x.ParentOrGroupNameUpperCase);
            CeipLogger.UnifiedTaskUsageLoggerInstance.LogRemoteServerCount(remoteServerGroups.Count());
        }

        /// <summary>
        /// Method to cleanup picker layout, to call when closing picker view.
        /// </summary>
        public void CleanupPickerLayout()
        {
            // Needs InitializeAsync to have run, because the watcher and ItemsCollectionViewSource
            // are created there. Afterward LayoutInformationMemento is null, CanApplyLayout
            // returns false, and ContainersInLayout may not be used.
            _debuggableDevicesChangeWatcher.Cleanup();
            LayoutInformationMemento = null;
            _unifiedDeviceManager.RemoveObserver(this);
            // Clear raises a Reset change, which UpdateDiscoveredItemGroups handles by clearing
            // the grouped list too.
            DiscoveredItems.Clear();
            _assignedItems.Clear();
            _pickerContainerLayoutInformationViewModels.Clear();
            // This removes even the show-all filter, so the panel-type list is empty until
            // RefreshDiscoveredLayoutPanelTypes runs again.
            DiscoveredLayoutPanelTypes.Clear();
            ItemsCollectionViewSource.Filter -= FilterPickerLayoutInformation;
            ItemsCollectionViewSource = null;
            // Raises the MainPanel change; the getter then builds a new empty grid if the panel is
            // read again.
            MainPanel = null;
        }

        /// <summary>
        /// Handler for picker's loading event
        /// </summary>
        public void OnPickerViewLoading()
        {
            // Starts the polling whose results come back through OnDebuggableDevicesFound and
            // OnDebuggableDevicesLost.
            _debuggableDevicesChangeWatcher.Start();
        }

        /// <summary>
        /// Handler for picker's closing event
        /// </summary>
        public void OnPickerViewClosing()
        {
            // Pauses polling while the view is closed; Cleanup in CleanupPickerLayout releases the
            // watcher for good.
            _debuggableDevicesChangeWatcher.Stop();
        }

        /// <summary>
        /// Assigns an item to be a part of a container.
        /// </summary>
        /// <param name="itemToAssign">The picker layout information this control is a visual for.</param>
        /// <param name="containerToAssignTo">The desired container for this item.</param>
        public void AssignItemToContainer(PickerLayoutInformation itemToAssign, ContainerLayoutInformation containerToAssignTo)
        {
            // When assigning to the container that is already the parent of this item (a no-op), return early
            // otherwise we'll delete it from the model. A cleared selection (no container) leaves the item as it is.
            if (containerToAssignTo == null || itemToAssign.Parent == containerToAssignTo)
            {
                // Returning here also avoids RemoveItem followed by AddItem on the same container.
                return;
            }

            // Remove item from current container
            itemToAssign.Parent?.RemoveItem(itemToAssign);

            // Choosing the unassigned prototype only takes the item out of its container; the item
            // is not added anywhere.
            if (containerToAssignTo.LayoutAssignmentState == LayoutAssignmentState.Unassigned)
            {
                return;
            }

            // Determine if we are creating a new container, or assigning to an existing container
            if (containerToAssignTo.LayoutAssignmentState == LayoutAssignmentState.CreateNew)
            {
                // For a create-new prototype, the section whose presentation matches the
                // prototype's gets a new container in a column, and the item goes into that real
                // container; the prototype itself never receives items. SingleOrDefault throws if
                // two sections share the presentation.
                var sectionToBeAssignedTo = LayoutInformationMemento.Sections.SingleOrDefault(
                    x => x.PanelPresentation == containerToAssignTo.PanelPresentation);
                containerToAssignTo = sectionToBeAssignedTo?.AddNewContainerInColumn(itemToAssign.ModelDefinitionType, itemToAssign.PanelType);
            }

            // The target here is either an existing layout container or the one just created in
            // the section.
            containerToAssignTo.AddItem(itemToAssign);

            // Remove the demo panel if the container contains an actual panel.
            foreach (var demoPanel in containerToAssignTo.PickerLayoutInformations.Where(
                         x => x.LayoutAssignmentState == LayoutAssignmentState.Demo))
            {
                // Demo placeholders only fill empty containers, so once a real item is added every
                // demo item in the same container is taken out.
                containerToAssignTo.RemoveItem(demoPanel);
            }
        }

        /// <inheritdoc/>
        public FrameworkElement GetContainerLayoutVisual(ContainerLayoutInformation containerLayoutInformation)
        {
            // Single throws if no view model wraps this container, so the builder may only ask for
            // containers that went through InitializePickerContainerInformationViewModels or
            // OnContainerAdded.
            var existingContainer = _pickerContainerLayoutInformationViewModels.Single(
                x => x.ContainerLayoutInformation == containerLayoutInformation);
            return new PickerContainerLayoutControl(existingContainer);
        }

        /// <inheritdoc/>
        public FrameworkElement GetDefaultContainerLayoutVisual(PanelPresentation panelPresentation)
        {
            return new DefaultLayoutComponentControl(panelPresentation);
        }

        /// <inheritdoc/>
        public void OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices)
        {
            // Creates or reuses one item per device and SFP type that both the device and the
            // unified layout support, adds new ones to DiscoveredItems, and removes a server's
            // placeholder when that server gets its first real device. InitializePickerLayoutAsync
            // also calls it with the devices that already exist.
            var layoutChanged = false;
            // Fetched once per call and intersected with each device's own SFP types below.
            var supportedSfpTypes = _instrumentManager.GetSfpTypesForUnifiedLayout();
            var addOrReplaceDeviceOnRemoteServers = new List<DeviceLayoutInformationViewModel>();

            // IsDeviceSupportedByPicker keeps only entries of type Device that share at least one
            // SFP type with the unified layout, so chassis and other descriptors never become
            // items.
            foreach (var deviceDescriptor in addedDevices.Where(IsDeviceSupportedByPicker))
            {
                // A device supporting two SFP types that are both allowed in the unified layout
                // gives two items, one per type, each with its own model definition type.
                foreach (var compatibleSfpType in supportedSfpTypes.Intersect(deviceDescriptor.SupportedSfpTypes))
                {
                    // An assigned item that matches on parent, name, slot, SFP type and server is
                    // reused, such as a Missing item from the saved layout, so a returning device
                    // takes its old place in the layout. Otherwise a new item parented to the
                    // unassigned prototype is made.
                    var deviceLayoutInformationViewModel = _assignedItems.OfType<DeviceLayoutInformationViewModel>()
                        .FirstOrDefault(assignedDevice
                            => IsSameDeviceLayoutInformationAsInDeviceDescriptor(assignedDevice, deviceDescriptor, compatibleSfpType)) ??
                                    new DeviceLayoutInformationViewModel(
                                        CreateNewDeviceLayoutInformation(deviceDescriptor, compatibleSfpType),
                                        _pinMapService);
                    // Copies the descriptor's current data into the item, whether it was reused or
                    // newly made.
                    deviceLayoutInformationViewModel.UpdateDeviceLayoutInformation(deviceDescriptor);
                    // Note: we don't call `ApplyLayoutRulesOnSupportedContainersForItems` here because it could
                    // result in converting items to be "demo", which makes no sense if the UI is not even seeing
                    // those items again.
                    deviceLayoutInformationViewModel.InitializeSupportedContainers(
                        GetSupportedContainerLayoutInformations(deviceLayoutInformationViewModel));

                    // Contains compares references, so a reused assigned item that is still
                    // discovered is not added a second time.
                    if (!DiscoveredItems.Contains(deviceLayoutInformationViewModel))
                    {
                        DiscoveredItems.Add(deviceLayoutInformationViewModel);
                        if (deviceLayoutInformationViewModel.IsRemote)
                        {
                            addOrReplaceDeviceOnRemoteServers.Add(deviceLayoutInformationViewModel);
                        }
                        // A placeholder's Name is its server's unique id, so a real device
                        // arriving from that server removes the server's "connecting" or "no
                        // devices" placeholder.
                        if (RemovePlaceholderItemIfFound(deviceLayoutInformationViewModel.DeviceLayoutInformation.Server!.UniqueId))
                        {
                            layoutChanged = true;
                        }
                    }
                }
            }

            // Log the devices discovered on each remote server.
            var addOrReplaceServerGroups = addOrReplaceDeviceOnRemoteServers.GroupBy(i => i.DeviceLayoutInformation.Server);
            // One log entry per remote server among the items newly added in this call, carrying
            // the first item's panel type and every added item's name and model.
            foreach (var serverGroup in addOrReplaceServerGroups)
            {
                CeipLogger.UnifiedTaskUsageLoggerInstance.LogRemoteServerDiscovered(
                    serverGroup.Key,
                    serverGroup.First().PanelTypeDisplay,
                    serverGroup.Select(i => (i.Name, i.Model)));
            }

            // Refreshes the panel-type filters, both views and the empty-state visibility, even
            // when nothing was added.
            UpdateDiscoveredItems();
            // Set only when a placeholder was removed; then ServerTooltip is raised again so the
            // view updates the server's tooltip.
            if (layoutChanged)
            {
                NotifyPropertyChanged(nameof(ServerTooltip));
            }
        }

        private bool IsDeviceSupportedByPicker(IDeviceDescriptor deviceDescriptor)
        {
            // Chassis and other non-device descriptors are rejected before any SFP type check.
            if (deviceDescriptor.DeviceType != DeviceType.Device)
            {
                return false;
            }
            return _instrumentManager.GetSfpTypesForUnifiedLayout().Intersect(deviceDescriptor.SupportedSfpTypes)
                .Any();
        }

        /// <inheritdoc/>
        public void OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices)
        {
            // Loops over every SFP type the device reports, not only those allowed in the unified
            // layout. A type with no item gives null, which RemoveDiscoveredItemAndUpdateLayout
            // ignores, while two matching items would make SingleOrDefault throw.
            foreach (var deviceDescriptor in removedDevices)
            {
                foreach (var sfpType in deviceDescriptor.SupportedSfpTypes)
                {
                    var deviceInformation = DiscoveredItems.OfType<DeviceLayoutInformationViewModel>()
                        .SingleOrDefault(deviceLayoutInformationViewModel =>
                            IsSameDeviceLayoutInformationAsInDeviceDescriptor(deviceLayoutInformationViewModel, deviceDescriptor, sfpType));
                    // Assigned items are kept in their containers but marked Missing; unassigned
                    // items simply disappear from the list.
                    RemoveDiscoveredItemAndUpdateLayout(deviceInformation);
                }
            }
            UpdateDiscoveredItems();
        }

        /// <summary>
        /// Update the picker's items when hardware is renamed.
        /// </summary>
        /// <param name="renamedDevices">devices that are renamed</param>
        /// <param name="originalNames">device list of names before the rename operation.</param>
        /// <param name="newNames">device list of names after the rename operation.</param>
        public void OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> originalNames, IReadOnlyList<string> newNames)
        {
            // originalNames and newNames are parallel lists. Each renamed descriptor already has
            // its new name, so its position in newNames picks its old name; for example A to B
            // gives newNames [B], index 0, originalName A. A name missing from newNames makes the
            // index -1 and the lookup throw.
            foreach (var deviceDescriptor in renamedDevices)
            {
                var index = newNames.IndexOf(deviceDescriptor.DeviceName);
                var originalName = originalNames[index];
                var newName = newNames[index];

                // Only chassis and devices are handled; other descriptor types are skipped.
                if (deviceDescriptor.DeviceType == DeviceType.Chassis)
                {
                    OnChassisRenamed(originalName, newName);
                }
                if (deviceDescriptor.DeviceType == DeviceType.Device)
                {
                    OnDeviceRenamed(deviceDescriptor, originalName, newName);
                }
            }
        }

        /// <inheritdoc/>
        public void OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices)
        {
            //Nothing is happening here.
            //This method needs to be added to the interface so that the picker receives notifications
            //regarding updates to the devices.
        }

        /// <inheritdoc/>
        public void OnContainerAdded(ColumnLayoutInformation parent,
            ContainerLayoutInformation containerLayoutInformation)
        {
            // A new container may have reached the per-presentation panel limit, so the matching
            // create-new prototype's assignability is recomputed before the visual layout is
            // rebuilt.
            _pickerContainerLayoutInformationViewModels.Add(new PickerContainerLayoutInformationViewModel(containerLayoutInformation));
            ApplyLayoutRulesOnSupportedContainersForItems(containerLayoutInformation.PanelPresentation);
            ConstructPickerLayout();
        }

        /// <inheritdoc/>
        public void OnContainerRemoved(ColumnLayoutInformation parent,
            ContainerLayoutInformation containerLayoutInformation)
        {
            // The view model is found by IsEquivalent (or prototype name) and is removed from the
            // list and from every item's supported containers, so no choice points at a container
            // that is gone.
            var containerLayoutInformationViewModel = GetEquivalentContainerLayoutInformationViewModel(containerLayoutInformation);
            _pickerContainerLayoutInformationViewModels.Remove(containerLayoutInformationViewModel);
            var affectedItems = DiscoveredItems.Where(x => x.SupportedContainers.Contains(containerLayoutInformationViewModel));
            foreach (var affectedItem in affectedItems)
            {
                affectedItem.RemoveFromSupportedContainers(containerLayoutInformationViewModel);
            }

            // Removing a container may bring the count below the limit again, so the create-new
            // prototype for that presentation can become assignable.
            ApplyLayoutRulesOnSupportedContainersForItems(containerLayoutInformation.PanelPresentation);
            ConstructPickerLayout();
        }

        /// <inheritdoc/>
        public void OnItemAdded(ContainerLayoutInformation parent, PickerLayoutInformation pickerLayoutInformation)
        {
            // The item is looked up first in DiscoveredItems and then in _assignedItems, since a
            // Missing item is kept only in the latter. If none is found, the container is still
            // offered to compatible items below.
            var parentContainerLayoutInformationViewModel = GetEquivalentContainerLayoutInformationViewModel(parent);
            var discoveredItemViewModel = GetEquivalentLayoutInformationViewModel(pickerLayoutInformation);
            if (discoveredItemViewModel != null)
            {
                parentContainerLayoutInformationViewModel?.OnItemAdded(discoveredItemViewModel);
                // The new parent becomes a choice for the item, it is told its assignment changed,
                // and it is tracked as assigned.
                discoveredItemViewModel.AddSupportedContainer(parentContainerLayoutInformationViewModel);
                discoveredItemViewModel.OnAddedOrRemoved();
                _assignedItems.Add(discoveredItemViewModel);
            }

            // Now, add this supported container to the items that are compatible with it.
            var compatibleItems = DiscoveredItems.Where(x => x.IsCompatible(parent));
            // Every discovered item that is compatible with the parent container gets that
            // container as a choice, so other items can join it.
            foreach (var item in compatibleItems)
            {
                item.AddSupportedContainer(parentContainerLayoutInformationViewModel);
            }
        }

        /// <inheritdoc/>
        public void OnItemRemoved(ContainerLayoutInformation parent, PickerLayoutInformation pickerLayoutInformation)
        {
            // Unlike OnItemAdded this returns early for an unknown item, and it leaves the parent
            // in the item's supported containers, so the item can be put back.
            var parentContainerLayoutInformationViewModel = GetEquivalentContainerLayoutInformationViewModel(parent);
            var discoveredItemViewModel = GetEquivalentLayoutInformationViewModel(pickerLayoutInformation);
            if (discoveredItemViewModel == null)
            {
                return;
            }

            parentContainerLayoutInformationViewModel?.OnItemRemoved(discoveredItemViewModel);

            discoveredItemViewModel.OnAddedOrRemoved();
            // After this the item is no longer reused by OnAddDevices and no longer found through
            // _assignedItems.
            _assignedItems.Remove(discoveredItemViewModel);
        }

        /// <summary>
        /// Method that will be called when debuggable(remote) devices are found
        /// </summary>
        /// <param name="foundDeviceDescriptorsBySfpType">dictionary of found(attached) device info, keyed by  SFP type.</param>
        public void OnDebuggableDevicesFound(IDictionary<string, IEnumerable<IDeviceDescriptor>> foundDeviceDescriptorsBySfpType)
        {
            // Marks each matching item as having an external session.
            UpdateHasExternalSessionInDeviceInformation(foundDeviceDescriptorsBySfpType, true);
        }

        /// <summary>
        /// Method that will be called when debuggable(remote) devices are lost
        /// </summary>
        /// <param name="lostDeviceDescriptorsBySfpType">dictionary of lost(detached) device info, keyed by  SFP type.</param>
        public void OnDebuggableDevicesLost(IDictionary<string, IEnumerable<IDeviceDescriptor>> lostDeviceDescriptorsBySfpType)
        {
            // Clears the external-session mark on each matching item.
            UpdateHasExternalSessionInDeviceInformation(lostDeviceDescriptorsBySfpType, false);
        }

        /// <summary>
        /// Opens the Preferences window to the Add and View Remote Hardware page and updates the picker if new servers
        /// are added or removed.
        /// </summary>
        /// <param name="editSite">the editor's edit site</param>
        internal void ShowRemotePanelsPreferencesDialog(DocumentEditSite editSite)
        {
            // Without a studio window for the edit site, no dialog is shown and nothing is
            // compared.
            var studioWindow = StudioWindow.GetStudioWindow(editSite);
            if (studioWindow is null)
            {
                return;
            }

            // The server list is saved before ShowOptions and compared with the list read after it
            // returns.
            var originalServers = _serverManager.GetAllServers().ToList();

            studioWindow.ShowOptions(typeof(RemoteConnectionsPreferencesPage));

            HandleAddRemoveServers(originalServers);
        }

        /// <summary>
        /// Set differences on server identifiers: a server in the new list only counts as added,
        /// one in the old list only counts as removed. The views refresh only when a placeholder
        /// was added or an item was removed.
        /// </summary>
        internal void HandleAddRemoveServers(IList<GrpcDeviceServerIdentifier> originalServers)
        {
            var currentServers = _serverManager.GetAllServers().ToList();
            var addedServers = currentServers.Except(originalServers).ToList();
            var removedServers = originalServers.Except(currentServers).ToList();

            // Both helpers run before the check, so removals still happen when something was also
            // added.
            var anyServerAdded = AddNewServers(addedServers);
            var anyServerRemoved = RemoveDeletedServers(removedServers);
            if (anyServerAdded || anyServerRemoved)
            {
                UpdateDiscoveredItems();
            }
        }

        private bool AddNewServers(List<GrpcDeviceServerIdentifier> addedServers)
        {
            var layoutChanged = false;
            foreach (var toAdd in addedServers)
            {
                // A server that already has any item (a device or a placeholder) gets no second
                // placeholder.
                if (!DiscoveredItems.Any(x => x.PickerLayoutInformation.Server == toAdd))
                {
                    FindOrAddPlaceholderItemWithNoDevices(toAdd);
                    layoutChanged = true;
                }
            }
            return layoutChanged;
        }

        private bool RemoveDeletedServers(List<GrpcDeviceServerIdentifier> removedServers)
        {
            var layoutChanged = false;
            foreach (var toRemove in removedServers)
            {
                // Every item of a removed server is removed, however many devices it has.
                foreach (var itemMatchingServer in DiscoveredItems.Where(
                    x => x.PickerLayoutInformation.Server == toRemove).ToList())
                {
                    // The matching items were copied with ToList first; removing them while
                    // iterating DiscoveredItems directly would throw on the modified collection.
                    RemoveDiscoveredItemAndUpdateLayout(itemMatchingServer);
                    layoutChanged = true;
                }
            }
            return layoutChanged;
        }

        /// <summary>
        /// Items match a descriptor on chassis or parent name, device name, slot, the given SFP
        /// type as model definition type, and server; the same device with another SFP type is a
        /// different item.
        /// </summary>
        private static bool IsSameDeviceLayoutInformationAsInDeviceDescriptor(DeviceLayoutInformationViewModel deviceLayoutInformationViewModel,
            IDeviceDescriptor deviceDescriptor, string modelDefinitionType)
        {
            return deviceLayoutInformationViewModel.DeviceLayoutInformation.IsEquivalent(
                deviceDescriptor.ChassisOrParentName,
                deviceDescriptor.DeviceName,
                deviceDescriptor.ChassisOrParentSlot,
                modelDefinitionType,
                deviceDescriptor.Server);
        }

        /// <summary>
        /// The model definition type must match first. Providers of the DotNetDocument model type
        /// match on either unique name or display name; all others match only on unique name.
        /// </summary>
        private static bool PickerLayoutInformationBelongsToPlugin(PickerLayoutInformationViewModel pickerLayoutInformationViewModel, IPanelPluginInformation pluginInformation, IPanelPluginProvider pluginProvider)
        {
            var pickerLayoutInformation = pickerLayoutInformationViewModel.PickerLayoutInformation;
            if (pickerLayoutInformation.ModelDefinitionType != pluginProvider.ModelDefinitionType)
            {
                return false;
            }

            var isPluginNameMatching = pluginProvider.ModelDefinitionType.ToString() == "NationalInstruments.InstrumentFramework.DotNetDocument"
                ? pickerLayoutInformation.Name == pluginInformation.UniqueName || pickerLayoutInformation.Name == pluginInformation.DisplayName
                : pickerLayoutInformation.Name == pluginInformation.UniqueName;

            return isPluginNameMatching;
        }

        private PickerLayoutInformationViewModel CreateCustomPluginLayoutInformation(PanelPluginDescription pluginDescription, IPanelPluginProvider pluginProvider)
        {
            // An empty or null group name falls back to the shared plug-ins group text.
            var groupName = string.IsNullOrEmpty(pluginDescription.GroupName) || pluginDescription.GroupName == string.Empty
                ? Resources.Strings.Plugins
                : pluginDescription.GroupName;

            // An empty or null panel type falls back to the provider's plug-in type.
            var panelType = string.IsNullOrEmpty(pluginDescription.PanelType) || pluginDescription.PanelType == string.Empty
                ? pluginProvider.PluginType
                : pluginDescription.PanelType;

            // Measurement plug-ins get priority 5, or 10 if their group is named after the
            // measurement provider; other plug-ins get 0.
            var priority = GetGroupPriority(pluginProvider, groupName);

            // New plug-in items are parented to the unassigned prototype, so they start outside
            // the layout until the user assigns them.
            var pickerLayoutInformation = new PickerLayoutInformation(pluginDescription.DisplayName, groupName, pluginDescription.UniqueName,
                4294963201UL, pluginProvider.ModelDefinitionType.ToString(), pluginDescription, string.Empty)
            {
                Parent = _prototypeContainerInformations.Single(x => x.LayoutAssignmentState == LayoutAssignmentState.Unassigned)
                    .ContainerLayoutInformation
            };
            // Priority drives the first sort key and the second grouping rule of the view source.
            return new PickerLayoutInformationViewModel(pickerLayoutInformation) { PanelType = panelType, Priority = priority };
        }

        private static int GetGroupPriority(IPanelPluginProvider pluginProvider, string parentOrGroupName)
        {
            // Example: a measurement provider whose group is called by the provider name gets 10
            // and any other group gets 5; a non-measurement provider always gets 0. The sort is
            // ascending, so priority-0 plug-ins list before measurement groups.
            if (IsMeasurementPluginType(pluginProvider.PluginType))
            {
                return IsMeasurementPluginType(parentOrGroupName) ? 10 : 5;
            }
            return 0;
        }

        private static bool IsMeasurementPluginType(string pluginType)
        {
            return pluginType == InstrumentFramework.Resources.Strings.MeasurementPluginProviderName;
        }

        /// <summary>
        /// Used for items restored from the saved layout: it refreshes the initializer, group,
        /// panel type and names from the current description, using the same fallbacks as
        /// CreateCustomPluginLayoutInformation, but leaves the item's Priority as it was.
        /// </summary>
        private void UpdateCustomPluginLayoutInformation(PickerLayoutInformationViewModel pickerLayoutInformationViewModel, PanelPluginDescription panelPluginDescription, IPanelPluginProvider pluginProvider)
        {
            pickerLayoutInformationViewModel.PickerLayoutInformation.PanelInitializer = panelPluginDescription;
            var groupName = string.IsNullOrEmpty(panelPluginDescription.GroupName) || panelPluginDescription.GroupName == string.Empty
                ? Resources.Strings.Plugins
                : panelPluginDescription.GroupName;

            var panelType = string.IsNullOrEmpty(panelPluginDescription.PanelType) || panelPluginDescription.PanelType == string.Empty
                ? pluginProvider.PluginType
                : panelPluginDescription.PanelType;

            pickerLayoutInformationViewModel.ParentOrGroupName = groupName;
            pickerLayoutInformationViewModel.PanelType = panelType;
            pickerLayoutInformationViewModel.DisplayName = panelPluginDescription.DisplayName;
            pickerLayoutInformationViewModel.Name = panelPluginDescription.UniqueName;
        }

        /// <summary>
        /// Applying needs a live memento, at least one large container, and no container holding a
        /// Missing item; after cleanup the memento is null and this returns false.
        /// </summary>
        private bool CanApplyLayout(object obj)
        {
            if (LayoutInformationMemento == null)
            {
                return false;
            }

            var containersInLayout = ContainersInLayout;
            return containersInLayout != null
                   && containersInLayout.Any(containerLayoutInformation =>
                       containerLayoutInformation.PanelPresentation == PanelPresentation.Large)
                   && !containersInLayout.Any(ContainsMissingDevice);
        }

        private bool ContainsMissingDevice(ContainerLayoutInformation container)
        {
            // Missing items come from RemoveDiscoveredItemAndUpdateLayout marking a removed
            // assigned device.
            return container.PickerLayoutInformations.Any(x => x.LayoutAssignmentState == LayoutAssignmentState.Missing);
        }

        private async Task InitializePickerLayoutAsync()
        {
            // Container view models must exist before item view models, because supported
            // containers are resolved against them. Plug-in items are created before devices, and
            // devices then arrive through OnAddDevices.
            InitializePickerContainerInformationViewModels();
            InitializeLayoutInformationViewModelsInContainers();
            // Attempt to get any custom plugin information
            await InitializeDiscoveredCustomPluginInformationListAsync();
            // Query for any existing devices. Because UnifiedDeviceManager has already completed the collection,
            // this call will return immediately with the queried set of existing devices.
            OnAddDevices(_unifiedDeviceManager.AddObserver(this).ToList());
            // Flags debuggable devices already known to the manager, before the watcher ever
            // polls.
            OnDebuggableDevicesFound(_unifiedDeviceManager.DebuggableDevicesBySfpType);
            // Builds the first visual layout once all items and containers are known.
            ConstructPickerLayout();
        }

        /// <summary>
        /// Each prototype is named with a resource string;
        /// GetEquivalentContainerLayoutInformationViewModel falls back to those names to find a
        /// prototype for an item's parent.
        /// </summary>
        private void CreatePrototypePickerContainers()
        {
            var largeContainer = new PickerContainerLayoutInformationViewModel(
                new ContainerLayoutInformation(ResourceStrings.InstrumentPickerCreateNewLargeContainer)
                {
                    LayoutAssignmentState = LayoutAssignmentState.CreateNew,
                    PanelPresentation = PanelPresentation.Large
                });

            var smallContainer = new PickerContainerLayoutInformationViewModel(
                new ContainerLayoutInformation(ResourceStrings.InstrumentPickerCreateNewSmallContainer)
                {
                    LayoutAssignmentState = LayoutAssignmentState.CreateNew,
                    PanelPresentation = PanelPresentation.Small
                });

            var unassignedContainer = new PickerContainerLayoutInformationViewModel(
                new ContainerLayoutInformation(ResourceStrings.InstrumentPickerUnassignedFromContainer)
                {
                    LayoutAssignmentState = LayoutAssignmentState.Unassigned,
                    PanelPresentation = PanelPresentation.Unknown
                });
            _prototypeContainerInformations.Add(largeContainer);
            _prototypeContainerInformations.Add(smallContainer);
            _prototypeContainerInformations.Add(unassignedContainer);
        }

        private void InitializePickerContainerInformationViewModels()
        {
            // One wrapper per container already in the cloned layout; later containers come in
            // through OnContainerAdded.
            foreach (var containerInLayout in ContainersInLayout)
            {
                _pickerContainerLayoutInformationViewModels.Add(new PickerContainerLayoutInformationViewModel(containerInLayout));
            }
        }

        /// <summary>
        /// Wraps every item of every layout container as assigned. Items whose state is still
        /// Unknown become Assigned, and each item's choices are computed only after all containers
        /// are wrapped, so every existing container can be offered.
        /// </summary>
        private void InitializeLayoutInformationViewModelsInContainers()
        {
            foreach (var containerLayoutInformationViewModel in _pickerContainerLayoutInformationViewModels)
            {
                var pickerLayoutInformationViewModels = CreatePickerLayoutInformationViewModels(containerLayoutInformationViewModel);
                containerLayoutInformationViewModel.InitializeContainerItems(pickerLayoutInformationViewModels);
                _assignedItems.AddRange(pickerLayoutInformationViewModels);
            }
            foreach (var assignedItem in _assignedItems)
            {
                if (assignedItem.LayoutAssignmentState == LayoutAssignmentState.Unknown)
                {
                    assignedItem.LayoutAssignmentState = LayoutAssignmentState.Assigned;
                }
                assignedItem.InitializeSupportedContainers(GetSupportedContainerLayoutInformations(assignedItem));
            }
        }

        private IList<PickerLayoutInformationViewModel> CreatePickerLayoutInformationViewModels(PickerContainerLayoutInformationViewModel pickerContainerLayoutInformationViewModel)
        {
            var pickerLayoutInformationViewModels = new List<PickerLayoutInformationViewModel>();
            foreach (var pickerLayoutInformation in pickerContainerLayoutInformationViewModel.ContainerLayoutInformation.PickerLayoutInformations)
            {
                // Device entries get the device view model, which also takes the pin map service;
                // every other entry gets the plain item view model.
                pickerLayoutInformationViewModels.Add(pickerLayoutInformation switch
                {
                    DeviceLayoutInformation deviceInformation => new DeviceLayoutInformationViewModel(deviceInformation,
                        _pinMapService),
                    _ => new PickerLayoutInformationViewModel(pickerLayoutInformation)
                });
            }

            return pickerLayoutInformationViewModels;
        }

        /// <summary>
        /// Queries each imported provider in turn. A provider whose query throws an exception that
        /// ExceptionHelper lets through is skipped, and other exceptions propagate out of
        /// initialization.
        /// </summary>
        private async Task InitializeDiscoveredCustomPluginInformationListAsync()
        {
            foreach (var importPluginProvider in PanelPluginProviders)
            {
                var pluginProvider = importPluginProvider.Value;
                IEnumerable<PanelPluginDescription> pluginInformationList;
                try
                {
                    pluginInformationList = await pluginProvider.QueryPluginInformationAsync();
                }
                catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
                {
                    continue;
                }

                var customPluginPickerLayouts = new List<PickerLayoutInformationViewModel>();
                foreach (var panelPluginDescription in pluginInformationList)
                {
                    // An assigned item restored from the saved layout is updated in place, so
                    // plug-in panels already in the layout keep their containers.
                    var pickerLayout = _assignedItems.FirstOrDefault(x => PickerLayoutInformationBelongsToPlugin(x, panelPluginDescription, pluginProvider));
                    if (pickerLayout != null)
                    {
                        UpdateCustomPluginLayoutInformation(pickerLayout, panelPluginDescription, pluginProvider);
                    }
                    else
                    {
                        pickerLayout = CreateCustomPluginLayoutInformation(panelPluginDescription, pluginProvider);
                    }

                    // Flags read by the filters: a panel is a measurement panel when its provider
                    // is the measurement provider, and IsAddOnPanel counts plug-in panels that are
                    // not measurement panels.
                    pickerLayout.IsMeasurementPanel = IsMeasurementPluginType(pluginProvider.PluginType);
                    pickerLayout.IsPluginPanel = true;
                    pickerLayout.ExpansionSupport = ExpansionSupportType.None;
                    pickerLayout.SupportedPresentations = panelPluginDescription.SupportedPresentations;
                    // Some picker information view models may have been initialized already with supported containers
                    // from the saved layout (remote panels). Overwrite the list rather than appending.
                    pickerLayout.InitializeSupportedContainers(GetSupportedContainerLayoutInformations(pickerLayout));

                    customPluginPickerLayouts.Add(pickerLayout);
                }
                // Logs the number of distinct groups, compared upper-cased, and the total number
                // of descriptions for this provider.
                var discoveredPluginGroups = customPluginPickerLayouts.GroupBy(item => item.ParentOrGroupNameUpperCase);
                CeipLogger.UnifiedTaskUsageLoggerInstance.LogInstrumentPickerPluginAndGroupCountByPluginType(
                    pluginProvider.PluginType, discoveredPluginGroups.Count(), pluginInformationList.Count());

                // Each provider's items are added as one batch, and each add reaches the grouped
                // list through the CollectionChanged handler.
                DiscoveredItems.AddRange(customPluginPickerLayouts);
            }
        }

        /// <summary>
        /// A new device item starts parented to the unassigned prototype, like new plug-in items.
        /// </summary>
        private DeviceLayoutInformation CreateNewDeviceLayoutInformation(IDeviceDescriptor deviceDescriptor, string modelDefinitionType)
        {
            var deviceLayoutInformation = CreateDeviceLayoutInformationFromDescriptor(deviceDescriptor, modelDefinitionType);
            deviceLayoutInformation.Parent = _prototypeContainerInformations.Single(
                x => x.LayoutAssignmentState == LayoutAssignmentState.Unassigned).ContainerLayoutInformation;
            return deviceLayoutInformation;
        }

        /// <summary>
        /// The choices offered for an item: the prototypes whose presentation it supports plus the
        /// unassigned one, the wrapper for its current parent, and every real container it is
        /// compatible with. The set removes duplicates before the result is copied into an
        /// ObservableCollection.
        /// </summary>
        private ObservableCollection<PickerContainerLayoutInformationViewModel> GetSupportedContainerLayoutInformations(PickerLayoutInformationViewModel pickerLayoutInformationViewModel)
        {
            var supportedContainersList = GetDefaultSupportedContainersBasedOnLayoutRules(pickerLayoutInformationViewModel);
            supportedContainersList.Add(GetEquivalentContainerLayoutInformationViewModel(pickerLayoutInformationViewModel.PickerLayoutInformation.Parent));

            var supportedExistingContainers = _pickerContainerLayoutInformationViewModels
                .Where(x => pickerLayoutInformationViewModel.IsCompatible(x.ContainerLayoutInformation));
            foreach (var existingContainerInformationViewModel in supportedExistingContainers)
            {
                supportedContainersList.Add(existingContainerInformationViewModel);
            }

            return new ObservableCollection<PickerContainerLayoutInformationViewModel>(supportedContainersList);
        }

        private HashSet<PickerContainerLayoutInformationViewModel> GetDefaultSupportedContainersBasedOnLayoutRules(PickerLayoutInformationViewModel pickerLayoutInformationViewModel)
        {
            // Prototypes are chosen by testing the item's SupportedPresentations flags against
            // each prototype's presentation.
            var supportedContainersList = new HashSet<PickerContainerLayoutInformationViewModel>(
                _prototypeContainerInformations.Where(containerLayoutInformation =>
                    pickerLayoutInformationViewModel.SupportedPresentations.HasFlag(containerLayoutInformation.PanelPresentation)));

            supportedContainersList.Add(_prototypeContainerInformations.Single(x => x.LayoutAssignmentState == LayoutAssignmentState.Unassigned));

            // Apply default assignment rules
            ApplyLayoutRulesOnSupportedContainersForItems(PanelPresentation.Large);
            ApplyLayoutRulesOnSupportedContainersForItems(PanelPresentation.Small);

            return supportedContainersList;
        }

        /// <summary>
        /// Marks the create-new prototype for this presentation as unassignable once the layout
        /// reports the panel limit reached. Single needs exactly one prototype with the given
        /// presentation, so callers pass Large or Small.
        /// </summary>
        private void ApplyLayoutRulesOnSupportedContainersForItems(PanelPresentation panelPresentation)
        {
            var limitReached = LayoutInformationMemento.HasReachedMaxAllowedPanelsLimit(panelPresentation);
            var container =
                _prototypeContainerInformations.Single(x => x.PanelPresentation == panelPresentation);
            container.IsAssignableForItem = !limitReached;
        }

        /// <summary>
        /// Removes every container from all columns, then tells each discovered item that its
        /// assignment changed before forgetting all assigned items and rebuilding the panel.
        /// </summary>
        private void ClearLayoutHandler(object obj)
        {
            // We need to notify the PickerLayoutInformationViewModel that the layout has been cleared.
            foreach (var column in LayoutInformationMemento.Sections.SelectMany(sectionInformation => sectionInformation.Columns))
            {
                column.RemoveAllContainers();
            }

            foreach (var item in DiscoveredItems)
            {
                item.OnAddedOrRemoved();
            }

            _assignedItems.Clear();

            ConstructPickerLayout();
        }

        private void SelectFilterHandler(object commandParameter)
        {
            // The parameter must be an ICommandParameter whose Parameter is a panel type view
            // model, as CreateFilterItems supplies; a different value throws on the cast.
            var param = (ICommandParameter)commandParameter;
            SelectedLayoutPanelType = (PickerLayoutPanelTypeViewModel)param.Parameter;
        }

        private IEnumerable<PopupMenuItem> CreateFilterItems()
        {
            // Rebuilt on each read of FilterItemsSource; the entry equal to the current selection
            // is checked.
            return DiscoveredLayoutPanelTypes.Select(x => new PopupMenuItem
                {
                    Command = SelectFilterCommand,
                    CommandParameter = new CheckableCommandParameter { Parameter = x, IsChecked = SelectedLayoutPanelType.Equals(x) },
                    Header = x.DisplayName,
                    HighlightCheckedStyle = true,
                });
        }

        private void ConstructPickerLayout()
        {
            // The old panel is cleared through LayoutBuilder before the builder creates a new one
            // from the memento, and the setter then notifies the view.
            LayoutBuilder.ClearLayout(MainPanel);
            MainPanel = _pickerLayoutBuilder.ConstructLayout(LayoutInformationMemento);
        }

        private void OnDeviceRenamed(IDeviceDescriptor deviceDescriptor, string originalName, string newName)
        {
            // Each item of the device is found by its old name together with parent, slot, SFP
            // type and server, then given the new name.
            foreach (var sfpType in deviceDescriptor.SupportedSfpTypes)
            {
                var deviceInformationViewModel = DiscoveredItems.OfType<DeviceLayoutInformationViewModel>()
                    .SingleOrDefault(d => d.DeviceLayoutInformation.IsEquivalent(
                        deviceDescriptor.ChassisOrParentName,
                        originalName,
                        deviceDescriptor.ChassisOrParentSlot,
                        sfpType, deviceDescriptor.Server));

                if (deviceInformationViewModel != null)
                {
                    deviceInformationViewModel.Name = newName;
                    UpdateRenamedDeviceWithAnyMatchingMissingDevice(newName, deviceDescriptor, deviceInformationViewModel);
                }
            }
        }

        private void OnChassisRenamed(string originalName, string newName)
        {
            // Devices are matched by exact parent name; with no match the views are not refreshed.
            var matchingDevicesToUpdate = DiscoveredItems.OfType<DeviceLayoutInformationViewModel>()
                .Where(d => d.ParentOrGroupName == originalName);
            if (!matchingDevicesToUpdate.Any())
            {
                return;
            }

            foreach (var device in matchingDevicesToUpdate)
            {
                device.ParentOrGroupName = newName;
            }

            UpdateDiscoveredItems();
        }

        private void UpdateRenamedDeviceWithAnyMatchingMissingDevice(string newName, IDeviceDescriptor deviceDescriptor, DeviceLayoutInformationViewModel deviceInformationViewModel)
        {
            // When a device gets renamed to the name of a Missing device in the unified layout, the renamed device
            // is matched with the Missing placeholder so that the layout is not lost.
            var lostDevice = _assignedItems.OfType<DeviceLayoutInformationViewModel>()
                .SingleOrDefault(x => x.LayoutAssignmentState == LayoutAssignmentState.Missing && x.Name == newName);
            if (lostDevice == null)
            {
                return;
            }

            // Updates the lost (missing) device so it can take the renamed device's place
            lostDevice.UpdateDeviceLayoutInformation(deviceDescriptor);
            // The missing item takes the renamed device's data and gets its choices recomputed
            // against the current containers.
            lostDevice.InitializeSupportedContainers(GetSupportedContainerLayoutInformations(lostDevice));

            // Remove the overwritten layout information from its container.
            deviceInformationViewModel.Parent?.ContainerLayoutInformation.RemoveItem(deviceInformationViewModel.DeviceLayoutInformation);

            // Replace the device in the discovered items with its equivalent item containing missing info.
            DiscoveredItems[DiscoveredItems.IndexOf(deviceInformationViewModel)] = lostDevice;
            // The indexer assignment raises a Replace change, so UpdateDiscoveredItemGroups
            // removes the old item from the groups and adds the missing one; UpdateDiscoveredItems
            // then refreshes the filters and views.
            UpdateDiscoveredItems();
        }

        private void UpdateHasExternalSessionInDeviceInformation(
            IDictionary<string, IEnumerable<IDeviceDescriptor>> deviceDescriptorsBySfpType, bool hasExternalSession)
        {
            // Each SFP type key is used as the model definition type when matching, so only items
            // created for that type are flagged.
            foreach (var sfpType in deviceDescriptorsBySfpType.Keys)
            {
                foreach (var deviceDescriptor in deviceDescriptorsBySfpType[sfpType])
                {
                    // Discovered items are searched first, then assigned items, so a device kept
                    // only in the layout is flagged too.
                    var matchingDeviceViewModel = DiscoveredItems.OfType<DeviceLayoutInformationViewModel>().SingleOrDefault(d => IsSameDeviceLayoutInformationAsInDeviceDescriptor(d, deviceDescriptor, sfpType));
                    if (matchingDeviceViewModel == null)
                    {
                        // For debuggable devices found in assigned items state
                        matchingDeviceViewModel = _assignedItems.OfType<DeviceLayoutInformationViewModel>()
                            .SingleOrDefault(d => IsSameDeviceLayoutInformationAsInDeviceDescriptor(d, deviceDescriptor, sfpType));
                    }

                    if (matchingDeviceViewModel != null)
                    {
                        matchingDeviceViewModel.HasExternalSession = hasExternalSession;
                    }
                }
            }
        }

        private DeviceLayoutInformation CreateDeviceLayoutInformationFromDescriptor(IDeviceDescriptor deviceDescriptor, string modelDefinitionType)
        {
            return new DeviceLayoutInformation(deviceDescriptor, modelDefinitionType, _pinMapService);
        }

        private PickerContainerLayoutInformationViewModel GetEquivalentContainerLayoutInformationViewModel(ContainerLayoutInformation containerLayoutInformation)
        {
            // Real containers match through IsEquivalent; failing that, a prototype with the same
            // name is returned, such as the unassigned container that new items use as parent. The
            // result may be null.
            return _pickerContainerLayoutInformationViewModels.SingleOrDefault(x => x.ContainerLayoutInformation.IsEquivalent(containerLayoutInformation))
                ?? _prototypeContainerInformations.SingleOrDefault(x => x.ContainerName == containerLayoutInformation.Name);
        }

        private PickerLayoutInformationViewModel GetEquivalentLayoutInformationViewModel(PickerLayoutInformation pickerLayoutInformation)
        {
            // Matching compares references to the layout information object, first in discovered
            // and then in assigned items.
            return DiscoveredItems.SingleOrDefault(x => x.PickerLayoutInformation == pickerLayoutInformation)
                   ?? _assignedItems.SingleOrDefault(x => x.PickerLayoutInformation == pickerLayoutInformation);
        }

        private void UpdateDiscoveredItems()
        {
            // The panel-type list is rebuilt first; it may change SelectedLayoutPanelType, whose
            // setter refreshes the views itself.
            RefreshDiscoveredLayoutPanelTypes();
            ItemsCollectionViewSource?.View.Refresh();
            _discoveredItemGroups.RefreshItemsCollections();
            NotifyPropertyChanged(nameof(ItemVisible));
            NotifyPropertyChanged(nameof(FilterItemsSource));
        }

        /// <summary>
        /// Keeps the new picker's groups holding the discovered items.
        /// </summary>
        private void UpdateDiscoveredItemGroups(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset from Clear carries no item lists, so the groups are emptied wholesale
            // instead of item by item.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _discoveredItemGroups.Clear();
                return;
            }

            // Removals are applied before additions, so a Replace change swaps the item in the
            // groups.
            foreach (var removedItem in e.OldItems?.Cast<PickerLayoutInformationViewModel>() ?? Enumerable.Empty<PickerLayoutInformationViewModel>())
            {
                _discoveredItemGroups.Remove(removedItem);
            }
            _discoveredItemGroups.AddRange(e.NewItems?.Cast<PickerLayoutInformationViewModel>() ?? Enumerable.Empty<PickerLayoutInformationViewModel>());
        }

        private void RefreshDiscoveredLayoutPanelTypes()
        {
            // Per-instrument types are rebuilt as new objects each time, while show-all always
            // leads the list.
            var panelTypeList = new List<PickerLayoutPanelTypeViewModel> { _showAllDiscoveredPanels };
            PopulateAvailablePanelTypes(panelTypeList);

            DiscoveredLayoutPanelTypes.Clear();
            foreach (var panelType in panelTypeList)
            {
                DiscoveredLayoutPanelTypes.Add(panelType);
            }

            var newPanelType = _showAllDiscoveredPanels;
            // Compare the Name attributes of PickerLayoutPanelTypeViewModel objects instead of the PickerLayoutPanelTypeViewModel objects
            // because the panel type view models are recreated on every refresh.
            foreach (var vm in panelTypeList)
            {
                if (vm.Name == SelectedLayoutPanelType.Name)
                {
                    newPanelType = vm;
                    break;
                }
            }
            // Going through the setter notifies and refreshes; when no rebuilt entry has the old
            // selection's name, the selection falls back to show-all.
            SelectedLayoutPanelType = newPanelType;
        }

        private void PopulateAvailablePanelTypes(List<PickerLayoutPanelTypeViewModel> availablePanelTypes)
        {
            // Each flag turns on when at least one discovered item qualifies; instrument types are
            // collected without duplicates in the order first seen.
            var showAllInstrumentsPane = false;
            var instrumentTypeList = new List<string>();
            var showAllMeasurementPanes = false;
            var showAllAddOnPanes = false;
            var showAllRemoteServerPanes = false;

            foreach (var discoveredItem in DiscoveredItems)
            {
                showAllMeasurementPanes |= discoveredItem.IsMeasurementPanel;
                showAllAddOnPanes |= IsAddOnPanel(discoveredItem);
                showAllRemoteServerPanes |= discoveredItem.IsRemote;
                showAllInstrumentsPane |= IsInstrumentPanel(discoveredItem, out var instrumentType);
                if (!string.IsNullOrEmpty(instrumentType) && !instrumentTypeList.Contains(instrumentType))
                {
                    instrumentTypeList.Add(instrumentType);
                }
            }

            if (showAllInstrumentsPane)
            {
                // Example: a DMM device and a scope device give the show-all-instruments entry,
                // then one entry for each instrument type, in discovery order.
                availablePanelTypes.Add(_showAllInstrumentPanels);
                foreach (var instrumentType in instrumentTypeList)
                {
                    availablePanelTypes.Add(
                        new PickerLayoutPanelTypeViewModel(instrumentType, PickerLayoutPanelTypeViewModel.DeviceLayoutInformationPriorityGroup, 1));
                }
            }

            if (showAllMeasurementPanes)
            {
                availablePanelTypes.Add(_showAllMeasurementPanels);
            }

            if (showAllAddOnPanes)
            {
                availablePanelTypes.Add(_showAllAddOnPanels);
            }

            if (showAllRemoteServerPanes)
            {
                availablePanelTypes.Add(_showAllRemoteServerPanels);
            }
        }

        private void FilterPickerLayoutInformation(object sender, FilterEventArgs e)
        {
            // Anything that is not a picker item view model is hidden.
            if (!(e.Item is PickerLayoutInformationViewModel pickerLayoutInformationViewModel))
            {
                e.Accepted = false;
                return;
            }

            // An item is shown only if it passes both the panel-type filter and the search text.
            e.Accepted = MatchesPanelTypeFilter(pickerLayoutInformationViewModel) && MatchesSearchText(pickerLayoutInformationViewModel);
        }

        private bool MatchesPanelTypeFilter(PickerLayoutInformationViewModel pickerLayoutInformationViewModel)
        {
            // The well-known filters are checked in turn by instance equality with the shared
            // statics.
            if (SelectedLayoutPanelType.Equals(_showAllDiscoveredPanels))
            {
                return true;
            }
            if (SelectedLayoutPanelType.Equals(_showAllInstrumentPanels))
            {
                return pickerLayoutInformationViewModel is DeviceLayoutInformationViewModel;
            }
            if (SelectedLayoutPanelType.Equals(_showAllMeasurementPanels))
            {
                return pickerLayoutInformationViewModel.IsMeasurementPanel;
            }
            if (SelectedLayoutPanelType.Equals(_showAllAddOnPanels))
            {
                return IsAddOnPanel(pickerLayoutInformationViewModel);
            }
            if (SelectedLayoutPanelType.Equals(_showAllRemoteServerPanels))
            {
                return pickerLayoutInformationViewModel.IsRemote;
            }

            // If not any well-known filter, match to a display model string (requires Unified mode)
            if (pickerLayoutInformationViewModel.SpecializedModelInformation != default)
            {
                return pickerLayoutInformationViewModel.SpecializedModelInformation.DisplayModel == SelectedLayoutPanelType.Name;
            }
            // Default to instrument filter category (basic string for the instrument type)
            return pickerLayoutInformationViewModel is DeviceLayoutInformationViewModel deviceLayoutInformationViewModel
                   && deviceLayoutInformationViewModel.InstrumentFilterCategory == SelectedLayoutPanelType.Name;
        }

        private bool IsInstrumentPanel(PickerLayoutInformationViewModel discoveredItem, out string instrumentType)
        {
            // The type reported here is the same string MatchesPanelTypeFilter later compares
            // against, so each generated filter entry matches its own devices.
            instrumentType = string.Empty;
            if (discoveredItem is DeviceLayoutInformationViewModel deviceLayoutInformationViewModel)
            {
                instrumentType = deviceLayoutInformationViewModel.SpecializedModelInformation == default
                    ? deviceLayoutInformationViewModel.InstrumentFilterCategory
                    : deviceLayoutInformationViewModel.SpecializedModelInformation.DisplayModel;
                return true;
            }
            return false;
        }

        private bool IsAddOnPanel(PickerLayoutInformationViewModel pickerLayoutInformationViewModel)
        {
            return pickerLayoutInformationViewModel.IsPluginPanel && !pickerLayoutInformationViewModel.IsMeasurementPanel;
        }

        private bool MatchesSearchText(PickerLayoutInformationViewModel pickerLayoutInformationViewModel)
        {
            // A case-insensitive substring match on group, panel type text or display name; an
            // empty or null search shows everything.
            return string.IsNullOrEmpty(SearchText)
                   || pickerLayoutInformationViewModel.ParentOrGroupName.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                   || pickerLayoutInformationViewModel.PanelTypeDisplay.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                   || pickerLayoutInformationViewModel.DisplayName.Contains(SearchText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates a new server identifier with the hostname and port, adds the server placeholder, and tries to discovery
        /// the server and its devices.
        /// </summary>
        /// <param name="port">the new server's port</param>
        /// <param name="hostname">the new server's hostname</param>
        /// <returns>information about the server like the server identifier</returns>
        private async Task<GrpcDeviceServerInfo> AddNewServerContainerAsync(string hostname, int port)
        {
            // The identifier is created from host and port, and the server is then handled as new,
            // so a failed connection removes its placeholder.
            var newServerIdentifier = await GrpcDeviceServerIdentifier.CreateAsync(hostname, port, _serverManager);
            return await AddServerContainerAsync(newServerIdentifier, isNewServer: true);
        }

        /// <summary>
        /// Tries to get the GrpcDeviceServerInfo to display remote devices in the picker.
        /// </summary>
        /// <param name="server">the server to set up</param>
        /// <param name="isNewServer">remove the server box if the connection fails on a new server, but not on existing servers</param>
        private async Task<GrpcDeviceServerInfo> AddServerContainerAsync(GrpcDeviceServerIdentifier server, bool isNewServer)
        {
            // The placeholder is shown as connecting before the connection is awaited.
            var placeholderItem = FindOrAddPlaceholderItem(server);
            var serverInfo = await _serverManager.ConnectAsync(server);
            // The placeholder's Name is the server's unique id, used to remove it again by id.
            var uniqueId = placeholderItem.Name;

            // A missing server or a status other than OK is a failure: a new server's placeholder
            // is removed, while a stored server keeps it with failure text and a logged empty
            // device list.
            if (serverInfo?.Server is null
                || serverInfo.StatusCode is not StatusCode.OK)
            {
                if (isNewServer)
                {
                    // Remove any trace that the failed server was added
                    RemovePlaceholderItemIfFound(uniqueId);
                }
                else
                {
                    placeholderItem.PanelType = string.Format(Strings.EditLayout_StoredServerConnectionFailure, server.DisplayName, server.Port);
                    // Log that remote devices are not reachable.
                    CeipLogger.UnifiedTaskUsageLoggerInstance.LogRemoteServerDiscovered(server, placeholderItem.PanelTypeDisplay, Enumerable.Empty<(string, string)>());
                }
                return serverInfo;
            }
            else if (!serverInfo.SupportedDevices.Any(IsDeviceSupportedByPicker))
            {
                // Connected, but none of the server's devices passes IsDeviceSupportedByPicker, so
                // the placeholder stays with the no-devices text.
                placeholderItem.PanelType = string.Format(Strings.EditLayout_RemoteServerNoDevices, server.DisplayName, server.Port);
                CeipLogger.UnifiedTaskUsageLoggerInstance.LogRemoteServerDiscovered(server, placeholderItem.PanelTypeDisplay, Enumerable.Empty<(string, string)>());
            }
            else if (DiscoveredItems.Where(i => i.PickerLayoutInformation.Server == serverInfo.Server).HasMoreThan(1))
            {
                // More than one item for this server means real devices exist besides the
                // placeholder, so the placeholder is dropped.
                RemovePlaceholderItemIfFound(uniqueId);
            }
            // Connection was successful. The layout will be updated if devices are added.

            if (isNewServer)
            {
                // For a newly added server, search and filter are reset so its items are visible,
                // and the tooltip says whether the connection is new or already existed.
                SearchText = string.Empty;
                SelectedLayoutPanelType = _showAllDiscoveredPanels;
                var tooltip = serverInfo.IsNewConnection
                    ? Strings.EditLayout_RemoteConnectionComplete
                    : Strings.EditLayout_AlreadyConnected;
                ServerTooltip = (serverInfo.Server, tooltip);
                if (!serverInfo.IsNewConnection)
                {
                    // Only ServerTooltip is updated if new devices are not added, so refresh it directly.
                    NotifyPropertyChanged(nameof(ServerTooltip));
                }
            }
            return serverInfo;
        }

        private void FindOrAddPlaceholderItemWithNoDevices(GrpcDeviceServerIdentifier server)
        {
            var placeholderItem = FindOrAddPlaceholderItem(server);
            // Used for servers that are connected but have no item, including servers added in the
            // preferences dialog.
            placeholderItem.PanelType = string.Format(Strings.EditLayout_RemoteServerNoDevices, server.DisplayName, server.Port);
            CeipLogger.UnifiedTaskUsageLoggerInstance.LogRemoteServerDiscovered(
                server,
                placeholderItem.PanelTypeDisplay,
                Enumerable.Empty<(string, string)>());
        }

        private PickerLayoutInformationViewModel FindOrAddPlaceholderItem(GrpcDeviceServerIdentifier server)
        {
            // A placeholder is found by server unique id together with its placeholder text; an
            // existing one is switched back to the connecting text.
            var existingItem = DiscoveredItems.FirstOrDefault(i => i.Name == server.UniqueId && IsPlaceholderItem(i));
            if (existingItem != null)
            {
                existingItem.PanelType = string.Format(Strings.EditLayout_RemoteServerConnecting, server.DisplayName, server.Port);
            }
            return existingItem ?? CreatePlaceholderItem(server);
        }

        private PickerLayoutInformationViewModel CreatePlaceholderItem(GrpcDeviceServerIdentifier server)
        {
            // The placeholder has a single space as display name, the server's display name as
            // group, the server's unique id as name, and a no-op panel initializer.
            var placeholderItem = new PickerLayoutInformationViewModel(
                new PickerLayoutInformation(" ", server.DisplayName, server.UniqueId,
                    4294963201UL, string.Empty,
                    NoOpPanelPluginInitializer.Instance, string.Empty, default, server)
            { PanelType = string.Format(Strings.EditLayout_RemoteServerConnecting, server.DisplayName, server.Port) });
            DiscoveredItems.Add(placeholderItem);
            // Raised here directly because callers such as AddServerContainerAsync do not always
            // call UpdateDiscoveredItems.
            NotifyPropertyChanged(nameof(ItemVisible));
            return placeholderItem;
        }

        /// <summary>
        /// Removes the server's placeholder item from the item source
        /// </summary>
        /// <param name="uniqueId">The unique id that identifies the server for the remoteHostPickerLayoutInformationViewModel</param>
        /// <returns>True if the placeholder item was found and removed, false otherwise.</returns>
        private bool RemovePlaceholderItemIfFound(string uniqueId)
        {
            var itemToRemove = DiscoveredItems.FirstOrDefault(d => d.Name == uniqueId && IsPlaceholderItem(d));
            // Returns false both when no placeholder is found and when Remove fails.
            return itemToRemove != null && DiscoveredItems.Remove(itemToRemove);
        }

        private bool IsPlaceholderItem(PickerLayoutInformationViewModel item)
        {
            // Placeholder status depends on these three resource strings, formatted with the item's server; a real item whose panel
            // type shows one of them would be treated as a placeholder.
            var server = item.PickerLayoutInformation.Server;
            // Each of the three texts is formatted with the item's own server, so a placeholder of
            // one server never matches the id check of another.
            return item.PanelTypeDisplay == string.Format(Strings.EditLayout_RemoteServerConnecting, server?.DisplayName, server?.Port)
                || item.PanelTypeDisplay == string.Format(Strings.EditLayout_RemoteServerNoDevices, server?.DisplayName, server?.Port)
                || item.PanelTypeDisplay == string.Format(Strings.EditLayout_StoredServerConnectionFailure, server?.DisplayName, server?.Port);
        }

        private void RemoveDiscoveredItemAndUpdateLayout(PickerLayoutInformationViewModel item)
        {
            if (item is null)
            {
                return;
            }

            // Removal happens for every item; only assigned items are then kept in the layout as
            // Missing.
            DiscoveredItems.Remove(item);

            if (item.LayoutAssignmentState != LayoutAssignmentState.Assigned)
            {
                return;
            }

            // Setting the layout information as missing provides feedback to users that a device is unavailable.
            item.LayoutAssignmentState = LayoutAssignmentState.Missing;
            // Missing items get the same identification-number constant that plug-in and
            // placeholder items are created with.
            item.IdentificationNumber = 4294963201UL;
        }

        /// <summary>
        /// Placeholder items need a panel initializer, and this one does nothing when asked to
        /// initialize a panel.
        /// </summary>
        private sealed class NoOpPanelPluginInitializer : IPanelPluginInitializer
        {
            public static readonly NoOpPanelPluginInitializer Instance = new();

            public void InitializeNewPanel(PanelInitializationInfo initializationInfo)
            {
            }
        }
    }
}
