// Stands in for the host framework's model linking (NationalInstruments.Linking): the dependencies an element
// holds on other definitions by qualified name, the notice an element gets when the exports of an envoy it
// links to change, the signature a linked envoy exports through its method call target, and the update an
// element makes from a dependency.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Linking
{
    public enum ExportsChangeReason
    {
        Initialization,
        EnvoyContentLoaded,
        EnvoyRefreshed,
        ExportsChanged
    }

    public sealed class ExportsChangedData
    {
        public ExportsChangedData(ExportsChangeReason reason, bool isForUnresolve = false)
        {
            Reason = reason;
            IsForUnresolve = isForUnresolve;
        }

        public ExportsChangeReason Reason { get; }

        /// <summary>True when the link to the envoy is being broken rather than updated.</summary>
        public bool IsForUnresolve { get; }
    }

    /// <summary>An element whose dependencies name the definitions it links to.</summary>
    public interface IQualifiedSource
    {
        DependencyCollection Dependencies { get; }
    }

    /// <summary>An element told when the exports of an envoy change.</summary>
    public interface IDependencyTargetExportChanged
    {
        Task OnExportsChangedAsync(Envoy envoy, ExportsChangedData data);
    }

    public abstract class Dependency
    {
        protected Dependency(IQualifiedSource owner, QualifiedName target)
        {
            Owner = owner;
            Target = target;
        }

        public IQualifiedSource Owner { get; }

        public QualifiedName Target { get; set; }
    }

    /// <summary>A dependency on a type definition.</summary>
    public sealed class TypeDefinitionDependency : Dependency
    {
        public TypeDefinitionDependency(IQualifiedSource owner, QualifiedName target)
            : base(owner, target)
        {
        }
    }

    public sealed class DependencyCollection : IEnumerable<Dependency>
    {
        private readonly List<Dependency> dependencies;

        private DependencyCollection(IEnumerable<Dependency> dependencies)
        {
            this.dependencies = dependencies.ToList();
        }

        public static DependencyCollection CreateReadOnly(IEnumerable<Dependency> dependencies) => new DependencyCollection(dependencies);

        /// <summary>The first dependency the owner holds; throws when it holds none.</summary>
        public Dependency First(IQualifiedSource owner) => dependencies.First(d => d.Owner == owner);

        public IEnumerator<Dependency> GetEnumerator() => dependencies.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class LinkingExtensions
    {
        /// <summary>The signature the envoy's method call target has cached; unset when it has none.</summary>
        public static NIType GetTypeFromSignatureCache(this Envoy envoy) =>
            envoy.QueryService<IMethodCallTarget>().FirstOrDefault()?.Signature ?? NIType.Unset;

        /// <summary>Makes an update from a dependency in a transaction of the element's own.</summary>
        public static void TransactUpdateFromDependency(this Element element, Envoy envoy, ExportsChangedData data, string transactionName, Action update) =>
            element.TransactionManager.TransactWhenPossible(transactionName, TransactionPurpose.NonDirtying, update);
    }
}
