namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// Names a panel that a plug-in provides: the unique name a layout saves it under and the name the user sees.
    /// </summary>
    public interface IPanelPluginInformation
    {
        string UniqueName { get; }

        string DisplayName { get; }
    }
}
