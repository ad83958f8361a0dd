// Stands in for the host shell's NationalInstruments.Shell.Document: the document the shell binds to an envoy to
// edit it, its name (its envoy's) and its host.
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    public class Document
    {
        public Document(Envoy envoy)
        {
            Envoy = envoy;
        }

        public Envoy Envoy { get; }

        public NationalInstruments.Composition.ICompositionHost Host { get; set; }

        public string DocumentName => Envoy?.Name.Last;
    }
}
