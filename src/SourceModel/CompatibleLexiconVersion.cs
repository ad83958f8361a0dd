namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// A format version of a lexicon's JSON together with an application version that wrote it.
    /// </summary>
    public sealed class CompatibleLexiconVersion
    {
        public int FormatVersion { get; set; }

        public double ApplicationVersion { get; set; }
    }
}
