using NationalInstruments.Composition;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// An instrument that writes its own data capture files, named by the prefix given, in the capture directory.
    /// </summary>
    public interface ICustomDataCapture
    {
        System.Threading.Tasks.Task PerformCustomDataCaptureAsync(ICompositionHost host, string directory, string filePrefix, DataCaptureFormat dataFormat);

        /// <summary>
        /// The message to show after a capture in the format; empty for none.
        /// </summary>
        string GetCustomDataCaptureNotificationPopupMessage(DataCaptureFormat dataFormat);
    }
}
