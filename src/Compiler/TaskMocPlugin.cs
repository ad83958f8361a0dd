/*
 * Compiles task definitions. It builds the source DfirRoot for a TaskDefinition, stores the task's
 * name, configuration, driver name and instrument name on it as DfirTaskAttributes, and records an
 * error when the configuration is empty. Both entry points end in GenerateMocTransformManagerCore.
 * That method runs the error-computing and error-reflecting transforms first, then
 * TaskDeploymentTransform and TaskUnloadTransform, which read the stored attributes to generate
 * their procedures.
 */
using NationalInstruments.Composition;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.MocCommon.SourceModel;
using NationalInstruments.MocCommon.Validation;
using NationalInstruments.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Its values become message codes under ErrorShippingCategory, so reordering the members changes the
    /// reported code.
    /// </summary>
    internal enum TaskMocErrorCodes
    {
        /// <summary>
        /// This member has value 0, so the reported message code is the string "0".
        /// </summary>
        InvalidDriverConfiguration,
    }
    public sealed class TaskMocPlugin : MocPlugin
    {
        public const string ErrorShippingCategory = "InstrumentFrameworkTaskMoc";
        private readonly IScheduledActivityManager scheduledActivityManager;
        private readonly ICompositionHost compositionHost;

        internal TaskMocPlugin(ICompositionHost host, CompilerService compilerService)
            : base(host, compilerService)
        {
            // Resolved once from the host, then reused by the reflector and by every transform
            // manager this plugin creates.
            scheduledActivityManager = host.GetSharedExportedValue<IScheduledActivityManager>();
            // Kept so that MEF imports can be satisfied on the deploy and unload transforms each
            // time a transform manager is built.
            compositionHost = host;
        }

        private IScheduledActivityManager ScheduledActivityManager
        {
            get { return this.scheduledActivityManager; }
        }

        public override MocTransformManager GenerateMocTransformManagerAndSourceDfir(DfirCreationArguments creationArguments)
        {
            Verifier.VerifyArgumentIsNotNull(creationArguments.SourceModel, "sourceModel");
            CompileSpecification compileSpecification = creationArguments.CompileSpecification;
            // The cast throws InvalidCastException when the source model is not a TaskDefinition.
            TaskDefinition task = (TaskDefinition)creationArguments.SourceModel;
            DfirRoot dfirRoot = DfirRoot.Create(compileSpecification.Name);
            DfirSourceModelUtilities.SetSourceModelId(dfirRoot, task);

            var relativeDependencyName = task.ReferencingEnvoy.MakeRelativeDependencyName();
            // The user-visible form of the envoy's relative dependency name becomes the task name,
            // which the transforms later format and pass to the driver.
            string taskName = relativeDependencyName.ToUserVisibleString();

            DfirTaskAttributes.SetTaskAttributes(dfirRoot, new DfirTaskAttributes(taskName, task.Configuration, task.DriverName, task.InstrumentName));

            // An empty or null configuration adds an error-severity message to the DfirRoot but
            // does not stop the build. The attributes above are set either way.
            if (string.IsNullOrEmpty(task.Configuration))
            {
                var message = new MessageDescriptor(ErrorShippingCategory, ((int)TaskMocErrorCodes.InvalidDriverConfiguration).ToString());
                DfirMessageHelper.SetDfirMessage(dfirRoot, MessageSeverity.Error, NationalInstruments.Compiler.SemanticAnalysis.BuiltInMessageCategory.DfirBuild, message, null);
            }

            var reflector = new DefaultMocReflector(task, creationArguments.ReflectionCancellationToken, this.ScheduledActivityManager, AdditionalErrorTexts, creationArguments.BuildSpecSource, compileSpecification);
            creationArguments.PrebuildTransform(dfirRoot, reflector, this);

            return GenerateMocTransformManagerCore(compileSpecification, dfirRoot);
        }


        public override MocTransformManager GenerateMocTransformManager(CompileSpecification compileSpecification, DfirRoot sourceDfir, CompileCancellationToken cancellationToken)
        {
            NationalInstruments.Verifier.VerifyArgumentIsNotNull(sourceDfir, nameof(sourceDfir));
            return GenerateMocTransformManagerCore(compileSpecification, sourceDfir);
        }

        public override DfirRootRuntimeType GetRuntimeType(IReadOnlySymbolTable symbolTable)
        {
            return DfirRootRuntimeType.FunctionType;
        }

        private MocTransformManager GenerateMocTransformManagerCore(CompileSpecification compileSpecification, DfirRoot sourceDfir)
        {
            ComputeErrorsToReflectTransform computeErrors = new ComputeErrorsToReflectTransform();
            ReflectErrorsTransform reflectErrors = new ReflectErrorsTransform(CompilePhase.Runtime);

            IDfirTransformBase[] preProcessTransforms = new IDfirTransformBase[] { computeErrors, reflectErrors };

            TaskDeploymentTransform deploymentTransform = new TaskDeploymentTransform();
            // SatisfyImportsOnce fills DriverFactoryExports. Without it the property stays unset,
            // and the driver lookup in Execute cannot run.
            compositionHost.SatisfyImportsOnce(deploymentTransform);
            TaskUnloadTransform unloadTransform = new TaskUnloadTransform();
            compositionHost.SatisfyImportsOnce(unloadTransform);

            // Deploy comes before unload in this array. Each transform creates its own frame on
            // the same DfirRoot.
            IDfirTransformBase[] postProcessTransforms = new IDfirTransformBase[] { deploymentTransform, unloadTransform };

            return new StandardMocTransformManager(
                compileSpecification,
                sourceDfir,
                preProcessTransforms,
                postProcessTransforms,
                this.ScheduledActivityManager);

        }



    }
}
