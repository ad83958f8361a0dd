// Stands in for the host shell's NationalInstruments.Shell.Document: the document the shell binds to an envoy to
// edit it.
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
    }
}
