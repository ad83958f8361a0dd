// Stands in for the host framework's pin map service (NationalInstruments.InstrumentFramework): whether the active
// pin map file is valid and the devices (instruments) it names, as the caller sets them; the active one is the
// service the host exports.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;

namespace NationalInstruments.InstrumentFramework
{
    public interface IPinMapService
    {
        bool FileIsValid { get; }

        IEnumerable<string> Devices { get; }
    }

    public sealed class PinMapService : IPinMapService
    {
        public bool FileIsValid { get; set; }

        public IEnumerable<string> Devices { get; set; } = Enumerable.Empty<string>();
    }

    public static class PinMapServiceHelpers
    {
        public static IPinMapService GetActivePinMapService(this ICompositionHost host) => host.GetSharedExportedValue<IPinMapService>();
    }
}
