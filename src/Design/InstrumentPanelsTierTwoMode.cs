namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// How a tier two view is hosted.
    /// </summary>
    public enum InstrumentPanelsTierTwoMode
    {
        Window,
        Popup
    }
}
