using NationalInstruments.InstrumentFramework.Document.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A panel of a unified task's layout that stands for a hardware device; the panel created for it starts with the
    /// device.
    /// </summary>
    public class DeviceLayoutInformation : PickerLayoutInformation, IPanelPluginInitializer
    {
        /// <summary>
        /// Initializes the panel of <paramref name="deviceDescriptor"/> in a container of <paramref name="modelDefinitionType"/>:
        /// named after the device, in its chassis, of the panel type the device gives that SFP type.
        /// </summary>
        public DeviceLayoutInformation(IDeviceDescriptor deviceDescriptor, string modelDefinitionType, IPinMapService pinMapService)
            : base(deviceDescriptor.DeviceName, deviceDescriptor.ChassisOrParentName, modelDefinitionType, deviceDescriptor.SfpNameForSfpType(modelDefinitionType))
        {
            PanelInitializer = this;
        }

        /// <summary>
        /// Initializes a copy of <paramref name="clone"/> in the container <paramref name="clonedParent"/>.
        /// </summary>
        public DeviceLayoutInformation(DeviceLayoutInformation clone, ContainerLayoutInformation clonedParent)
            : base(clone, clonedParent)
        {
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
