// Stands in for the host framework's unified device manager (NationalInstruments.InstrumentFramework): the devices
// it lists (a plain list the caller fills) and the devices that can be debugged, also by the SFP type they
// support; each device is described by its name, product, chassis, server, kind, whether it is simulated and the
// SFP types it supports, with the name of its soft front panel for each.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>The kinds of device the device manager lists; only Dc devices are laid out in a new unified task.</summary>
    public enum DeviceType
    {
        Dc,
        Interactive
    }

    public interface IDeviceDescriptor
    {
        string DeviceName { get; }

        string ProductName { get; }

        string ChassisOrParentName { get; }

        GrpcDeviceServerIdentifier Server { get; }

        DeviceType DeviceType { get; }

        bool IsSimulated { get; }

        IEnumerable<string> SupportedSfpTypes { get; }

        /// <summary>The SFP types the device prefers among those it supports.</summary>
        IEnumerable<string> PrioritizedSfpTypes { get; }

        /// <summary>The name of the device's soft front panel of the SFP type; empty for a type it does not support.</summary>
        string SfpNameForSfpType(string sfpType);

        IDeviceCreationInformation FirstDeviceCreationInformation { get; }
    }

    public sealed class DeviceDescriptor : IDeviceDescriptor
    {
        public DeviceDescriptor(string deviceName)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; }

        public string ProductName { get; set; } = string.Empty;

        public string ChassisOrParentName { get; set; } = string.Empty;

        public GrpcDeviceServerIdentifier Server { get; set; } = GrpcDeviceServerIdentifier.Default;

        public DeviceType DeviceType { get; set; }

        public bool IsSimulated { get; set; }

        /// <summary>The name of the soft front panel of each SFP type the device supports, in the order they were added.</summary>
        public IDictionary<string, string> SfpNames { get; } = new Dictionary<string, string>();

        public IEnumerable<string> SupportedSfpTypes => SfpNames.Keys;

        public IEnumerable<string> PrioritizedSfpTypes { get; set; } = Enumerable.Empty<string>();

        public string SfpNameForSfpType(string sfpType) => SfpNames.TryGetValue(sfpType, out var name) ? name : string.Empty;

        public IDeviceCreationInformation FirstDeviceCreationInformation => new DeviceCreationInformation(DeviceName);
    }

    /// <summary>The devices discovered, told to its observers.</summary>
    public class UnifiedDeviceManager
    {
        private readonly List<IUnifiedDeviceDiscoveryObserver> observers = new List<IUnifiedDeviceDiscoveryObserver>();

        public IReadOnlyList<IUnifiedDeviceDiscoveryObserver> Observers => observers;

        /// <summary>Adds the observer; returns the devices discovered so far.</summary>
        public IReadOnlyList<IDeviceDescriptor> AddObserver(IUnifiedDeviceDiscoveryObserver observer)
        {
            observers.Add(observer);
            return Devices.ToList();
        }

        /// <summary>Devices found: kept and told to the observers.</summary>
        public void AddDevices(IReadOnlyList<IDeviceDescriptor> devices)
        {
            devices.ToList().ForEach(Devices.Add);
            observers.ToList().ForEach(o => o.OnAddDevices(devices));
        }

        /// <summary>Devices gone: dropped and told to the observers.</summary>
        public void RemoveDevices(IReadOnlyList<IDeviceDescriptor> devices)
        {
            devices.ToList().ForEach(d => Devices.Remove(d));
            observers.ToList().ForEach(o => o.OnRemoveDevices(devices));
        }

        public void RemoveObserver(IUnifiedDeviceDiscoveryObserver observer) => observers.Remove(observer);

        public IList<IDeviceDescriptor> Devices { get; } = new List<IDeviceDescriptor>();

        public IList<IDeviceDescriptor> DebuggableDevices { get; } = new List<IDeviceDescriptor>();

        public IReadOnlyDictionary<string, IReadOnlyList<IDeviceDescriptor>> DebuggableDevicesBySfpType =>
            DebuggableDevices.SelectMany(device => device.SupportedSfpTypes.Select(sfpType => (SfpType: sfpType, Device: device)))
                .GroupBy(entry => entry.SfpType)
                .ToDictionary(group => group.Key, group => (IReadOnlyList<IDeviceDescriptor>)group.Select(entry => entry.Device).ToList());
    }
}
