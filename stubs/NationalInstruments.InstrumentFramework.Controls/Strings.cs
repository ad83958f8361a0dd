// Stands in for the host framework's string resources (NationalInstruments.InstrumentFramework.Resources.Strings).
namespace NationalInstruments.InstrumentFramework.Resources
{
    public static class Strings
    {
        public static string ExportTestStandConfigurationFile => "Export TestStand Configuration File";

        public static string Ok => "OK";

        public static string Stop => "Stop";

        public static string GraphDisplayOptions => "Graph Display Options";

        public static string Auto => "Auto";

        public static string NoPlot => "No Plot";

        public static string Plot => "Plot";

        public static string DataCaptureIOError => "The data could not be captured to {0}.";

        /// <summary>The plug-in type of the providers of measurement panels.</summary>
        public static string MeasurementPluginProviderName => "Measurement";

        public static string Sites => "Sites ";

        public static string SystemPinSite => "System";

        public static string ItemSeparator => ", ";

        public static string RemotePanelNameWithSuffix => "{0} (Remote)";
    }
}
