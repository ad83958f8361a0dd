// Stands in for the host framework's unified device manager (NationalInstruments.InstrumentFramework): the devices it
// has discovered and those in a debugging session (plain lists the caller fills), the discovered ones handed to each
// observer it adds; each device as discovery describes it (name, product, chassis or parent and slot, server, kind,
// and for each SFP type it supports the name of its soft front panel; presentations, expansion and model-specific
// panel the same for each); and the pin map service: whether a pin map is active and the sites of each device's
// connections, as the caller sets them; the active one is the one the host exports.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework
{
    public enum DeviceType
    {
        Device,
        Chassis
    }

    /// <summary>A device found by discovery.</summary>
    public interface IDeviceDescriptor
    {
        IDeviceCreationInformation FirstDeviceCreationInformation { get; }

        string DeviceName { get; }

        string ProductName { get; }

        ulong ProductIdentifier { get; }

        string ChassisOrParentName { get; }

        ulong ChassisOrParentSlot { get; }

        GrpcDeviceServerIdentifier Server { get; }

        DeviceType DeviceType { get; }

        IEnumerable<string> SupportedSfpTypes { get; }

        /// <summary>The name of the device's soft front panel of the SFP type; empty for a type it does not support.</summary>
        string SfpNameForSfpType(string sfpType);

        PanelPresentation PresentationsForSfpType(string sfpType);

        ExpansionSupportType SupportsExpansionForSfpType(string sfpType);

        SpecializedModelInformation SpecializedSfpForSfpType(string sfpType);
    }

    public sealed class DeviceDescriptor : IDeviceDescriptor
    {
        public DeviceDescriptor(string deviceName)
        {
            DeviceName = deviceName;
        }

        public IDeviceCreationInformation FirstDeviceCreationInformation => new DeviceCreationInformation(DeviceName);

        public string DeviceName { get; }

        public string ProductName { get; set; } = string.Empty;

        public ulong ProductIdentifier { get; set; }

        public string ChassisOrParentName { get; set; } = string.Empty;

        public ulong ChassisOrParentSlot { get; set; }

        public GrpcDeviceServerIdentifier Server { get; set; } = GrpcDeviceServerIdentifier.Default;

        public DeviceType DeviceType { get; set; }

        /// <summary>The name of the soft front panel of each SFP type the device supports, in the order they were added.</summary>
        public IDictionary<string, string> SfpNames { get; } = new Dictionary<string, string>();

        public PanelPresentation Presentations { get; set; }

        public ExpansionSupportType ExpansionSupport { get; set; }

        public SpecializedModelInformation SpecializedModel { get; set; }

        public IEnumerable<string> SupportedSfpTypes => SfpNames.Keys;

        public string SfpNameForSfpType(string sfpType) => SfpNames.TryGetValue(sfpType, out var name) ? name : string.Empty;

        public PanelPresentation PresentationsForSfpType(string sfpType) => SfpNames.ContainsKey(sfpType) ? Presentations : PanelPresentation.Default;

        public ExpansionSupportType SupportsExpansionForSfpType(string sfpType) => SfpNames.ContainsKey(sfpType) ? ExpansionSupport : ExpansionSupportType.None;

        public SpecializedModelInformation SpecializedSfpForSfpType(string sfpType) => SfpNames.ContainsKey(sfpType) ? SpecializedModel : default;
    }

    public interface IUnifiedDeviceDiscoveryObserver
    {
        void OnAddDevices(IReadOnlyList<IDeviceDescriptor> addedDevices);

        void OnRenameDevices(IReadOnlyList<IDeviceDescriptor> renamedDevices, IReadOnlyList<string> originalNames, IReadOnlyList<string> newNames);

        void OnRemoveDevices(IReadOnlyList<IDeviceDescriptor> removedDevices);

        void OnUpdateDevices(IReadOnlyList<IDeviceDescriptor> updatedDevices);
    }

    /// <summary>The devices discovered, told to its observers.</summary>
    public class UnifiedDeviceManager
    {
        private readonly List<IUnifiedDeviceDiscoveryObserver> observers = new List<IUnifiedDeviceDiscoveryObserver>();

        public IReadOnlyList<IUnifiedDeviceDiscoveryObserver> Observers => observers;

        public IList<IDeviceDescriptor> Devices { get; } = new List<IDeviceDescriptor>();

        public IList<IDeviceDescriptor> DebuggableDevices { get; } = new List<IDeviceDescriptor>();

        /// <summary>The devices in a debugging session, by each SFP type they support.</summary>
        public IDictionary<string, IEnumerable<IDeviceDescriptor>> DebuggableDevicesBySfpType =>
            DebuggableDevices.SelectMany(device => device.SupportedSfpTypes.Select(sfpType => (SfpType: sfpType, Device: device)))
                .GroupBy(entry => entry.SfpType)
                .ToDictionary(group => group.Key, group => (IEnumerable<IDeviceDescriptor>)group.Select(entry => entry.Device).ToList());

        /// <summary>Adds the observer and hands it the devices discovered so far.</summary>
        public IReadOnlyList<IDeviceDescriptor> AddObserver(IUnifiedDeviceDiscoveryObserver observer)
        {
            observers.Add(observer);
            return Devices.ToList();
        }

        public void RemoveObserver(IUnifiedDeviceDiscoveryObserver observer) => observers.Remove(observer);
    }

    /// <summary>The pin map a task's instrument is handed.</summary>
    public interface IPinMapService
    {
        /// <summary>Gets a value indicating whether a pin map is active.</summary>
        bool IsActive { get; }

        /// <summary>The sites of the active pin map's connections on the device (-1 for a system connection).</summary>
        IEnumerable<int> GetSitesOfDevice(string deviceName);
    }

    public sealed class PinMapService : IPinMapService
    {
        public bool IsActive { get; set; }

        public IDictionary<string, IEnumerable<int>> SitesByDevice { get; } = new Dictionary<string, IEnumerable<int>>();

        public IEnumerable<int> GetSitesOfDevice(string deviceName) => SitesByDevice.TryGetValue(deviceName, out var sites) ? sites : Enumerable.Empty<int>();
    }

    public static class PinMapServiceHelpers
    {
        public static IPinMapService GetActivePinMapService(this ICompositionHost host) => host.GetSharedExportedValue<IPinMapService>();
    }
}
