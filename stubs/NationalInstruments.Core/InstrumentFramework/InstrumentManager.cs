// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework): the instrument manager that
// creates the instrument of a task through the driver factory of its instrument and driver and tells the caller how
// that went; what a driver factory needs to create an instrument; the devices an instrument runs on (the unified
// device manager, the devices it finds and the pin map service are in NationalInstruments.InstrumentFramework.Controls,
// beside the device servers); the usage logger handed to an instrument;
// (NationalInstruments.Core) the base
// of the host's disposable parts, the service query, and the work sequencer and poll timer an instrument runs on.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Core;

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

    public sealed partial class InstrumentFactoryInformation
    {
        public bool EnableUsageLogger { get; set; }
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

        InstrumentFactoryInformation GetInstrumentFactoryInformation(string instrumentName);

        /// <summary>Creates the instrument and tells the parameters' observer whether it succeeded.</summary>
        void CreateInstrument(InstrumentManagerCreateParameters parameters);
    }

    /// <summary>
    /// Creates instruments through the driver factories it imports (the first of the instrument and driver that creates
    /// one); keeps the factory information it is given.
    /// </summary>
    public sealed partial class InstrumentManager : IInstrumentManager
    {
        [ImportMany]
        public IEnumerable<Lazy<IDriverFactory, IDriverFactoryInformation>> DriverFactories { get; set; } = Enumerable.Empty<Lazy<IDriverFactory, IDriverFactoryInformation>>();

        public IDictionary<string, InstrumentFactoryInformation> FactoryInformation { get; } = new Dictionary<string, InstrumentFactoryInformation>();

        public IEnumerable<string> GetSupportedSfpTypes() => DriverFactories.Select(f => f.Metadata.InstrumentName).Distinct();

        public InstrumentFactoryInformation GetInstrumentFactoryInformation(string instrumentName) =>
            FactoryInformation.TryGetValue(instrumentName, out var information) ? information : new InstrumentFactoryInformation();

        public void CreateInstrument(InstrumentManagerCreateParameters parameters)
        {
            var instrument = DriverFactories.Where(f => f.Metadata.InstrumentName == parameters.InstrumentName && f.Metadata.DriverName == parameters.DriverName)
                .Select(f => f.Value.CreateInstrument(parameters)).FirstOrDefault(i => i != null);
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

        public string DeviceName { get; }
    }

    public sealed class DeviceRenameInformation
    {
        public DeviceRenameInformation(DeviceCreationInformation device, string newName)
        {
            Device = device;
            NewName = newName;
        }

        public DeviceCreationInformation Device { get; }

        public string NewName { get; }
    }

    /// <summary>The devices an instrument runs on.</summary>
    public interface IDeviceManager
    {
        void AddDevices(IEnumerable<IDeviceCreationInformation> devices);

        void RenameDevices(IEnumerable<DeviceRenameInformation> devices);

        void RemoveDevices(IEnumerable<IDeviceCreationInformation> devices);
    }

    /// <summary>Keeps the names of an instrument's devices.</summary>
    public sealed class DeviceManager : IDeviceManager
    {
        public IList<string> DeviceNames { get; } = new List<string>();

        public void AddDevices(IEnumerable<IDeviceCreationInformation> devices) => devices.ToList().ForEach(d => DeviceNames.Add(d.DeviceName));

        public void RenameDevices(IEnumerable<DeviceRenameInformation> devices) =>
            devices.ToList().ForEach(d => DeviceNames[DeviceNames.IndexOf(d.Device.DeviceName)] = d.NewName);

        public void RemoveDevices(IEnumerable<IDeviceCreationInformation> devices) => devices.ToList().ForEach(d => DeviceNames.Remove(d.DeviceName));
    }

    /// <summary>Logs the use of an instrument.</summary>
    public interface ICeipLogger
    {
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
    }

    /// <summary>A logger that logs nothing.</summary>
    public sealed class NullLogger : ICeipLogger
    {
        public static NullLogger Instance { get; } = new NullLogger();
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
}
