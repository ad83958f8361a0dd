using NationalInstruments.NativeTarget;
using NationalInstruments.SourceModel.Envoys;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The Task Target Support Policy, per the implementation that supports task instruments running exclusively on
    /// our "compact" targets.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(ITargetDefinitionTypeSupportPolicy))]
    [BindsToKeyword("AnyTarget")]
    internal class TaskTargetSupportPolicyServiceFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Matches the keyword that real-time targets carry.
        /// </summary>
        private static readonly BindingKeyword RealTimeTargetKeyword = new BindingKeyword("RealTimeTarget", "http://www.ni.com/LabVIEW.RealTime");

        // It's at least nice to have the entire definition list in one place.
        private static readonly List<string> TaskDefinitions = new List<string>
        {
            "NationalInstruments.InstrumentFramework.AnalogInput",
            "NationalInstruments.InstrumentFramework.AnalogOutput",
            "NationalInstruments.InstrumentFramework.CounterInput",
            "NationalInstruments.InstrumentFramework.CounterOutput",
            "NationalInstruments.InstrumentFramework.DigitalInput",
            "NationalInstruments.InstrumentFramework.DigitalOutput"
        };

        protected override EnvoyService CreateService() => new TaskTargetSupportPolicyService();

        /// <summary>
        /// The Task Target Support Policy, this is required so that all tasks cannot
        /// be used with RT.
        /// </summary>
        private class TaskTargetSupportPolicyService : EnvoyService, ITargetDefinitionTypeSupportPolicy
        {
            public bool SupportsModelDefinitionType(BindingKeyword modelDefinitionType, BindingKeyword overridingModelDefinitionType)
            {
                // This is not a target we are interested in supporting, so it's good by default.
                if (!TaskDefinitions.Contains(overridingModelDefinitionType.LocalName))
                    return true;

                // convoluted, but we ONLY have the keyword list from the service factory
                // so we don't have access to all the other services to check for native
                // or RT targetyness.  So basically if we're a native target, say yes.
                // if we are an RT one, say no.
                return AssociatedEnvoy.BindingKeywords.Contains(NativeTargetDefinition.ModelDefinitionTypeKeyword)
                    && !AssociatedEnvoy.BindingKeywords.Contains(RealTimeTargetKeyword);
            }
        }
    }
}
