namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Shows the content of a tier two manager, in the host's mode.
    /// </summary>
    public interface IInstrumentPanelsTierTwoHost
    {
        InstrumentPanelsTierTwoMode Mode { get; }

        void ShowOrFocusTierTwo(InstrumentPanelsTierTwoHostInformation tierTwoInformation);

        void UpdateTierTwoInformation(InstrumentPanelsTierTwoHostInformation tierTwoInformation);

        void OnContentRedraw();

        void CloseTierTwo();
    }
}
