using NationalInstruments.InstrumentFramework.Plugins;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// A panel that a plug-in provider offers to the instrument picker: its names, the group and panel type the picker
    /// lists it under (the Plugins group and the provider's plug-in type when empty) and the presentations it supports.
    /// Once the panel is placed in a layout, the description initializes the new panel's definition.
    /// </summary>
    public abstract class PanelPluginDescription : IPanelPluginInformation, IPanelPluginInitializer
    {
        public string UniqueName { get; set; }

        public string DisplayName { get; set; }

        public string GroupName { get; set; }

        public string PanelType { get; set; }

        public PanelPresentation SupportedPresentations { get; set; }

        /// <inheritdoc />
        public abstract void InitializeNewPanel(PanelInitializationInfo initializationInfo);
    }
}
