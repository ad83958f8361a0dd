namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A panel of a unified task's layout that stands for a hardware device.
    /// </summary>
    public class DeviceLayoutInformation : PickerLayoutInformation
    {
        /// <summary>
        /// Initializes a copy of <paramref name="clone"/> in the container <paramref name="clonedParent"/>.
        /// </summary>
        public DeviceLayoutInformation(DeviceLayoutInformation clone, ContainerLayoutInformation clonedParent)
            : base(clone, clonedParent)
        {
        }
    }
}
