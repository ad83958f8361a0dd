// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): the instrument manager that
// creates the instrument of a task through the driver factory of its instrument and driver (throwing when none
// serves them) and tells the caller how that went, and what it knows of each instrument (whether it takes part in a unified task's layout, the panel
// presentations it supports, its weight in the layout's order, whether its use is logged) and of each driver
// (whether it works with offline devices), as lists the caller gives; the constants of instrument creation; what a
// driver factory needs to create an instrument; the devices an instrument runs on; the usage logger handed to an
// instrument; (NationalInstruments.Core) the base of the host's disposable parts, the service query, and the work
// sequencer and poll timer an instrument runs on (each keeps what it was made with). The device manager knows its
// devices; the usage logger counts the saves of the task and keeps the channel views chosen.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework
{
    public partial interface IDriverFactory
    {
        /// <summary>Creates the instrument of a task; null when the driver cannot.</summary>
        IInstrument CreateInstrument(InstrumentManagerCreateParameters parameters);
    }

    public interface ICreateInstrumentObserver
    {
        void OnCreateInstrumentSuccess(IInstrumentManager manager, IInstrument instrument, string instrumentName, string driverName, string configuration, string deviceList, bool isStopped);

        void OnCreateInstrumentError(IInstrumentManager manager);
    }

    public sealed class InstrumentFactoryInformation
    {
        public InstrumentFactoryInformation(string instrumentName, bool supportsUnifiedLayout, PanelPresentation supportedPanelPresentations, double weight)
        {
            InstrumentName = instrumentName;
            SupportsUnifiedLayout = supportsUnifiedLayout;
            SupportedPanelPresentations = supportedPanelPresentations;
            Weight = weight;
        }

        /// <summary>The instrument's SFP type.</summary>
        public string InstrumentName { get; }

        public bool SupportsUnifiedLayout { get; }

        public PanelPresentation SupportedPanelPresentations { get; }

        /// <summary>Lower weights come first in a layout.</summary>
        public double Weight { get; }

        public bool EnableUsageLogger { get; set; }
    }

    public sealed class DriverFactoryInformation : IDriverFactoryInformation
    {
        public DriverFactoryInformation(string instrumentName, string driverName, bool supportsOfflineDevices)
        {
            InstrumentName = instrumentName;
            DriverName = driverName;
            SupportsOfflineDevices = supportsOfflineDevices;
        }

        public string InstrumentName { get; }

        public string DriverName { get; }

        public bool SupportsOfflineDevices { get; }
    }

    public static class Constants
    {
        public static class InstrumentCreation
        {
            /// <summary>No selected devices: an empty list of its own, told apart by reference.</summary>
            public static readonly IEnumerable<string> NoSelectedDevices = new string[0];
        }
    }

    public sealed class InstrumentManagerCreateParameters
    {
        public InstrumentManagerCreateParameters(string instrumentName, string driverName, IEnumerable<IDeviceCreationInformation> devices, IEnumerable<DeviceIdentifier> startupDevices,
            string configuration, string deviceList, bool isStopped, ICreateInstrumentObserver observer, IWorkSequencer workSequencer, IQueryService queryService, IPollTimer pollTimer, ITask task)
        {
            InstrumentName = instrumentName;
            DriverName = driverName;
            Devices = devices.ToList();
            StartupDevices = startupDevices.ToList();
            Configuration = configuration;
            DeviceList = deviceList;
            IsStopped = isStopped;
            Observer = observer;
            WorkSequencer = workSequencer;
            QueryService = queryService;
            PollTimer = pollTimer;
            Task = task;
        }

        public string InstrumentName { get; }

        public string DriverName { get; }

        public IReadOnlyList<IDeviceCreationInformation> Devices { get; }

        public IReadOnlyList<DeviceIdentifier> StartupDevices { get; }

        public string Configuration { get; }

        public string DeviceList { get; }

        public bool IsStopped { get; }

        public ICreateInstrumentObserver Observer { get; }

        public IWorkSequencer WorkSequencer { get; }

        public IQueryService QueryService { get; }

        public IPollTimer PollTimer { get; }

        public ITask Task { get; }
    }

    public partial interface IInstrumentManager
    {
        /// <summary>The soft front panel types (instrument names) that instruments can be created for.</summary>
        IEnumerable<string> GetSupportedSfpTypes();

        /// <summary>The information on the instrument of the SFP type; null for an instrument it does not know.</summary>
        InstrumentFactoryInformation GetInstrumentFactoryInformation(string instrumentName);

        IEnumerable<InstrumentFactoryInformation> GetAllInstrumentFactoryInformation();

        IEnumerable<DriverFactoryInformation> GetAllDriverFactoryInformation();

        /// <summary>Creates the instrument and tells the parameters' observer whether it succeeded.</summary>
        void CreateInstrument(InstrumentManagerCreateParameters parameters);
    }

    /// <summary>
    /// Creates instruments through the driver factories it imports (the first of the instrument and driver that creates
    /// one); keeps the instrument and driver information it is given.
    /// </summary>
    public sealed partial class InstrumentManager : IInstrumentManager
    {
        private readonly IReadOnlyList<InstrumentFactoryInformation> instruments;
        private readonly IReadOnlyList<DriverFactoryInformation> drivers;

        public InstrumentManager()
            : this(Enumerable.Empty<InstrumentFactoryInformation>(), Enumerable.Empty<DriverFactoryInformation>())
        {
        }

        public InstrumentManager(IEnumerable<InstrumentFactoryInformation> instruments, IEnumerable<DriverFactoryInformation> drivers)
        {
            this.instruments = instruments.ToList();
            this.drivers = drivers.ToList();
        }

        [ImportMany]
        public IEnumerable<Lazy<IDriverFactory, IDriverFactoryInformation>> DriverFactories { get; set; } = Enumerable.Empty<Lazy<IDriverFactory, IDriverFactoryInformation>>();

        public IEnumerable<string> GetSupportedSfpTypes() => DriverFactories.Select(f => f.Metadata.InstrumentName).Distinct();

        /// <summary>What it was given on the instrument; an instrument only a driver factory serves takes no part in layouts.</summary>
        public InstrumentFactoryInformation GetInstrumentFactoryInformation(string instrumentName) =>
            instruments.FirstOrDefault(i => i.InstrumentName == instrumentName)
            ?? (GetSupportedSfpTypes().Contains(instrumentName) ? new InstrumentFactoryInformation(instrumentName, false, PanelPresentation.Default, 0) : null);

        public IEnumerable<InstrumentFactoryInformation> GetAllInstrumentFactoryInformation() => instruments;

        public IEnumerable<DriverFactoryInformation> GetAllDriverFactoryInformation() => drivers;

        public void CreateInstrument(InstrumentManagerCreateParameters parameters)
        {
            var factories = DriverFactories.Where(f => f.Metadata.InstrumentName == parameters.InstrumentName && f.Metadata.DriverName == parameters.DriverName).ToList();
            if (factories.Count == 0)
            {
                throw new MissingDriverFactoryException();
            }
            var instrument = factories.Select(f => f.Value.CreateInstrument(parameters)).FirstOrDefault(i => i != null);
            if (instrument == null)
            {
                parameters.Observer.OnCreateInstrumentError(this);
                return;
            }
            parameters.Observer.OnCreateInstrumentSuccess(this, instrument, parameters.InstrumentName, parameters.DriverName,
                instrument.Memento.Configuration.CurrentValue, instrument.DeviceListInformation.JsonString, instrument.IsStopped);
        }
    }

    public interface IDeviceCreationInformation
    {
        string DeviceName { get; }
    }

    public class DeviceCreationInformation : IDeviceCreationInformation
    {
        public DeviceCreationInformation(string deviceName)
        {
            DeviceName = deviceName;
        }

        public DeviceCreationInformation(GrpcDeviceServerIdentifier server, string deviceName, HelpSource helpSource, DeviceType deviceType, uint productId, string productName,
            string serialNumber, bool isSimulated, SyncDomainInfo syncDomainInfo)
            : this(deviceName)
        {
            DeviceType = deviceType;
            ProductId = productId;
            ProductName = productName;
            SerialNumber = serialNumber;
            IsSimulated = isSimulated;
        }

        public string DeviceName { get; }

        public DeviceType DeviceType { get; }

        public uint ProductId { get; }

        public string ProductName { get; }

        public string SerialNumber { get; }

        public bool IsSimulated { get; }
    }

    /// <summary>The synchronization domain of a device (nothing the plug-in reads).</summary>
    public sealed class SyncDomainInfo
    {
    }

    public sealed class DeviceRenameInformation
    {
        public DeviceRenameInformation(DeviceCreationInformation device, string originalName)
        {
            Device = device;
            OriginalName = originalName;
        }

        public DeviceCreationInformation Device { get; }

        public string OriginalName { get; }
    }

    /// <summary>The devices an instrument runs on.</summary>
    public interface IDeviceManager
    {
        void AddDevices(IEnumerable<IDeviceCreationInformation> devices);

        void RenameDevices(IEnumerable<DeviceRenameInformation> devices);

        void RemoveDevices(IEnumerable<IDeviceCreationInformation> devices);

        IEnumerable<DeviceIdentificationInformation> DeviceIdentificationInformations { get; }

        bool TryGetDeviceInformation(DeviceIdentificationInformation device, out IDeviceInformation information);
    }

    /// <summary>Keeps the names of an instrument's devices.</summary>
    public sealed class DeviceManager : IDeviceManager
    {
        public IList<string> DeviceNames { get; } = new List<string>();

        /// <summary>What the manager knows of its devices.</summary>
        public IList<IDeviceInformation> DeviceInformations { get; } = new List<IDeviceInformation>();

        public IEnumerable<DeviceIdentificationInformation> DeviceIdentificationInformations =>
            DeviceInformations.Select(d => new DeviceIdentificationInformation(d.Name, d.ProductIdentifier)).ToList();

        public bool TryGetDeviceInformation(DeviceIdentificationInformation device, out IDeviceInformation information)
        {
            information = DeviceInformations.FirstOrDefault(d => d.Name == device.Name);
            return information != null;
        }

        public void AddDevices(IEnumerable<IDeviceCreationInformation> devices) => devices.ToList().ForEach(d => DeviceNames.Add(d.DeviceName));

        public void RenameDevices(IEnumerable<DeviceRenameInformation> devices) =>
            devices.ToList().ForEach(d => DeviceNames[DeviceNames.IndexOf(d.OriginalName)] = d.Device.DeviceName);

        public void RemoveDevices(IEnumerable<IDeviceCreationInformation> devices) => devices.ToList().ForEach(d => DeviceNames.Remove(d.DeviceName));
    }

    public interface IUnifiedDeviceDiscoveryObserver
    {
        void OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices);

        void OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> originalNames, IReadOnlyList<string> newNames);

        void OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices);

        void OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices);
    }

    /// <summary>Logs the use of an instrument.</summary>
    public interface ICeipLogger
    {
        void LogTaskSaved();

        /// <summary>Logs the channel view (cards or table) chosen.</summary>
        void LogTableVsSCTUsed(string channelViewMode);
    }

    public sealed class CeipLogger : ICeipLogger
    {
        public CeipLogger(string instrumentName)
        {
            InstrumentName = instrumentName;
        }

        /// <summary>Gets the logger of the unified tasks' usage.</summary>
        public static UnifiedTaskUsageLogger UnifiedTaskUsageLoggerInstance { get; } = new UnifiedTaskUsageLogger();

        public string InstrumentName { get; }

        /// <summary>How many saves of the instrument's task were logged.</summary>
        public int TasksSaved { get; private set; }

        public void LogTaskSaved() => TasksSaved++;

        /// <summary>The channel views chosen, in order.</summary>
        public IList<string> ChannelViewsUsed { get; } = new List<string>();

        public void LogTableVsSCTUsed(string channelViewMode) => ChannelViewsUsed.Add(channelViewMode);
    }

    /// <summary>A logger that logs nothing.</summary>
    public sealed class NullLogger : ICeipLogger
    {
        public static NullLogger Instance { get; } = new NullLogger();

        public void LogTaskSaved()
        {
        }

        public void LogTableVsSCTUsed(string channelViewMode)
        {
        }
    }
}

