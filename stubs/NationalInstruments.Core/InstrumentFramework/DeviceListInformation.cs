// Stands in for the host framework's device list information (NationalInstruments.InstrumentFramework): the devices a
// task's device list names (comma-separated) and the servers they are on, as the unified device manager discovered them
// (the local server for a device it does not know, or without a manager).
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework
{
    public sealed class DeviceListInformation
    {
        private readonly UnifiedDeviceManager unifiedDeviceManager;

        public DeviceListInformation(UnifiedDeviceManager unifiedDeviceManager, string deviceList, bool supportsOfflineDevices)
        {
            this.unifiedDeviceManager = unifiedDeviceManager;
            DeviceNames = (deviceList ?? string.Empty).Split(',').Select(d => d.Trim()).Where(d => d.Length > 0).ToList();
            SupportsOfflineDevices = supportsOfflineDevices;
        }

        public IReadOnlyList<string> DeviceNames { get; }

        public bool SupportsOfflineDevices { get; }

        /// <summary>The servers of the devices, each once, in the order of the devices.</summary>
        public IEnumerable<GrpcDeviceServerIdentifier> GetServersForDevices() =>
            DeviceNames.Select(name => unifiedDeviceManager?.Devices.FirstOrDefault(d => d.DeviceName == name)?.Server ?? GrpcDeviceServerIdentifier.Default).Distinct().ToList();
    }
}
