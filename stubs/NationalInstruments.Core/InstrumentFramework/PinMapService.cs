// Stands in for the host framework's pin map service (NationalInstruments.InstrumentFramework): whether a pin map is
// active, whether the active pin map file is valid, the devices (instruments) it names, its sites and the sites of each
// device's connections, as the caller sets them; the active one is the service the host exports.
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

        /// <summary>The sites of the active pin map's connections on the device (-1 for a system connection).</summary>
        IEnumerable<int> GetSitesOfDevice(string deviceName);

        /// <summary>Ends once the active pin map is loaded.</summary>
        System.Threading.Tasks.Task WaitForLoadedAsync();
    }

    public sealed class PinMapService : IPinMapService
    {
        public bool FileIsValid { get; set; }

        public bool IsActive { get; set; }

        public IEnumerable<string> Devices { get; set; } = Enumerable.Empty<string>();

        public IEnumerable<int> Sites { get; set; } = Enumerable.Empty<int>();

        public IDictionary<string, IEnumerable<int>> SitesByDevice { get; } = new Dictionary<string, IEnumerable<int>>();

        /// <summary>The stand-in's pin map is held in memory: it is loaded.</summary>
        public System.Threading.Tasks.Task WaitForLoadedAsync() => System.Threading.Tasks.Task.CompletedTask;

        public IEnumerable<int> GetSitesOfDevice(string deviceName) => SitesByDevice.TryGetValue(deviceName, out var sites) ? sites : Enumerable.Empty<int>();
    }

    public static class PinMapServiceHelpers
    {
        public static IPinMapService GetActivePinMapService(this ICompositionHost host) => host.GetSharedExportedValue<IPinMapService>();
    }
}
