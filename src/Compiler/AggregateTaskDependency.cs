using NationalInstruments.Core;
using NationalInstruments.Linking;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Document.Compiler
{
    /// <summary>
    /// A dependency from a Task definition upon an AggregateTask definition.
    /// </summary>
    /// <seealso cref="NationalInstruments.SourceModel.SimpleDependency" />
    public sealed class AggregateTaskDependency : SimpleDependency
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateTaskDependency"/> class.
        /// </summary>
        /// <param name="owningElement">The owning element.</param>
        /// <param name="driverName">Name of the driver which has an AggregateTask in the parent.</param>
        /// <remarks>
        /// Once this constructor is used, the target is modified and where this Dependency is created,
        /// the dependency's AllowResolveToEnvoyWithoutDependencyTargetExport is modified.
        /// </remarks>
        public AggregateTaskDependency(IQualifiedSource owningElement, string driverName)
            : base(owningElement, () => {}, null)
        {
            // The target name is derived from the driver name, for example driver "Dmm" gives
            // "Dmm.AggregateTask".
            Target = AggregateTaskRegistrationUtilities.MakeAggregateTaskName(driverName);
            // Lets the dependency resolve to the aggregate envoy even though no export names it as
            // a dependency target.
            AllowResolveToEnvoyWithoutDependencyTargetExport = true;
        }
    }
}
