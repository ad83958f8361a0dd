using System.ComponentModel.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Factory to handle AggregateTask definitions in compiler actions.
    /// </summary>
    /// <seealso cref="NationalInstruments.Compiler.CompilerServiceFactory" />
    [Foundation.Preserve(AllMembers = true)]
    [PartMetadata("ExportIdentifier", "{CE2688DC-1079-42F7-A341-A60BE4728C08}")]
    [BindsToModelDefinitionType("NationalInstruments.InstrumentFramework.Document.Compiler.AggregateTask")]
    [ImmediateBind]
    [ExportEnvoyServiceFactory(typeof(CompilerService))]
    public sealed class AggregateTaskCompilerServiceFactory : CompilerServiceFactory
    {
        /// <summary>
        /// Implemented by deriving types to provide factory-specific functionality.
        /// </summary>
        /// <returns>
        /// Service instance.
        /// </returns>
        protected override CompilerService CreateCompilerService()
        {
            // Host comes from the factory, so the service shares the composition host of the envoy
            // it binds to.
            return new AggregateTaskCompilerService(Host);
        }
    }
}
