namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// A document whose views queue their updates on its <see cref="Design.ActionCollator"/>.
    /// </summary>
    public interface IProvideActionCollator
    {
        ActionCollator ActionCollator { get; }
    }
}
