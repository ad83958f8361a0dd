// Stands in for the host framework's hardware discovery (NationalInstruments.SystemManagement): the catalog of the
// hardware discovered on the device servers, each piece with the soft front panel types it supports.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework;

namespace NationalInstruments.SystemManagement
{
    public interface IDiscoveryCatalog
    {
        IEnumerable<HardwareInformation> Hardware { get; }
    }

    public sealed class DiscoveryCatalog : IDiscoveryCatalog
    {
        public IList<HardwareInformation> Hardware { get; } = new List<HardwareInformation>();

        IEnumerable<HardwareInformation> IDiscoveryCatalog.Hardware => Hardware;
    }

    public sealed class HardwareInformation
    {
        public HardwareInformation(string name, GrpcDeviceServerIdentifier server, params string[] sfpTypes)
        {
            Name = name;
            Server = server;
            SfpTypes = sfpTypes;
        }

        public string Name { get; }

        /// <summary>The device server the hardware was discovered on.</summary>
        public GrpcDeviceServerIdentifier Server { get; }

        public IReadOnlyList<string> SfpTypes { get; }

        /// <summary>The device to create for this hardware on the server, when it supports one of the types.</summary>
        public bool TryGetDeviceCreationInformation(GrpcDeviceServerIdentifier server, IEnumerable<string> supportedSfpTypes, out IDeviceCreationInformation deviceCreationInformation)
        {
            deviceCreationInformation = SfpTypes.Intersect(supportedSfpTypes).Any() ? new DeviceCreationInformation(Name) : null;
            return deviceCreationInformation != null;
        }
    }
}
