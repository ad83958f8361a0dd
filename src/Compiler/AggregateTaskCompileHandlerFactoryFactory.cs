using System.ComponentModel.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// The factory for the ITargetCompileHandlerFactory (passing to the ITargetCompilerFactory)
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetCompileHandlerFactory))]
    [BindsToKeyword("InProcessNativeDesktopTarget")]
    public sealed class AggregateTaskCompileHandlerFactoryFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Creates an instance of the EnvoyService.
        /// </summary>
        /// <returns>The service.</returns>
        protected override EnvoyService CreateService()
        {
            // A new factory is made per service request; the keyword binding limits this to the
            // in-process native desktop target.
            return new AggregateTaskCompileHandlerFactory();
        }
    }
}
