using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// What a new panel is set up with: its definition (embedded in the unified task), how its container presents it
    /// and the configuration chosen for it.
    /// </summary>
    public sealed class PanelInitializationInfo
    {
        public PanelInitializationInfo(Definition definition, PanelPresentation panelPresentation, string panelConfiguration)
        {
            Definition = definition;
            PanelPresentation = panelPresentation;
            PanelConfiguration = panelConfiguration;
        }

        public Definition Definition { get; }

        public PanelPresentation PanelPresentation { get; }

        public string PanelConfiguration { get; }
    }
}
