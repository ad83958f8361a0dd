using System.ComponentModel.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Factory for creating AggregateTaskCompileHandlers.
    /// </summary>
    /// <remarks>
    /// This factory is directed to by the following class:
    /// AggregateTask TargetCompileHandlerFactoryFactory: AggregateTaskCompileHandlerFactoryFactory.cs
    ///
    /// This is the method in which the AggregateTask TargetCompileHandler is ultimately directed to.
    /// The AggregateTask TargetCompileHandler handles AggregateTask definitions and not Task definitions.
    ///
    /// This file, AggregateTaskCompileHandlerFactory.cs, calls a non-factory AggregateTaskCompileHandler constructor which
    /// calls the base NativeTargetCompileHandler, which itself calls base TargetCompileHandler. One of the members of the
    /// TargetCompileHandler is a DfirRuntimeType, so that is how we know the CompileHandler will handle a certain AbstractDfirRuntimeType.
    /// </remarks>
    public sealed class AggregateTaskCompileHandlerFactory : EnvoyService, ITargetCompileHandlerFactory
    {
        //-----------------------------------------------------------------------
        /// <summary>
        /// Create the target compile handler.
        /// </summary>
        /// <returns>The <see cref="TargetCompileHandler"/></returns>
        public TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
        {
            // The parent is cast to the native compiler type; a parent of any other
            // type throws InvalidCastException here.
            var targetCompileHandler = new AggregateTaskCompileHandler((NativeTarget.Compiler.NativeTargetCompiler)parent, scheduledActivityManager);
            // Imports on the handler are satisfied once after construction, so they are not
            // available inside its constructor.
            AssociatedEnvoy.Host.SatisfyImportsOnce(targetCompileHandler);
            return targetCompileHandler;
        }
    }
}
