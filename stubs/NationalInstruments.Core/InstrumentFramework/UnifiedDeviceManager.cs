// Stands in for the host framework's unified device manager (NationalInstruments.InstrumentFramework): the devices
// it lists (a plain list the caller fills, handed to each observer it adds) and the devices that can be debugged,
// also by the SFP type they support; each device is described by its name, product, chassis or parent and slot,
// server, kind, whether it is simulated and the SFP types it supports, with the name of its soft front panel for each
// (its presentations, expansion and model-specific panel the same for each); a device found by name and server.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>
    /// The kinds of device the device manager lists; only Dc devices are laid out in a new unified task, and only Device
    /// ones (not a Chassis) are offered by the instrument picker.
    /// </summary>
    public enum DeviceType
    {
        Dc,
        Interactive,
        Device,
        Chassis
    }

    public interface IDeviceDescriptor
    {
        string DeviceName { get; }

        string ProductName { get; }

        ulong ProductIdentifier { get; }

        string ChassisOrParentName { get; }

        ulong ChassisOrParentSlot { get; }

        GrpcDeviceServerIdentifier Server { get; }

        DeviceType DeviceType { get; }

        bool IsSimulated { get; }

        IEnumerable<string> SupportedSfpTypes { get; }

        /// <summary>The SFP types the device prefers among those it supports.</summary>
        IEnumerable<string> PrioritizedSfpTypes { get; }

        /// <summary>The name of the device's soft front panel of the SFP type; empty for a type it does not support.</summary>
        string SfpNameForSfpType(string sfpType);

        PanelPresentation PresentationsForSfpType(string sfpType);

        ExpansionSupportType SupportsExpansionForSfpType(string sfpType);

        SpecializedModelInformation SpecializedSfpForSfpType(string sfpType);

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

        public ulong ProductIdentifier { get; set; }

        public string ChassisOrParentName { get; set; } = string.Empty;

        public ulong ChassisOrParentSlot { get; set; }

        public GrpcDeviceServerIdentifier Server { get; set; } = GrpcDeviceServerIdentifier.Default;

        public DeviceType DeviceType { get; set; }

        public bool IsSimulated { get; set; }

        /// <summary>The name of the soft front panel of each SFP type the device supports, in the order they were added.</summary>
        public IDictionary<string, string> SfpNames { get; } = new Dictionary<string, string>();

        public IEnumerable<string> SupportedSfpTypes => SfpNames.Keys;

        public IEnumerable<string> PrioritizedSfpTypes { get; set; } = Enumerable.Empty<string>();

        public string SfpNameForSfpType(string sfpType) => SfpNames.TryGetValue(sfpType, out var name) ? name : string.Empty;

        public PanelPresentation Presentations { get; set; }

        public ExpansionSupportType ExpansionSupport { get; set; }

        public SpecializedModelInformation SpecializedModel { get; set; }

        public PanelPresentation PresentationsForSfpType(string sfpType) => SfpNames.ContainsKey(sfpType) ? Presentations : PanelPresentation.Default;

        public ExpansionSupportType SupportsExpansionForSfpType(string sfpType) => SfpNames.ContainsKey(sfpType) ? ExpansionSupport : ExpansionSupportType.None;

        public SpecializedModelInformation SpecializedSfpForSfpType(string sfpType) => SfpNames.ContainsKey(sfpType) ? SpecializedModel : default;

        public IDeviceCreationInformation FirstDeviceCreationInformation => new DeviceCreationInformation(DeviceName);
    }

    /// <summary>The devices discovered, told to its observers.</summary>
    public class UnifiedDeviceManager
    {
        private readonly List<IUnifiedDeviceDiscoveryObserver> observers = new List<IUnifiedDeviceDiscoveryObserver>();

        public IReadOnlyList<IUnifiedDeviceDiscoveryObserver> Observers => observers;

        /// <summary>The device of that name on that server; null when none was discovered.</summary>
        public IDeviceDescriptor GetDeviceDescriptor(string deviceName, GrpcDeviceServerIdentifier server) =>
            Devices.FirstOrDefault(d => d.DeviceName == deviceName && d.Server == server);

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

        public IDictionary<string, IEnumerable<IDeviceDescriptor>> DebuggableDevicesBySfpType =>
            DebuggableDevices.SelectMany(device => device.SupportedSfpTypes.Select(sfpType => (SfpType: sfpType, Device: device)))
                .GroupBy(entry => entry.SfpType)
                .ToDictionary(group => group.Key, group => (IEnumerable<IDeviceDescriptor>)group.Select(entry => entry.Device).ToList());
    }
}
