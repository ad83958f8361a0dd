namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Defines a class that customizes the appearance and behavior of the SFP instrument picker.
    /// </summary>
    public interface IUnifiedPickerCustomizer
    {
    }
}
