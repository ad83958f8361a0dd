// Stands in for the host's instrument framework (NationalInstruments.InstrumentFramework) as documents edit
// instruments: graph options, the external-session override, the identification
// and presence of an instrument's devices, the placeholder instrument of a task whose instrument could not be made, the
// exceptions instrument creation throws (driver or application too old, driver missing), the discovery manager
// (NationalInstruments.SystemManagement); (NationalInstruments.Core) the services a document aggregates.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.Design;

namespace NationalInstruments.InstrumentFramework
{
    public enum HideGraphOptions
    {
        Auto,
        NoPlot,
        Plot
    }

    public enum ExternalSessionOverride
    {
        None,
        SimulatedWithExternalSessions
    }

    public enum DevicePresence
    {
        Present,
        Absent,
        RemoteUnavailable
    }

    /// <summary>Names a device of an instrument: its name and product.</summary>
    public sealed class DeviceIdentificationInformation : IEquatable<DeviceIdentificationInformation>
    {
        public DeviceIdentificationInformation(string name, ulong productIdentifier)
        {
            Name = name;
            ProductIdentifier = productIdentifier;
        }

        public string Name { get; }

        public ulong ProductIdentifier { get; }

        public bool Equals(DeviceIdentificationInformation other) => other != null && other.Name == Name && other.ProductIdentifier == ProductIdentifier;

        public override bool Equals(object obj) => Equals(obj as DeviceIdentificationInformation);

        public override int GetHashCode() => (Name ?? string.Empty).GetHashCode() ^ ProductIdentifier.GetHashCode();
    }

    /// <summary>What an instrument knows of one of its devices.</summary>
    public interface IDeviceInformation
    {
        string Name { get; }

        string ProductName { get; }

        ulong ProductIdentifier { get; }

        string BusType { get; }

        string ChassisOrParentName { get; }

        ulong ChassisOrParentSlot { get; }

        bool IsSimulated { get; }

        DevicePresence DevicePresence { get; }

        GrpcDeviceServerIdentifier Server { get; }
    }

    /// <summary>The instrument of a task whose instrument could not be made: it supports no view and does nothing.</summary>
    public sealed class NullInstrument : IInstrument, IInstrumentMemento, IDeviceListInformation
    {
        public bool IsStopped => true;

        public bool SupportsSavingRunState => false;

        public IInstrumentMemento Memento => this;

        public IStringAttribute Configuration { get; } = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.AutomaticallyApplied, new HelpSource(null, nameof(Configuration)), string.Empty);

        public IStringAttribute Name { get; } = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.AutomaticallyApplied, new HelpSource(null, nameof(Name)), string.Empty);

        public IBooleanAttribute IsInteractionEnabled { get; } = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.AutomaticallyApplied, new HelpSource(null, nameof(IsInteractionEnabled)), false);

        public bool IsErrored => false;

        public IDeviceListInformation DeviceListInformation => this;

        public string JsonString => string.Empty;

        public bool SupportsOfflineDevices => false;

        public IEnumerable<DeviceIdentificationInformation> DeviceIdentificationInformations => Enumerable.Empty<DeviceIdentificationInformation>();

        public IDeviceManager DeviceManager { get; } = new DeviceManager();

        public ITaskNameProvider TaskNameProvider { get; set; }

        public ViewType SupportedViewTypes => ViewType.None;

        public bool AutoStartInstrument => false;

        public bool ShowTargetSelector => false;

        public bool IsUpdatingOrUpdated => false;

        public bool IsQueryingOrQueried => false;

        public double Throughput => 0;

        public IEnumerable<DataInformation> DataNamesAndTypes => Enumerable.Empty<DataInformation>();

        public bool CanRecord => false;

        public IDataRecorderObserver RecorderObserver { get; set; }

        public void AddStateObserver(IInstrumentStateObserver observer)
        {
        }

        public void RemoveStateObserver(IInstrumentStateObserver observer)
        {
        }

        public void AddAttributeObserver(IInstrumentAttributeObserver observer)
        {
        }

        public void RemoveAttributeObserver(IInstrumentAttributeObserver observer)
        {
        }

        public void AddInteractionObserver(IInstrumentInteractionObserver observer)
        {
        }

        public void RemoveInteractionObserver(IInstrumentInteractionObserver observer)
        {
        }

        public void AddDevices(IEnumerable<DeviceIdentificationInformation> devices)
        {
        }

        public void RemoveDevices(IEnumerable<DeviceIdentificationInformation> devices)
        {
        }

        public void UpdateHardwareWithAction(UpdateAction updateAction)
        {
        }

        public void SaveConfiguration()
        {
        }

        public void UpdateExternalSessionOverride(ExternalSessionOverride sessionOverride)
        {
        }

        public void StopAllOutputs()
        {
        }

        public void Shutdown()
        {
        }

        public QueryResult<T> QueryService<T>()
            where T : class => QueryResult<T>.Empty;
    }

    /// <summary>The installed driver is older than the task needs.</summary>
    public class MinimumDriverVersionException : Exception
    {
        public MinimumDriverVersionException(string driverName, uint minimumRequiredVersion, GrpcDeviceServerIdentifier server)
            : base($"{driverName} needs version {PublicVersionForVersionNumber(minimumRequiredVersion)}")
        {
            DriverName = driverName;
            MinimumRequiredVersion = minimumRequiredVersion;
            Server = server;
        }

        public string DriverName { get; }

        public uint MinimumRequiredVersion { get; }

        public GrpcDeviceServerIdentifier Server { get; }

        /// <summary>The version as users know it: a number MMmmbbbb (as 21030000) reads "21.3".</summary>
        public static string PublicVersionForVersionNumber(uint version) => $"{version / 1000000}.{version / 10000 % 100 / 10}";
    }

    /// <summary>The application is older than the task's instrument needs.</summary>
    public class MinimumApplicationVersionException : Exception
    {
    }

    /// <summary>No driver factory makes the task's instrument.</summary>
    public class MissingDriverFactoryException : Exception
    {
    }
}

namespace NationalInstruments.SystemManagement
{
    /// <summary>Runs the discovery of hardware.</summary>
    public interface IDiscoveryManager
    {
    }
}

namespace NationalInstruments.Core
{
    public interface IServiceAggregator
    {
        void AttachService(object service);

        bool RemoveService(object service);

        int RemoveAll(Predicate<object> match);

        void SetService<T>(object service)
            where T : class;
    }

    /// <summary>Keeps services and finds those of a type: the one set for the type first, then those attached.</summary>
    public sealed class ServiceAggregator : IServiceAggregator, IQueryService
    {
        private readonly List<object> services = new List<object>();
        private readonly Dictionary<Type, object> servicesSet = new Dictionary<Type, object>();

        public void AttachService(object service) => services.Add(service);

        public bool RemoveService(object service) => services.Remove(service);

        public int RemoveAll(Predicate<object> match) => services.RemoveAll(match);

        public void SetService<T>(object service)
            where T : class => servicesSet[typeof(T)] = service;

        public QueryResult<T> QueryService<T>()
            where T : class => new QueryResult<T>((servicesSet.TryGetValue(typeof(T), out var set) ? new[] { set } : new object[0]).Concat(services).OfType<T>());
    }
}
