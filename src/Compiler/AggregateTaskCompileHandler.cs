using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Compiler;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// The TargetCompileHandler which compiles AggregateTask definitions to BuiltPackages.
    /// </summary>
    /// <remarks>
    /// The AggregateTask TargetCompileHandler is directed to by the following class:
    /// AggregateTask TargetCompileHandlerFactory:   AggregateTaskCompileHandlerFactory.cs
    ///
    /// The AggregateTask TargetCompileHandler contains the DfirRuntimeType ("AggregateTask") used to perform transactions on
    /// the actual AggregateTask DFIR.
    /// </remarks>
    /// <seealso cref="NationalInstruments.NativeTarget.Compiler.NativeTargetCompileHandler" />
    public sealed class AggregateTaskCompileHandler : NativeTargetCompileHandler
    {
        /// <summary>
        /// The DfirRuntimeType which results in this CompileHandler handling the DFIR.
        /// </summary>
        public static readonly DfirRootRuntimeType AggregateTaskRuntimeType =
            new DfirRootRuntimeType("AggregateTask");

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateTaskCompileHandler"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="scheduledActivityManager">The scheduled activity manager.</param>
        public AggregateTaskCompileHandler(NativeTargetCompiler parent, IScheduledActivityManager scheduledActivityManager) : base(parent, scheduledActivityManager)
        {
        }

        /// <summary>
        /// Gets the property node checker.
        /// </summary>
        /// <value>
        /// The property node checker.
        /// </value>
        public override PropertyNodeInstanceTypeChecker PropertyNodeChecker
        {
            get
            {
                // The predicate rejects every instance type, so no property node is accepted for
                // an AggregateTask root.
                return
                    new PropertyNodeInstanceTypeChecker(
                        instanceType => false);
            }
        }

        /// <summary>
        /// Determines whether this TargetCompileHandler can handle the specified runtime type.
        /// </summary>
        /// <param name="runtimeType">Type of the runtime.</param>
        /// <returns>
        ///   <c>true</c> if this TargetCompileHandler can handle the specified runtime type; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanHandleThis(DfirRootRuntimeType runtimeType)
        {
            // Reference comparison against the shared static instance; only roots whose
            // RuntimeType was set to this exact object are handled here.
            return runtimeType == AggregateTaskRuntimeType;
        }

        /// <summary>
        /// Determines whether the default build spec is eager.
        /// </summary>
        /// <returns>Whether the default build spec is eager.</returns>
        public override bool IsDefaultBuildSpecEager()
        {
            // Set to eager so that if any dependencies are stale this package will get rebuilt
            // because we won't get a cached signature
            return true;
        }

        /// <summary>
        /// Predicts the compile signature.
        /// Returns null since an AggregateTask is never cached.
        /// </summary>
        /// <param name="targetDfir">The target DFIR.</param>
        /// <param name="previousSignature">The previous signature.</param>
        /// <returns></returns>
        public override CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature)
        {
            // With no predicted signature the compiler cannot reuse a cached result, which
            // together with the eager build spec forces a rebuild each time.
            return null;
        }

        /// <summary>
        /// Performs the compile operation and returns a CompileCacheEntry together with its compile signature.
        /// </summary>
        /// <param name="compileSpecification">The compile specification.</param>
        /// <param name="targetDfir">The root DFIR.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progressToken">The progress token.</param>
        /// <param name="compileThreadState">State of the compile thread.</param>
        /// <returns></returns>
        public override async Task<Tuple<CompileCacheEntry, CompileSignature>> CompileCoreAsync(
            CompileSpecification compileSpecification,
            DfirRoot targetDfir,
            CompileCancellationToken cancellationToken,
            ProgressToken progressToken,
            CompileThreadState compileThreadState)
        {
            // The package must be created and its dependencies set before it is cached, because
            // the cache entry below refers to it by token.
            var builtPackage = new AggregateTaskBuiltPackage(compileSpecification, Compiler.TargetName, targetDfir.GetCompileMetadata());
            // The DFIR holds no nodes, so its root dependencies are the only record of which tasks
            // this aggregate covers.
            builtPackage.SetDependencies(targetDfir.Dependencies.SelectCompileSpecifications());
            // Registered before creating the cache entry so the package token passed below already
            // resolves to this package.
            Compiler.AddToBuiltPackagesCache(builtPackage);

            // An empty signature dictionary is passed because the aggregate has no compiled
            // sub-definitions of its own to record.
            var compileCacheEntry = await Compiler.CreateStandardCompileCacheEntryFromDfirRootAsync(CompileState.CodeGenerationComplete, targetDfir,
                new Dictionary<CompilableDefinitionName, CompileSignature>(), builtPackage.Token, cancellationToken,
                progressToken, compileThreadState);

            // The signature is generated from the current DFIR even though prediction returns
            // null, so the stored entry still carries one.
            return new Tuple<CompileCacheEntry, CompileSignature>(compileCacheEntry, GenerateCompileSignature(targetDfir));
        }
    }
}
