namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// Sets up a panel that a new unified task creates for a layout item (a device or a plug-in panel).
    /// </summary>
    public interface IPanelPluginInitializer
    {
        void InitializeNewPanel(PanelInitializationInfo initializationInfo);
    }
}
