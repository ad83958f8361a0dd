// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): the instrument a task runs
// (a data recorder, whose state and attribute observers hear of its start, stop, configuration, devices and
// shutdown), its memento and device list, the name of its task, the notifications it collects while it records, and
// the view model that documents bind to it (its channels are in ChannelViewModels.cs; it starts, stops and finalizes
// the instrument; its channel editing and configuration pane hooks), whether the user may interact with the instrument. The instrument supports panels, keeps the devices
// it is given, counts its saves and output stops, and offers the services it is given. The stand-in Instrument is a
// device: it raises what its caller gives it and keeps the latest data acquired of each name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;

namespace NationalInstruments.InstrumentFramework
{
    public interface IInstrumentStateObserver
    {
        void OnInitialize(IInstrument instrument);

        void OnStart(IInstrument instrument);

        void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted);

        void OnQueryConfiguration(IInstrument instrument);

        void OnUpdateConfiguration(IInstrument instrument);

        void OnError(IInstrument instrument);

        void OnClose(IInstrument instrument);

        void OnShutdown(IInstrument instrument);
    }

    public interface IInstrumentAttributeObserver
    {
        void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes);
    }

    /// <summary>The states an instrument goes through (the callers here name none).</summary>
    public enum InstrumentState
    {
    }

    /// <summary>How an instrument monitors its devices (the callers here name none).</summary>
    public enum MonitorMode
    {
    }

    /// <summary>What an instrument saves of itself.</summary>
    public interface IInstrumentMemento
    {
        IStringAttribute Configuration { get; }

        IStringAttribute Name { get; }
        /// <summary>Whether the user may interact with the instrument (a busy device may not).</summary>
        IBooleanAttribute IsInteractionEnabled { get; }
    }

    public interface IDeviceListInformation
    {
        string JsonString { get; }

        bool SupportsOfflineDevices { get; }

        IEnumerable<DeviceIdentificationInformation> DeviceIdentificationInformations { get; }
    }

    public interface ITaskNameProvider
    {
        string TaskName { get; }
    }

    /// <summary>An instrument records the data it acquires, so it is a data recorder.</summary>
    public interface IInstrument : IDataRecorder, IQueryService
    {
        ViewType SupportedViewTypes { get; }

        bool AutoStartInstrument { get; }

        bool ShowTargetSelector { get; }

        bool IsUpdatingOrUpdated { get; }

        bool IsQueryingOrQueried { get; }

        void AddDevices(IEnumerable<DeviceIdentificationInformation> devices);

        void RemoveDevices(IEnumerable<DeviceIdentificationInformation> devices);

        [System.Obsolete("Give the update to the instrument's attributes instead.")]
        void UpdateHardwareWithAction(UpdateAction updateAction);

        void SaveConfiguration();

        void UpdateExternalSessionOverride(ExternalSessionOverride sessionOverride);

        void StopAllOutputs();

        bool IsStopped { get; }

        bool IsErrored { get; }

        /// <summary>Whether the task saves whether the instrument runs.</summary>
        bool SupportsSavingRunState { get; }

        IInstrumentMemento Memento { get; }

        IDeviceListInformation DeviceListInformation { get; }

        IDeviceManager DeviceManager { get; }

        ITaskNameProvider TaskNameProvider { get; set; }

        void AddStateObserver(IInstrumentStateObserver observer);

        void RemoveStateObserver(IInstrumentStateObserver observer);

        void AddAttributeObserver(IInstrumentAttributeObserver observer);

        void RemoveAttributeObserver(IInstrumentAttributeObserver observer);

        void AddInteractionObserver(IInstrumentInteractionObserver observer);

        void RemoveInteractionObserver(IInstrumentInteractionObserver observer);

        void Shutdown();
    }

    /// <summary>The view model a document binds to its instrument.</summary>
    public interface IInstrumentViewModel : INotifyPropertyChanged
    {
        string Configuration { get; set; }

        string DeviceList { get; set; }

        bool IsStopped { get; }

        bool CanConfigureChannel { get; set; }

        IInstrument Instrument { get; }

        ViewType SupportedViewTypes { get; }

        /// <summary>Whether the channels' graph is hidden.</summary>
        bool HideGraph { get; }

        /// <summary>The channels shown as cards.</summary>
        ObservableCollection<ISelectableItemViewModel> SelectableItems { get; }

        /// <summary>The channels shown as table rows.</summary>
        ObservableCollection<ITableRowViewModel> TableRows { get; }

        void AddFinalizeObserver(IFinalizeViewModelObserver observer);

        void AddStateObserver(IInstrumentStateObserver observer);

        void AddChannelViewModelObserver(IChannelViewModelObserver observer);

        void AddAttributeActionList(IViewModelAttributeActionList actionList);

        void RemoveAttributeActionList(IViewModelAttributeActionList actionList);

        bool SupportsCapture { get; }

        HideGraphOptions ShouldHideGraph { get; set; }

        void Initialize();

        void StartInstrument();

        void StopInstrument();

        void FinalizeViewModel();

        /// <summary>Selects the channels given, and no others.</summary>
        void SelectChannels(IEnumerable<IChannelViewModel> channels);

        bool SupportsRecording { get; }

        /// <summary>What a channel of the instrument is called (as "Channel").</summary>
        string ChannelType { get; }

        /// <summary>The attributes the configuration pane shows for the channels selected.</summary>
        IEnumerable<IViewModelAttribute> ConfigurationPaneViewModelAttributesForSelectedChannels { get; }

        /// <summary>Called when the channels selected change, to show them in the configuration pane.</summary>
        Action RaiseSelectionChangedDelegateForConfigurationPane { get; set; }

        Action RedrawItemConfigurationPaneDelegate { get; set; }

        Action RedrawDocumentConfigurationPaneDelegate { get; set; }

        Action RefreshConfigurationPaneDelegate { get; set; }

        bool CanAddChannel { get; }

        bool CanRemoveChannel { get; }

        bool CanDuplicateChannel { get; }

        bool CanShowChannel { get; }

        bool CanHideChannel { get; }

        void AddChannel();

        void RemoveSelectedChannels();

        void DuplicateSelectedChannels();

        void ShowSelectedChannels();

        void HideSelectedChannels();
    }

    public enum NotificationIdentifier
    {
        Unclassified
    }

    public sealed class InstrumentNotification
    {
        public InstrumentNotification(string title, string description, NotificationIdentifier identifier)
        {
            Title = title;
            Description = description;
            Identifier = identifier;
        }

        public string Title { get; }

        public string Description { get; }

        public NotificationIdentifier Identifier { get; }
    }

    public static class NotificationFactory
    {
        /// <summary>A warning to announce to the user.</summary>
        public static InstrumentNotification AnnounceFromWarning(string title, string description, object source, NotificationIdentifier identifier) =>
            new InstrumentNotification(title, description, identifier);
    }

    public interface IInstrumentNotificationCollection
    {
        void Add(InstrumentNotification notification);
    }

    public sealed class InstrumentNotificationCollection : Collection<InstrumentNotification>, IInstrumentNotificationCollection
    {
    }

    /// <summary>
    /// An instrument that starts stopped or running, with a configuration and a device list: starting, stopping,
    /// a new configuration, new devices and shutdown are told to its observers, and each batch of data its caller
    /// acquires goes to its recorder observer.
    /// </summary>
    public sealed class Instrument : IInstrument, IInstrumentMemento, IDeviceListInformation
    {
        private readonly List<IInstrumentStateObserver> stateObservers = new List<IInstrumentStateObserver>();
        private readonly List<IInstrumentAttributeObserver> attributeObservers = new List<IInstrumentAttributeObserver>();
        private readonly List<DeviceIdentificationInformation> devices = new List<DeviceIdentificationInformation>();
        private readonly List<IInstrumentInteractionObserver> interactionObservers = new List<IInstrumentInteractionObserver>();

        public Instrument(string configuration, string deviceList, bool isStopped, bool supportsSavingRunState, double throughput, IEnumerable<DataInformation> dataNamesAndTypes)
        {
            Configuration = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.AutomaticallyApplied,
                new HelpSource(this, nameof(Configuration)), configuration);
            IsInteractionEnabled = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.AutomaticallyApplied,
                new HelpSource(this, nameof(IsInteractionEnabled)), true);
            JsonString = deviceList;
            IsStopped = isStopped;
            SupportsSavingRunState = supportsSavingRunState;
            Throughput = throughput;
            DataNamesAndTypes = dataNamesAndTypes.ToList();
        }

        public bool IsStopped { get; private set; }

        public bool IsErrored { get; set; }

        public IBooleanAttribute IsInteractionEnabled { get; }

        public bool SupportsSavingRunState { get; }

        public IInstrumentMemento Memento => this;

        public IStringAttribute Configuration { get; }

        public IDeviceListInformation DeviceListInformation => this;

        public string JsonString { get; private set; }

        public IStringAttribute Name { get; } = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.AutomaticallyApplied,
            new HelpSource(null, nameof(Name)), string.Empty);

        public bool SupportsOfflineDevices { get; set; }

        /// <summary>The devices the instrument was given to add (and not removed since).</summary>
        public IEnumerable<DeviceIdentificationInformation> DeviceIdentificationInformations => devices.ToList();

        public ViewType SupportedViewTypes { get; set; } = ViewType.Panels;

        public bool AutoStartInstrument { get; set; }

        public bool ShowTargetSelector { get; set; }

        public bool IsUpdatingOrUpdated { get; set; }

        public bool IsQueryingOrQueried { get; set; }

        public ExternalSessionOverride ExternalSessionOverride { get; private set; }

        /// <summary>How many times the instrument saved its configuration, and stopped all its outputs.</summary>
        public int SaveCount { get; private set; }

        public int StopAllOutputsCount { get; private set; }

        /// <summary>The services the instrument offers besides itself (as its pin map service).</summary>
        public IList<object> Services { get; } = new List<object>();

        public IDeviceManager DeviceManager { get; } = new DeviceManager();

        public ITaskNameProvider TaskNameProvider { get; set; }

        public double Throughput { get; }

        public IEnumerable<DataInformation> DataNamesAndTypes { get; }

        /// <summary>The instrument can record when it gives any data.</summary>
        public bool CanRecord => DataNamesAndTypes.Any();

        public IDataRecorderObserver RecorderObserver { get; set; }

        /// <summary>The notifications collected while recording.</summary>
        public InstrumentNotificationCollection Notifications { get; } = new InstrumentNotificationCollection();

        public bool IsShutDown { get; private set; }

        public void AddDevices(IEnumerable<DeviceIdentificationInformation> devicesToAdd) => devices.AddRange(devicesToAdd);

        public void RemoveDevices(IEnumerable<DeviceIdentificationInformation> devicesToRemove) => devicesToRemove.ToList().ForEach(d => devices.Remove(d));

        /// <summary>Runs the update's action, as the hardware is updated.</summary>
        public void UpdateHardwareWithAction(UpdateAction updateAction) => updateAction.Execute();

        public void SaveConfiguration() => SaveCount++;

        public void UpdateExternalSessionOverride(ExternalSessionOverride sessionOverride) => ExternalSessionOverride = sessionOverride;

        public void StopAllOutputs() => StopAllOutputsCount++;

        public QueryResult<T> QueryService<T>()
            where T : class => new QueryResult<T>(new object[] { this }.Concat(Services).OfType<T>());

        public void AddStateObserver(IInstrumentStateObserver observer) => stateObservers.Add(observer);

        public void RemoveStateObserver(IInstrumentStateObserver observer) => stateObservers.Remove(observer);

        public void AddAttributeObserver(IInstrumentAttributeObserver observer) => attributeObservers.Add(observer);

        public void RemoveAttributeObserver(IInstrumentAttributeObserver observer) => attributeObservers.Remove(observer);

        public void AddInteractionObserver(IInstrumentInteractionObserver observer) => interactionObservers.Add(observer);

        public void RemoveInteractionObserver(IInstrumentInteractionObserver observer) => interactionObservers.Remove(observer);

        public void Start()
        {
            if (IsStopped)
            {
                IsStopped = false;
                stateObservers.ToList().ForEach(o => o.OnStart(this));
            }
        }

        public void Stop()
        {
            var wasStarted = !IsStopped;
            IsStopped = true;
            stateObservers.ToList().ForEach(o => o.OnStop(this, false, wasStarted));
        }

        public void ChangeConfiguration(string configuration)
        {
            Configuration.CurrentValue = configuration;
            attributeObservers.ToList().ForEach(o => o.OnChangeAttributes(this, new IAttribute[] { Configuration }));
        }

        public void UpdateDevices(string deviceList)
        {
            JsonString = deviceList;
            stateObservers.ToList().ForEach(o => o.OnUpdateConfiguration(this));
        }

        /// <summary>The data of the latest batch acquired, by name.</summary>
        public IDictionary<string, object> LatestData { get; } = new Dictionary<string, object>();

        /// <summary>Keeps a batch of acquired data, by name, as the latest and hands it to the recorder observer.</summary>
        public void Acquire(IEnumerable<string> dataNames, IEnumerable<object> data)
        {
            dataNames.Zip(data, (name, value) => LatestData[name] = value).ToList();
            RecorderObserver?.OnNewData(this, dataNames, data, Notifications);
        }

        public void Shutdown()
        {
            stateObservers.ToList().ForEach(o => o.OnShutdown(this));
            IsShutDown = true;
        }
    }
}
