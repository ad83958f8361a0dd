using System.Linq;
using NationalInstruments.InstrumentFramework.Document.SourceModel;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>
    /// Contains convenience methods for classes implementing <see cref="IDeviceDescriptor"/>
    /// </summary>
    internal static class IDeviceDescriptorExtensions
    {
        /// <summary>
        /// Simple convenience method to get the compatibility of a given device
        /// </summary>
        /// <param name="deviceDescriptor">Provides properties about a specific device that can be used
        /// to determine its compatibility with a Task.</param>
        /// <returns>Returns whether the device is prioritized by the task (for devices that support multiple form factors)</returns>
        public static bool IsDeviceCompatible(this IDeviceDescriptor deviceDescriptor)
        {
            // Any prioritized form factor makes the device compatible at once, so the supported
            // form factors are only consulted when that list is empty.
            if (deviceDescriptor.PrioritizedSfpTypes.Any())
            {
                return true;
            }
            else
            {
                // True when at least one supported form factor is prioritized by the task layout;
                // an empty supported list yields false. The non-short-circuit | still evaluates
                // every entry.
                return deviceDescriptor.SupportedSfpTypes.Aggregate(false, (isCompatible, supportedSfpType) => isCompatible |
                (UnifiedTaskLayoutFactory.IsSfpTypePrioritized(supportedSfpType)));
            }
        }
    }
}
