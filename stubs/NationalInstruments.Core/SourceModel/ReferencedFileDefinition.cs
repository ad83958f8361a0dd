// Stands in for the host framework's NationalInstruments.SourceModel.ReferencedFileDefinition: the definition of a
// file that a project references and that its own format stores, loaded and saved by the envoy's
// referenced-file service.
namespace NationalInstruments.SourceModel
{
    public abstract class ReferencedFileDefinition : Definition
    {
    }
}
