// Stands in for the host framework's instrument manager (NationalInstruments.InstrumentFramework): what it knows of
// each instrument (whether it takes part in a unified task's layout, the panel presentations it supports and its
// weight in the layout's order) and of each driver (whether it works with offline devices), as lists the caller
// gives; the constants of instrument creation (no selected devices: an empty list of its own, told apart by
// reference); and the information an instrument is created from for a device.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework
{
    public static class Constants
    {
        public static class InstrumentCreation
        {
            public static readonly IEnumerable<string> NoSelectedDevices = new string[0];
        }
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

    public interface IInstrumentManager
    {
        /// <summary>The information on the instrument of the SFP type; null for an instrument it does not know.</summary>
        InstrumentFactoryInformation GetInstrumentFactoryInformation(string instrumentName);

        IEnumerable<InstrumentFactoryInformation> GetAllInstrumentFactoryInformation();

        IEnumerable<DriverFactoryInformation> GetAllDriverFactoryInformation();
    }

    public sealed class InstrumentManager : IInstrumentManager
    {
        private readonly IReadOnlyList<InstrumentFactoryInformation> instruments;
        private readonly IReadOnlyList<DriverFactoryInformation> drivers;

        public InstrumentManager(IEnumerable<InstrumentFactoryInformation> instruments, IEnumerable<DriverFactoryInformation> drivers)
        {
            this.instruments = instruments.ToList();
            this.drivers = drivers.ToList();
        }

        public InstrumentFactoryInformation GetInstrumentFactoryInformation(string instrumentName) => instruments.FirstOrDefault(i => i.InstrumentName == instrumentName);

        public IEnumerable<InstrumentFactoryInformation> GetAllInstrumentFactoryInformation() => instruments;

        public IEnumerable<DriverFactoryInformation> GetAllDriverFactoryInformation() => drivers;
    }

    public interface IDeviceCreationInformation
    {
        string DeviceName { get; }
    }

    public sealed class DeviceCreationInformation : IDeviceCreationInformation
    {
        public DeviceCreationInformation(GrpcDeviceServerIdentifier server, string deviceName, HelpSource helpSource, DeviceType deviceType, uint productId, string productName,
            string serialNumber, bool isSimulated, SyncDomainInfo syncDomainInfo)
        {
            DeviceName = deviceName;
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
}
