using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Document.Plugins;
using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A panel of a unified task's layout that stands for a hardware device; the panel created for it starts with the
    /// device.
    /// </summary>
    public class DeviceLayoutInformation : PickerLayoutInformation, IPanelPluginInitializer
    {
        private readonly IPinMapService _pinMapService;

        /// <summary>
        /// Initializes the panel of <paramref name="deviceDescriptor"/> in a container of <paramref name="modelDefinitionType"/>:
        /// named after the device, in its chassis slot, on its server, of the panel type, presentations and model the
        /// device gives that SFP type; its pin sites come from <paramref name="pinMapService"/>.
        /// </summary>
        public DeviceLayoutInformation(IDeviceDescriptor deviceDescriptor, string modelDefinitionType, IPinMapService pinMapService)
            : base(null, deviceDescriptor.ChassisOrParentName, deviceDescriptor.DeviceName, deviceDescriptor.ChassisOrParentSlot, modelDefinitionType,
                  null, null, deviceDescriptor.SpecializedSfpForSfpType(modelDefinitionType), deviceDescriptor.Server)
        {
            PanelInitializer = this;
            _pinMapService = pinMapService;
            PanelType = deviceDescriptor.SfpNameForSfpType(modelDefinitionType);
            DeviceFilterCategory = PanelType;
            SupportedPresentations = deviceDescriptor.PresentationsForSfpType(modelDefinitionType);
            ExpansionSupport = deviceDescriptor.SupportsExpansionForSfpType(modelDefinitionType);
            Model = deviceDescriptor.ProductName;
            ProductIdentifier = deviceDescriptor.ProductIdentifier;
        }

        /// <summary>
        /// Initializes the panel of a device as the instrument running on it knows it: named after the device, in its
        /// chassis slot, on its server, of the panel type and model given.
        /// </summary>
        public DeviceLayoutInformation(string chassisOrParentName, string deviceName, string productName, ulong productIdentifier, string busType,
            ulong chassisOrParentSlot, bool isSimulated, string modelDefinitionType, string panelType, SpecializedModelInformation specializedModelInformation,
            IPinMapService pinMapService, GrpcDeviceServerIdentifier server)
            : base(null, chassisOrParentName, deviceName, chassisOrParentSlot, modelDefinitionType, null, null, specializedModelInformation, server)
        {
            PanelInitializer = this;
            _pinMapService = pinMapService;
            PanelType = panelType;
            DeviceFilterCategory = panelType;
            Model = productName;
            ProductIdentifier = productIdentifier;
        }

        /// <summary>
        /// Initializes a copy of <paramref name="clone"/> in the container <paramref name="clonedParent"/>.
        /// </summary>
        public DeviceLayoutInformation(DeviceLayoutInformation clone, ContainerLayoutInformation clonedParent)
            : base(clone, clonedParent)
        {
            _pinMapService = clone._pinMapService;
            DeviceFilterCategory = clone.DeviceFilterCategory;
            Model = clone.Model;
            ProductIdentifier = clone.ProductIdentifier;
            HasExternalSession = clone.HasExternalSession;
        }

        public string Model { get; }

        public ulong ProductIdentifier { get; }

        /// <summary>
        /// Gets the kind of instrument the picker filters the device under: the name of its panel.
        /// </summary>
        public string DeviceFilterCategory { get; }

        /// <summary>
        /// Gets or sets a value indicating whether a debugging session uses the device.
        /// </summary>
        public bool HasExternalSession { get; set; }

        /// <summary>
        /// Gets the sites of the active pin map's connections on the device; none for a device read from JSON.
        /// </summary>
        public IEnumerable<int> PinSites => _pinMapService?.GetSitesOfDevice(Name) ?? Enumerable.Empty<int>();

        /// <summary>
        /// Gets a value indicating whether this is the panel of the device of that name, chassis, slot and server, of that
        /// model definition type; a device read from JSON is on this machine's server.
        /// </summary>
        public bool IsEquivalent(string chassisOrParentName, string deviceName, ulong chassisOrParentSlot, string modelDefinitionType, GrpcDeviceServerIdentifier server)
        {
            return ParentOrGroupName == chassisOrParentName
                && Name == deviceName
                && IdentificationNumber == chassisOrParentSlot
                && ModelDefinitionType == modelDefinitionType
                && (Server ?? GrpcDeviceServerIdentifier.Default) == server;
        }

        /// <summary>
        /// Adds the device to the devices the new panel's task starts with.
        /// </summary>
        public void InitializeNewPanel(PanelInitializationInfo initializationInfo)
        {
            (initializationInfo.Definition as TaskDefinition)?.AddStartupDevice(new DeviceIdentifier(Name));
        }
    }
}
