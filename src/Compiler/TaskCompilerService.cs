using System.ComponentModel.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// A <see cref="CompilerService" /> for the Task definition type.
    /// </summary>
    /// <seealso cref="NationalInstruments.Compiler.CompilerService" />
    public sealed class TaskCompilerService : CompilerService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskCompilerService" /> class.
        /// </summary>
        /// <param name="host">
        /// The composition host.
        /// </param>
        public TaskCompilerService(ICompositionHost host)
        {
            // Host must be set before the plug-in is constructed from it.
            Host = host;
              MocPlugin = new TaskMocPlugin(Host, this);
          }

        /// <summary>
        /// When overridden in a derived class, gets the compiler-specific plug-in that interprets Sourc Moc to produce a Diagram Flow Intermediate
        /// Representation (DFIR) graph.
        /// </summary>
        /// <value>
        /// The moc plugin.
        /// </value>
        protected override MocPlugin MocPlugin { get; }
    }
}
