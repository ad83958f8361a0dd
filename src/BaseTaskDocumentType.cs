using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.InstrumentFramework.Document.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// This class defines a document type to extend the <see cref="NationalInstruments.Shell.Document"/> class
    /// to provide user interfaces for IF SFP task files.
    /// </summary>
    public abstract class BaseTaskDocumentType : SourceFileDocumentType
    {
        /// <inheritdoc/>
        public override NationalInstruments.Shell.Document CreateDocument(Envoy envoy)
        {
            // The envoy is ignored here as well; every document is built only from the composition
            // host.
            return new TaskDocument(Host);
        }
    }
}
