// Stands in for the host framework's compiler (NationalInstruments.Compiler): the compiler service that an exported
// factory binds to a definition type, and its compile of the envoy's definition: the service's MoC plug-in builds the
// source DFIR (readied to reflect its messages through the plug-in's reflector) and a transform manager, which runs
// its pre-processing transforms, then its post-processing ones, on that DFIR. Also the compile specification (a
// compilable name under a build spec), the names of what is compiled (an envoy's name through its scopes) and the
// tokens a compile passes along.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Compiler
{
    public abstract class CompilerServiceFactory : EnvoyServiceFactory
    {
        protected abstract CompilerService CreateCompilerService();

        protected override EnvoyService CreateService() => CreateCompilerService();
    }

    public abstract class CompilerService : EnvoyService
    {
        public ICompositionHost Host { get; protected set; }

        protected abstract MocPlugin MocPlugin { get; }

        /// <summary>
        /// Compiles the definition of the service's envoy under the default build spec: the MoC plug-in builds its source
        /// DFIR and transform manager, which runs its transforms on it. Hands back the DFIR, whose reflector holds the
        /// messages reflected with their text.
        /// </summary>
        public DfirRoot Compile()
        {
            var specification = new CompileSpecification(AssociatedEnvoy.CreateExtendedQualifiedName().CreateCompilableDefinitionName(), BuildSpec.Default);
            var manager = MocPlugin.GenerateMocTransformManagerAndSourceDfir(new DfirCreationArguments(AssociatedEnvoy.ReferenceDefinition, specification, AssociatedEnvoy));
            manager.Execute(new CompileCancellationToken());
            return manager.SourceDfir;
        }
    }

    public abstract class MocPlugin
    {
        protected MocPlugin(ICompositionHost host, CompilerService compilerService)
        {
            Host = host;
            CompilerService = compilerService;
        }

        public ICompositionHost Host { get; }

        public CompilerService CompilerService { get; }

        /// <summary>Texts of messages beyond the reflector's own: none unless a plug-in gives them.</summary>
        protected virtual IMessageDescriptorTranslator AdditionalErrorTexts => null;

        public abstract MocTransformManager GenerateMocTransformManagerAndSourceDfir(DfirCreationArguments creationArguments);

        public abstract MocTransformManager GenerateMocTransformManager(CompileSpecification compileSpecification, DfirRoot sourceDfir, CompileCancellationToken cancellationToken);

        public abstract DfirRootRuntimeType GetRuntimeType(IReadOnlySymbolTable symbolTable);

        /// <summary>Whether the transactions change what the plug-in compiles: here any persisted change does.</summary>
        public virtual bool HasAnyDirtyingTransaction(TransactionPurpose purpose, IEnumerable<TransactionItem> transactions) => transactions.Any(t => t.Persisted);
    }

    public sealed class DfirCreationArguments
    {
        public DfirCreationArguments(Definition sourceModel, CompileSpecification compileSpecification, Envoy buildSpecSource)
        {
            SourceModel = sourceModel;
            CompileSpecification = compileSpecification;
            BuildSpecSource = buildSpecSource;
        }

        public Definition SourceModel { get; }

        public CompileSpecification CompileSpecification { get; }

        public Envoy BuildSpecSource { get; }

        public ReflectionCancellationToken ReflectionCancellationToken { get; } = new ReflectionCancellationToken();

        /// <summary>Readies the source DFIR before it is built on: its messages are reflected through the reflector.</summary>
        public void PrebuildTransform(DfirRoot dfirRoot, MocReflector reflector, MocPlugin mocPlugin)
        {
            dfirRoot.Reflector = reflector;
        }
    }

    public interface IDfirTransformBase
    {
    }

    public interface IDfirTransform : IDfirTransformBase
    {
        void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellation);
    }

    public abstract class MocTransformManager
    {
        protected MocTransformManager(CompileSpecification compileSpecification, DfirRoot sourceDfir)
        {
            CompileSpecification = compileSpecification;
            SourceDfir = sourceDfir;
        }

        public CompileSpecification CompileSpecification { get; }

        public DfirRoot SourceDfir { get; }

        public abstract void Execute(CompileCancellationToken cancellationToken);
    }

    public sealed class StandardMocTransformManager : MocTransformManager
    {
        private readonly IReadOnlyList<IDfirTransformBase> transforms;

        public StandardMocTransformManager(CompileSpecification compileSpecification, DfirRoot sourceDfir, IEnumerable<IDfirTransformBase> preProcessTransforms,
            IEnumerable<IDfirTransformBase> postProcessTransforms, IScheduledActivityManager scheduledActivityManager)
            : base(compileSpecification, sourceDfir)
        {
            transforms = preProcessTransforms.Concat(postProcessTransforms).ToList();
        }

        /// <summary>Runs the pre-processing transforms, then the post-processing ones, on the source DFIR.</summary>
        public override void Execute(CompileCancellationToken cancellationToken)
        {
            foreach (var transform in transforms.OfType<IDfirTransform>())
            {
                transform.Execute(SourceDfir, cancellationToken);
            }
        }
    }

    /// <summary>What to compile: a definition by its compilable name, under a build spec.</summary>
    public sealed class CompileSpecification : IRuntimeEntityIdentity
    {
        public CompileSpecification(CompilableDefinitionName name, BuildSpec buildSpec)
        {
            Name = name;
            BuildSpec = buildSpec;
        }

        public CompilableDefinitionName Name { get; }

        public BuildSpec BuildSpec { get; }

        public override string ToString() => $"{Name} under {BuildSpec}";
    }

    /// <summary>The build spec a definition is compiled under: the default one, or one made under another for a definition.</summary>
    public sealed class BuildSpec
    {
        private BuildSpec(BuildSpec parent, CompilableDefinitionName key)
        {
            Parent = parent;
            Key = key;
        }

        public static BuildSpec Default { get; } = new BuildSpec(null, null);

        public BuildSpec Parent { get; }

        public CompilableDefinitionName Key { get; }

        public BuildSpec CreateChildBuildSpec(CompilableDefinitionName key) => new BuildSpec(this, key);

        public override string ToString() => Parent == null ? "the default build spec" : $"{Parent} / {Key}";
    }

    /// <summary>The name of a definition through the scopes it is in.</summary>
    public sealed class ExtendedQualifiedName
    {
        public ExtendedQualifiedName(QualifiedName name)
        {
            Name = name;
        }

        public QualifiedName Name { get; }

        public CompilableDefinitionName CreateCompilableDefinitionName() => new CompilableDefinitionName(this);

        public override string ToString() => Name.ToString();
    }

    /// <summary>The name the compiler knows a definition by.</summary>
    public sealed class CompilableDefinitionName
    {
        private readonly ExtendedQualifiedName name;

        public CompilableDefinitionName(ExtendedQualifiedName name)
        {
            this.name = name;
        }

        public ExtendedQualifiedName CreateExtendedQualifiedName() => name;

        public override string ToString() => name.ToString();
    }

    public static class ExtendedQualifiedNameHelper
    {
        public static CompilableDefinitionName CreateCompilableDefinitionName(ExtendedQualifiedName name) => name.CreateCompilableDefinitionName();

        /// <summary>The envoy's name after the names of the scopes it is in, the outermost first.</summary>
        public static ExtendedQualifiedName CreateExtendedQualifiedName(this Envoy envoy) =>
            new ExtendedQualifiedName(new QualifiedName((envoy.ParentScope?.CreateExtendedQualifiedName().Name.Parts ?? Enumerable.Empty<string>()).Concat(envoy.Name.Parts).ToArray()));
    }

    /// <summary>Passed along a compile to cancel it; the stand-in's compiles run to their end.</summary>
    public sealed class CompileCancellationToken
    {
    }

    /// <summary>Passed along a reflection to cancel it; the stand-in's reflections run to their end.</summary>
    public sealed class ReflectionCancellationToken
    {
    }

    /// <summary>The symbols of a definition, read only.</summary>
    public interface IReadOnlySymbolTable
    {
    }
}
