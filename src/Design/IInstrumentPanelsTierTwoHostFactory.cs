namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Creates the host that shows a tier two manager's content.
    /// </summary>
    public interface IInstrumentPanelsTierTwoHostFactory
    {
        IInstrumentPanelsTierTwoHost CreateTierTwoHost(InstrumentPanelsTierTwoManager manager, IInstrumentPanelsInstrumentViewModel instrumentViewModel,
            InstrumentPanelsTierTwoHostInformation tierTwoInformation);
    }
}
