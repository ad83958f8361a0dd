using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Mutation;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// The shim namespace schema that defines the necessary mutation to correctly remap between the two old namespaces and the new
    /// consolidated namespace for data exchange backwards compatibility.
    /// </summary>
    [System.Obsolete]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ParsableNamespaceSchema(ParsableNamespaceName, CurrentVersion)]
    public sealed class LegacyTaskNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// The parsable namespace corresponding to the old "New Sweep Edit" task.
        /// </summary>
        public const string ParsableNamespaceName = "http://www/ni.com/SoftFrontPanel";

        /// <summary>
        /// The latest minor version of the legacy or old "New Sweep Edit" Task schema.
        /// </summary>
        public const string CurrentVersion = "1.0.0d4";

        /// <summary>
        /// The mutations are listed in version order starting at 1.0.0d0, so each one sees the
        /// output of the ones before it.
        /// </summary>
        private readonly IXmlMutation[] _statelessMutations = new IXmlMutation[]
        {
            new MeasurementPanelNamespaceMutation(),
            new EnumCoercibleAttributeJsonMutation(
                LegacyTaskEnumCoercibleAttributeJsonMutation.CoercibleEnumsNeedingUpdate,
                LegacyTaskEnumCoercibleAttributeJsonMutation.PreBreakVersion,
                LegacyTaskEnumCoercibleAttributeJsonMutation.PostBreakVersion,
                LegacyTaskEnumCoercibleAttributeJsonMutation.Date,
                ParsableNamespaceName),
            new InstrumentCategoryJsonMutation(),
            new NamespaceRenameMutation(
                ParsableNamespaceName, "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel",
                NationalInstruments.DynamicProperties.VersionExtensions.Parse("1.0.0d3"),
                new System.DateTime(2016, 12, 19),
                MutationAttributes.Breaking,
                NationalInstruments.DynamicProperties.VersionExtensions.Parse("1.0.0d0"))
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyTaskNamespaceSchema" /> class.
        /// </summary>
        public LegacyTaskNamespaceSchema()
            : base(Assembly.GetExecutingAssembly())
        {
            // Version must match CurrentVersion in the attribute so the schema and its
            // registration agree.
            Version = VersionExtensions.Parse(CurrentVersion);
        }

        /// <inheritdoc />
        public override string FeatureSetName
        {
            get { return "Task"; }
        }

        /// <inheritdoc />
        public override string NamespaceName
        {
            get { return ParsableNamespaceName; }
        }

        /// <inheritdoc />
        public override IEnumerable<IXmlMutation> Mutations
        {
            get
            {
                // The same mutation instances are handed out on every enumeration, so they must
                // hold no state between files.
                foreach (var mutation in _statelessMutations)
                {
                    yield return mutation;
                }
            }
        }
    }
}
