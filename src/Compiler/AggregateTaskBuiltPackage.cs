using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Compiler;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// Represents a customized version of a NativeBuiltPackage for handling the loading and aggregation of a driver AggregateTask DFIR.
    /// This uses the standard dependency member to hold the DFIR root's dependencies since it is a DFIR and will logically have dependencies.
    /// This type is a mostly empty implementation with some members stubbed out for when this package is actually deployed, unloaded, or placed into a build result file.
    /// This type is serializable since all BuiltPackages are serialized into the design-time system.
    /// </summary>
    /// <seealso cref="NationalInstruments.NativeTarget.Compiler.SelfDeployingBuiltPackage" />
    [System.Serializable]
    public sealed class AggregateTaskBuiltPackage : SelfDeployingBuiltPackage
    {
        // Despite having a Dfir, this element will not have any DFIR nodes so it is necessary to create
        // a dependency list for when Moc cache is serialized and later read to determine stale item information.
        private List<CompileSpecification> dependencies = new List<CompileSpecification>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateTaskBuiltPackage"/> class.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="targetIdentity">The target identity.</param>
        /// <param name="metadata">The metadata.</param>
        public AggregateTaskBuiltPackage(CompileSpecification identity, QualifiedName targetIdentity, CompileMetadata metadata)
            : base(identity, targetIdentity, metadata)
        {
        }

        /// <summary>
        /// Not implemented since the DFIR is not a module, it is an immediate bind package.
        /// </summary>
        /// <param name="target">The target.</param>
        public override void Deploy(NativeExecutionTarget target)
        {
        }

        /// <summary>
        /// Gets the dependencies for this immediate bind package.
        /// </summary>
        /// <returns>Dependencies for this BuiltPackage</returns>
        public override IEnumerable<IRuntimeEntityIdentity> GetDependencies()
        {
            // The stored list is replaced wholesale by SetDependencies, so this reflects only the
            // last set; before any call it yields an empty sequence.
            return dependencies.Cast<IRuntimeEntityIdentity>();
        }

        /// <summary>
        /// Sets the dependencies.
        /// </summary>
        /// <param name="dependencies">The dependencies.</param>
        public void SetDependencies(IEnumerable<CompileSpecification> dependencies)
        {
            // Copies the incoming sequence into a new list so later changes to the caller's source
            // do not alter what this package reports or serializes.
            this.dependencies = new List<CompileSpecification>(dependencies);
        }

        /// <summary>
        /// Not implemented since the DFIR is not a module, it is an immediate bind package.
        /// </summary>
        /// <param name="target">The target.</param>
        public override void Unload(NativeExecutionTarget target)
        {
        }
    }
}
