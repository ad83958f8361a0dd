namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The file formats data capture can write: a data format (Tdms, Csv), an image format (Png), or None to
    /// write no file of that kind. Stored preferences hold these values as ints.
    /// </summary>
    public enum DataCaptureFormat
    {
        None,
        Tdms,
        Csv,
        Png
    }
}
