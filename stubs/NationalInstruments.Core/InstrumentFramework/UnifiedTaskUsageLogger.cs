// Stands in for the host framework's usage logger of unified tasks (CeipLogger.UnifiedTaskUsageLoggerInstance): each
// event goes to the core event source's in-memory usage log under its own key, with the values it is given.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework
{
    public sealed class UnifiedTaskUsageLogger
    {
        public void LogInstrumentPickerSearchAndFilter(string searchText, string filterName, bool filterChanged)
        {
            Log("INSTRUMENT_PICKER_SEARCH_AND_FILTER", ("SearchText", searchText), ("Filter", filterName), ("FilterChanged", filterChanged));
        }

        /// <summary>Logs a remote server (its identifier's text), what the picker shows of it and the devices found on it.</summary>
        public void LogRemoteServerDiscovered(object server, string status, IEnumerable<(string Name, string Model)> devices)
        {
            Log("REMOTE_SERVER_DISCOVERED", ("Server", server.ToString()), ("Status", status), ("Devices", string.Join(";", devices.Select(d => d.Name + ":" + d.Model))));
        }

        public void LogExportToTestStandUsed()
        {
            Log("EXPORT_TO_TESTSTAND");
        }

        public void LogRemoteServerCount(int count)
        {
            Log("REMOTE_SERVER_COUNT", ("Count", count));
        }

        public void LogInstrumentPickerPluginAndGroupCountByPluginType(string pluginType, int groupCount, int pluginCount)
        {
            Log("INSTRUMENT_PICKER_PLUGINS", ("PluginType", pluginType), ("GroupCount", groupCount), ("PluginCount", pluginCount));
        }

        private static void Log(string eventKey, params (string Key, object Value)[] data)
        {
            CoreEventSource.Log.LogUsage(eventKey, data.ToDictionary(d => d.Key, d => d.Value), eventKey);
        }
    }
}
