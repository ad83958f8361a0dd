// Stands in for the host's instrument plug-in framework (NationalInstruments.InstrumentFramework.Plugins):
// the XML namespace of soft front panel task configurations.
namespace NationalInstruments.InstrumentFramework.Plugins
{
    public static class SoftFrontPanelConfigurationHelper
    {
        public const string XmlNamespace = "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel";
    }
}