namespace NationalInstruments.Core
{
    public interface IQueryService
    {
        QueryResult<T> QueryService<T>()
            where T : class;
    }

    /// <summary>A part that frees what it holds once, when first disposed.</summary>
    public abstract class Disposable : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
                DisposeManagedResources();
            }
        }

        protected virtual void DisposeManagedResources()
        {
        }
    }

    /// <summary>Runs an instrument's work in order.</summary>
    public interface IWorkSequencer
    {
    }

    /// <summary>Polls an instrument at intervals.</summary>
    public interface IPollTimer
    {
    }

    /// <summary>A work sequencer that schedules its work with the activity manager it was made with.</summary>
    public sealed class WorkSequencer : IWorkSequencer
    {
        private WorkSequencer(IScheduledActivityManager scheduledActivityManager)
        {
            ScheduledActivityManager = scheduledActivityManager;
        }

        public IScheduledActivityManager ScheduledActivityManager { get; }

        public static IWorkSequencer CreateAsynchronousWorkSequencer(IScheduledActivityManager scheduledActivityManager) => new WorkSequencer(scheduledActivityManager);
    }

    /// <summary>A poll timer that polls on the work sequencer it was made with.</summary>
    public sealed class PollTimer : IPollTimer
    {
        private PollTimer(IWorkSequencer workSequencer, bool isEnabled)
        {
            WorkSequencer = workSequencer;
            IsEnabled = isEnabled;
        }

        public IWorkSequencer WorkSequencer { get; }

        public bool IsEnabled { get; }

        public static IPollTimer CreateAsynchronousPollTimer(IWorkSequencer workSequencer, bool isEnabled) => new PollTimer(workSequencer, isEnabled);
    }
}
