// Stands in for the host framework's simple dependency: a dependency of an element on a definition by name, with the
// action to take when its target changes, that may be let resolve to an envoy which exports nothing as a dependency
// target.
using System;
using NationalInstruments.Core;
using NationalInstruments.Linking;

namespace NationalInstruments.SourceModel
{
    public class SimpleDependency : Dependency
    {
        public SimpleDependency(IQualifiedSource owner, Action targetChanged, QualifiedName target)
            : base(owner, target)
        {
            TargetChanged = targetChanged;
        }

        public Action TargetChanged { get; }

        public bool AllowResolveToEnvoyWithoutDependencyTargetExport { get; set; }
    }
}
