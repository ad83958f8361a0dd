using System.ComponentModel.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Factory to handle Task definitions in compiler actions.
    /// </summary>
    /// <seealso cref="NationalInstruments.Compiler.CompilerServiceFactory" />
    [Foundation.Preserve(AllMembers = true)]
    [PartMetadata("ExportIdentifier", "{83081395-8E8A-4B4C-91C4-E8126D2BFFCC}")]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.SourceModel.Task")]
    [BindOnTargeted]
    [ExportEnvoyServiceFactory(typeof(CompilerService))]
    public sealed class TaskCompilerServiceFactory : CompilerServiceFactory
    {
        /// <summary>
        /// Implemented by deriving types to provide factory-specific functionality.
        /// </summary>
        /// <returns>
        /// Service instance.
        /// </returns>
        protected override CompilerService CreateCompilerService()
        {
            // Bound on targeting, unlike the aggregate factory, which binds immediately.
            return new TaskCompilerService(Host);
        }
    }
}
