// Stands in for the host framework's pin map service (NationalInstruments.InstrumentFramework): whether the active
// pin map file is valid, whether one is active, the devices (instruments) and sites it names, as the caller sets
// them; the active one is the service the host exports.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;

namespace NationalInstruments.InstrumentFramework
{
    public interface IPinMapService
    {
        bool FileIsValid { get; }

        /// <summary>Whether a pin map is active.</summary>
        bool IsActive { get; }

        IEnumerable<string> Devices { get; }

        /// <summary>The sites of the active pin map.</summary>
        IEnumerable<int> Sites { get; }
    }

    public sealed class PinMapService : IPinMapService
    {
        public bool FileIsValid { get; set; }

        public bool IsActive { get; set; }

        public IEnumerable<string> Devices { get; set; } = Enumerable.Empty<string>();

        public IEnumerable<int> Sites { get; set; } = Enumerable.Empty<int>();
    }

    public static class PinMapServiceHelpers
    {
        public static IPinMapService GetActivePinMapService(this ICompositionHost host) => host.GetSharedExportedValue<IPinMapService>();
    }
}
