// Stands in for the host's instrument plug-in framework (NationalInstruments.InstrumentFramework.Plugins): how a
// panel is presented; the default (zero) means it is not yet known.
namespace NationalInstruments.InstrumentFramework.Plugins
{
    public enum PanelPresentation
    {
        Default = 0
    }
}
