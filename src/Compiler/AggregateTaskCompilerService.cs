using System.ComponentModel.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// A <see cref="CompilerService"/> for the AggregateTask definition type.
    /// </summary>
    /// <seealso cref="NationalInstruments.Compiler.CompilerService" />
    public sealed class AggregateTaskCompilerService : CompilerService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateTaskCompilerService"/> class.
        /// </summary>
        /// <param name="host">The composition host.</param>
        public AggregateTaskCompilerService(ICompositionHost host)
        {
            // Host is set first because the moc plug-in is built from it on the next line.
            Host = host;
            // The plug-in receives this service, so it is created last, after the service state it
            // may read.
            MocPlugin = new AggregateTaskMocPlugin(Host, this);
        }

        /// <summary>
        /// The moc plug-in which MocPlugin will point to.
        /// </summary>
        protected override MocPlugin MocPlugin {get;}
    }
}
