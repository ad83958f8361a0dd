using System.ComponentModel.Composition;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.Composition;
using NationalInstruments.DataManagement;
using NationalInstruments.DataManagement.Design;
using NationalInstruments.Controls;
using Microsoft.Win32;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.InstrumentFramework.Converters;
namespace NationalInstruments.InstrumentFramework.Document
{
    /// <summary>
    /// This class defines a document type to extend the <see cref="NationalInstruments.Shell.Document"/> class
    /// to provide user interfaces for non file backed IF SFP task files.
    /// </summary>
    public abstract class BaseNonFileBackedTaskDocumentType : IDocumentType
    {
        /// <summary>
        /// Supplied by MEF composition, so it is null until the part is composed.
        /// </summary>
        [Import]
        public ICompositionHost Host { get; set; }

        /// <inheritdoc/>
        public NationalInstruments.Shell.Document CreateDocument(Envoy envoy)
        {
            // The envoy is not passed on, so the document does not depend on which envoy opened
            // it.
            return new TaskDocument(Host);
        }

        /// <summary>
        /// This method does not create an alternate envoy.
        /// </summary>
        /// <param name="envoy">Envoy to select an alternate if desired for document creation.</param>
        /// <returns>An envoy to use while creating the document.</returns>
        public Envoy SelectAlternateEnvoyForDocument(Envoy envoy)
        {
            // The envoy given is always used as is.
            return envoy;
        }
    }
}
