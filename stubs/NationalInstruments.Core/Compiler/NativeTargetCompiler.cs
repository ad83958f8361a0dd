// Stands in for the host framework's native target compiler: a target's compiler takes its compile handlers from
// the target compile handler factories bound to the target's envoy and hands each DFIR root to the first handler that
// handles its runtime type; the native target's compiler keeps the packages built, by their token, and makes a
// standard cache entry for a compiled root; the built packages that deploy themselves, the compile's signature,
// cache entry, metadata and tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Compiler
{
    public interface ITargetCompileHandlerFactory
    {
        TargetCompileHandler Create(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager);
    }

    /// <summary>A target's compiler that hands each DFIR root to the compile handler for its runtime type.</summary>
    public abstract class DelegatingTargetCompiler
    {
        private readonly IReadOnlyList<TargetCompileHandler> handlers;

        protected DelegatingTargetCompiler(Envoy targetEnvoy)
        {
            TargetEnvoy = targetEnvoy;
            var scheduledActivityManager = targetEnvoy.Host.GetSharedExportedValue<IScheduledActivityManager>();
            handlers = targetEnvoy.QueryService<ITargetCompileHandlerFactory>().Select(f => f.Create(this, scheduledActivityManager)).ToList();
        }

        public Envoy TargetEnvoy { get; }

        /// <summary>Compiles the root with the first handler that handles its runtime type; hands back its cache entry and signature.</summary>
        public Task<Tuple<CompileCacheEntry, CompileSignature>> CompileAsync(CompileSpecification compileSpecification, DfirRoot dfirRoot)
        {
            var handler = handlers.First(h => h.CanHandleThis(dfirRoot.RuntimeType));
            return handler.CompileCoreAsync(compileSpecification, dfirRoot, new CompileCancellationToken(), new ProgressToken(), new CompileThreadState());
        }
    }

    public abstract class TargetCompileHandler
    {
        protected TargetCompileHandler(DelegatingTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
        {
            Parent = parent;
        }

        public DelegatingTargetCompiler Parent { get; }

        public virtual PropertyNodeInstanceTypeChecker PropertyNodeChecker => null;

        public abstract bool CanHandleThis(DfirRootRuntimeType runtimeType);

        public virtual bool IsDefaultBuildSpecEager() => false;

        public virtual CompileSignature PredictCompileSignatureCore(DfirRoot targetDfir, CompileSignature previousSignature) => previousSignature;

        public abstract Task<Tuple<CompileCacheEntry, CompileSignature>> CompileCoreAsync(CompileSpecification compileSpecification, DfirRoot targetDfir,
            CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState);

        /// <summary>The signature of the root as it is: its name and the names of what it depends on.</summary>
        protected CompileSignature GenerateCompileSignature(DfirRoot targetDfir) =>
            new CompileSignature(string.Join(";", new[] { targetDfir.Name.ToString() }.Concat(targetDfir.Dependencies.Select(d => d.Name.ToString()))));
    }

    /// <summary>Tells which instance types a property node may have.</summary>
    public sealed class PropertyNodeInstanceTypeChecker
    {
        public PropertyNodeInstanceTypeChecker(Func<NIType, bool> accepts)
        {
            Accepts = accepts;
        }

        public Func<NIType, bool> Accepts { get; }
    }

    public sealed class CompileSignature
    {
        public CompileSignature(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value;
    }

    public enum CompileState
    {
        CodeGenerationComplete
    }

    public sealed class CompileMetadata
    {
        public CompileMetadata(DfirRootRuntimeType runtimeType)
        {
            RuntimeType = runtimeType;
        }

        public DfirRootRuntimeType RuntimeType { get; }
    }

    /// <summary>What the compiler keeps of a compiled root: its state, name, the signatures it was compiled with and its built package.</summary>
    public sealed class CompileCacheEntry
    {
        public CompileCacheEntry(CompileState state, CompilableDefinitionName name, IReadOnlyDictionary<CompilableDefinitionName, CompileSignature> signatures, CompileSpecification builtPackageToken)
        {
            State = state;
            Name = name;
            Signatures = signatures;
            BuiltPackageToken = builtPackageToken;
        }

        public CompileState State { get; }

        public CompilableDefinitionName Name { get; }

        public IReadOnlyDictionary<CompilableDefinitionName, CompileSignature> Signatures { get; }

        public CompileSpecification BuiltPackageToken { get; }
    }

    public sealed class ProgressToken
    {
    }

    public sealed class CompileThreadState
    {
    }
}

namespace NationalInstruments.NativeTarget
{
    /// <summary>The native target built packages deploy to.</summary>
    public sealed class NativeExecutionTarget
    {
    }
}

namespace NationalInstruments.NativeTarget.Compiler
{
    public sealed class NativeTargetCompiler : DelegatingTargetCompiler
    {
        private readonly Dictionary<CompileSpecification, SelfDeployingBuiltPackage> builtPackages = new Dictionary<CompileSpecification, SelfDeployingBuiltPackage>();

        public NativeTargetCompiler(Envoy targetEnvoy)
            : base(targetEnvoy)
        {
        }

        public QualifiedName TargetName => TargetEnvoy.Name;

        /// <summary>The packages built, by their token.</summary>
        public IReadOnlyDictionary<CompileSpecification, SelfDeployingBuiltPackage> BuiltPackages => builtPackages;

        public void AddToBuiltPackagesCache(SelfDeployingBuiltPackage package) => builtPackages[package.Token] = package;

        public Task<CompileCacheEntry> CreateStandardCompileCacheEntryFromDfirRootAsync(CompileState state, DfirRoot dfirRoot, Dictionary<CompilableDefinitionName, CompileSignature> signatures,
            CompileSpecification builtPackageToken, CompileCancellationToken cancellationToken, ProgressToken progressToken, CompileThreadState compileThreadState) =>
            Task.FromResult(new CompileCacheEntry(state, dfirRoot.Name, signatures, builtPackageToken));
    }

    public abstract class NativeTargetCompileHandler : TargetCompileHandler
    {
        protected NativeTargetCompileHandler(NativeTargetCompiler parent, IScheduledActivityManager scheduledActivityManager)
            : base(parent, scheduledActivityManager)
        {
            Compiler = parent;
        }

        public NativeTargetCompiler Compiler { get; }
    }

    /// <summary>A package built for a compile specification (its identity, which is also its token) on a target.</summary>
    public abstract class SelfDeployingBuiltPackage
    {
        protected SelfDeployingBuiltPackage(CompileSpecification identity, QualifiedName targetIdentity, CompileMetadata metadata)
        {
            Identity = identity;
            TargetIdentity = targetIdentity;
            Metadata = metadata;
        }

        public CompileSpecification Identity { get; }

        public QualifiedName TargetIdentity { get; }

        public CompileMetadata Metadata { get; }

        public CompileSpecification Token => Identity;

        public abstract void Deploy(NativeExecutionTarget target);

        public abstract void Unload(NativeExecutionTarget target);

        public virtual IEnumerable<IRuntimeEntityIdentity> GetDependencies() => Enumerable.Empty<IRuntimeEntityIdentity>();
    }
}

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>What the runtime knows a compiled entity by.</summary>
    public interface IRuntimeEntityIdentity
    {
    }
}
