using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.CommonModel;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// The MocPlugin which generates a MocTransformManager for an AggregateTask.
    /// This will modify nodes in the created SourceDfir DFIR, though no nodes are added yet.
    /// </summary>
    /// <seealso cref="NationalInstruments.Compiler.MocPlugin" />
    /// <remarks>
    /// The AggregateTask MocPlugin is directed to by the following class:
    /// AggregateTask CompilerService: AggregateTaskCompilerService.cs
    ///
    /// The DefaultMocReflector helps report warnings and errors, and the StandardMocTransformManager allows a transform manager to handle shared transforms.
    /// </remarks>
    public sealed class AggregateTaskMocPlugin :  MocPlugin
    {
        readonly IScheduledActivityManager scheduledActivityManager;

        internal AggregateTaskMocPlugin(ICompositionHost host, CompilerService compilerService)
            : base(host, compilerService)
        {
            // Resolved once at construction and reused for every reflector and transform manager
            // this plug-in creates.
            scheduledActivityManager = host.GetSharedExportedValue<IScheduledActivityManager>();
        }

        private IScheduledActivityManager ScheduledActivityManager => scheduledActivityManager;

        /// <summary>
        /// Generates the MocTransformManager and SourceDfir.
        /// This is a basic version that won't really do much (other than reflect errors on an empty Dfir root), but its setup would be copied for most drivers.
        /// </summary>
        /// <param name="creationArguments">The creation arguments.</param>
        /// <returns></returns>
        public override MocTransformManager GenerateMocTransformManagerAndSourceDfir(DfirCreationArguments creationArguments)
        {
            // Checked before the cast below, so a missing source model fails with an argument
            // error rather than a null reference.
            Verifier.VerifyArgumentIsNotNull(creationArguments.SourceModel, "sourceModel");

            // Direct cast: a source model that is not an AggregateTask throws
            // InvalidCastException.
            var aggregateTask = (AggregateTask)creationArguments.SourceModel;
            var aggregateTaskEnvoy = aggregateTask.ReferencingEnvoy;

            var aggregateTaskCDN = creationArguments.CompileSpecification.Name;
            var dfirRoot = DfirRoot.Create(aggregateTaskCDN);
            dfirRoot.SetSourceModelIds(aggregateTaskCDN.CreateExtendedQualifiedName());
            // Must match the handler's static runtime type, otherwise CanHandleThis rejects this
            // root.
            dfirRoot.RuntimeType = AggregateTaskCompileHandler.AggregateTaskRuntimeType;

            var mocReflector = new DefaultMocReflector(
                aggregateTask,
                creationArguments.ReflectionCancellationToken,
                ScheduledActivityManager,
                AdditionalErrorTexts,
                creationArguments.BuildSpecSource,
                creationArguments.CompileSpecification);

            // Perform creation arguments, this is a complicated area of the Compiler code
            // to create the reflection tokens so using the default pre-build transform.
            creationArguments.PrebuildTransform(dfirRoot, mocReflector, this);

            // Get all driver tasks which this aggregate will depend upon
            var driverTaskDependencies = GetTaskDependencies(aggregateTaskEnvoy, dfirRoot);

            // Dependencies are added after the pre-build transform so that transform runs on a
            // root without the task links.
            dfirRoot.AddDependencies(dfirRoot, driverTaskDependencies);

            return GenerateMocTransformManagerCore(creationArguments.CompileSpecification, dfirRoot);
        }

        /// <summary>
        /// Generates the MocTransformManager.
        /// </summary>
        /// <param name="compileSpecification">The compile specification.</param>
        /// <param name="sourceDfir">The source DFIR.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public override MocTransformManager GenerateMocTransformManager(
            CompileSpecification compileSpecification,
            DfirRoot sourceDfir,
            CompileCancellationToken cancellationToken)
        {
            Verifier.VerifyArgumentIsNotNull(sourceDfir, "sourceDfir");

            return GenerateMocTransformManagerCore(compileSpecification, sourceDfir);
        }

        /// <summary>
        /// Gets the runtime type.
        /// </summary>
        /// <param name="symbolTable">The symbol table.</param>
        /// <returns></returns>
        public override DfirRootRuntimeType GetRuntimeType(IReadOnlySymbolTable symbolTable)
        {
            return AggregateTaskCompileHandler.AggregateTaskRuntimeType;
        }

        /// <summary>
        /// Determines whether [has any dirtying transaction] [the specified purpose].
        /// </summary>
        /// <param name="purpose">The purpose.</param>
        /// <param name="transactions">The transactions.</param>
        /// <returns></returns>
        public override bool HasAnyDirtyingTransaction(TransactionPurpose purpose, IEnumerable<TransactionItem> transactions)
        {
            foreach (var transaction in transactions)
            {
                var envoy = transaction.TargetElement as Envoy;
                // When we are creating an AggregateTask, the modified envoy will
                // actually be the parent, so path around that for linking transactions
                var refersToTask = envoy?.ModelDefinitionType == "NationalInstruments.InstrumentFramework.Document.SourceModel.Task";

                // Edits to a Task other than its ReferencedFile property dirty the aggregate; file
                // reference changes alone do not.
                if (refersToTask && transaction.PropertyName != "ReferencedFile")
                {
                    return true;
                }
            }

            // An empty transaction list returns false.
            return false;
        }

        /// <summary>
        /// Gets the task dependencies.
        /// </summary>
        /// <param name="aggregateTaskEnvoy">The aggregate task envoy.</param>
        /// <param name="dfir">The DFIR.</param>
        /// <returns></returns>
        static IEnumerable<ExistenceDependency> GetTaskDependencies(Envoy aggregateTaskEnvoy, DfirRoot dfir)
        {
            // Get the Driver name associated by this Driver AggregateTask's filename
            var driverName = LongPath.GetFileNameWithoutExtension(aggregateTaskEnvoy.Name.Last);

            // Iterate through all tasks that match from Driver name
            var parentScope = aggregateTaskEnvoy.ParentScope;
            // A task belongs to this driver when its binding keywords contain the driver name
            // taken from the aggregate's file name without extension; none matching yields no
            // dependencies.
            foreach (
                var taskEnvoy in
                parentScope.QualifiedTargets.Where(
                    e =>
                        e.ModelDefinitionType == "NationalInstruments.InstrumentFramework.Document.SourceModel.Task" &&
                        e.BindingKeywords.Contains(driverName)))
            {
                // Each task gets a child build spec of the aggregate's, keyed by the task's
                // compilable name.
                var extendedQualifiedName = taskEnvoy.CreateExtendedQualifiedName();
                // Task CDN is the same as the task's extended qualified name.
                yield return
                    new ExistenceDependency(
                        DfirDependencyName.CreateFromExtendedQualifiedName(extendedQualifiedName,
                            dfir.BuildSpec.CreateChildBuildSpec(extendedQualifiedName.CreateCompilableDefinitionName())));
            }
        }

        /// <summary>
        /// Generates the MocTransformManager core.
        /// An AggregateTask doesn't really need a custom Transform, and thus doesn't need a custom MocPlugin.
        /// </summary>
        /// <param name="compileSpecification">The compile specification.</param>
        /// <param name="sourceDfir">The source DFIR.</param>
        /// <returns>A generated transform manager for the Standard Moc Transform Manager</returns>
        MocTransformManager GenerateMocTransformManagerCore(
            CompileSpecification compileSpecification,
            DfirRoot sourceDfir)
        {
            // Only error computation and reflection run; no transform adds nodes to the DFIR.
            var sharedTransforms = new IDfirTransformBase[] { new ComputeErrorsToReflectTransform(), new ReflectErrorsTransform(default(CompilePhase)) };

            return new StandardMocTransformManager(compileSpecification, sourceDfir, sharedTransforms, Enumerable.Empty<IDfirTransformBase>(), ScheduledActivityManager);
        }
    }
}
