using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.SourceModel.Persistence;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Represents SourceModel version of TaskNamespaceSchema.
    /// </summary>
    [ParsableNamespaceSchema(ParsableNamespaceName, CurrentVersion)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class TaskNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// The schema's namespace that identifies an SFP 22.2.0d0 document.
        /// Intentionally the same string as NationalInstruments.InstrumentFramework.Document.SourceModel.Task.ParsableNamespaceName
        /// A file document can either be USFP or SFP, both are used by TestStand
        /// </summary>
        public const string ParsableNamespaceName = "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel";

        /// <summary>
        /// String with the latest version of this namespace schema
        /// </summary>
        public const string CurrentVersion = "22.2.0d0";

        // Stateless migrations are fields to prevent GC
        private readonly IXmlMutation[] _statelessMutations = new IXmlMutation[]
        {
            // This isn't "stateless" in the traditional use of the word - this SourceModelMigration does hold state so that it doesn't
            // need to recompute each time - it is a field for the same reason (to prevent GC).
            new TriggerSettingsJsonMutation(),

            // This isn't "stateless" in the traditional use of the word - this SourceModelMigration does hold state so that it doesn't
            // need to recompute each time - it is a field for the same reason (to prevent GC).
            new EnumCoercibleAttributeJsonMutation(TaskEnumCoercibleAttributeJsonMutation.CoercibleEnumsNeedingUpdate,
                                                TaskEnumCoercibleAttributeJsonMutation.PreBreakVersion,
                                                TaskEnumCoercibleAttributeJsonMutation.PostBreakVersion,
                                                TaskEnumCoercibleAttributeJsonMutation.Date,
                                                TaskNamespaceSchema.ParsableNamespaceName),

            new DeviceNamesXmlMutation(),

            new IepeExcitationValueJsonMutation(),

            new AddTaskDependencyContentMutation(),

            new ManualTimingSettingsJsonMutation(),

            new TransientResponseConfigurationJsonMutation(),

            new CursorConfigurationJsonMutation(),

            new SweepAxisConfigurationJsonMutation(),

            new SourceAndSampleChannelPlotVisibilityJsonMutation(),

            new RemoveAggregateTaskMutation(),

            new AxisIdentifierPrefixJsonMutation()
        };

        /// <summary>
        /// Initializes a new instance of TaskNamespaceSchema.
        /// Parses out version as 22.2.0.
        /// </summary>
        public TaskNamespaceSchema()
            : base(Assembly.GetExecutingAssembly())
        {
            //Parse out Version as 22.2.0
            this.Version = CurrentVersion.Parse();
        }

        /// <inheritdoc/>
        /// <returns>string of the TaskFeatureSetName</returns>
        public override string FeatureSetName => Strings.TaskFeatureSetName;

        /// <inheritdoc/>
        public override string NamespaceName => ParsableNamespaceName;

        /// <inheritdoc/>
        /// <returns>IXmlMutation Generator</returns>
        public override IEnumerable<IXmlMutation> Mutations
        {
            // Migrations come from the array field, so the same instances are reused on every
            // enumeration and stay alive as long as the schema does.
            get
            {
                foreach (var statelessMutation in _statelessMutations)
                    yield return statelessMutation;
            }
        }
    }
}
