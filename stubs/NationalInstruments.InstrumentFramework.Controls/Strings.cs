// Stands in for the host framework's string resources (NationalInstruments.InstrumentFramework.Resources.Strings).
namespace NationalInstruments.InstrumentFramework.Resources
{
    public static class Strings
    {
        public static string ExportTestStandConfigurationFile => "Export TestStand Configuration File";
    }
}
