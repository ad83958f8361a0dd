using NationalInstruments.DynamicProperties;
using System.ComponentModel.Composition;
using System.Reflection;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Schema definition for the unified soft front panel feature
    /// </summary>
    [ParsableNamespaceSchema(ParsableNamespaceName, ParsableNamespaceVersion)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class UnifiedTaskNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// Unique name of this namespace.
        /// </summary>
        public const string ParsableNamespaceName = "http://www.ni.com/InstrumentFramework/Document/SourceModel/UnifiedSoftFrontPanel";

        /// <summary>
        /// Read by the attribute above and parsed into Version in the constructor, so both always
        /// agree.
        /// </summary>
        private const string ParsableNamespaceVersion = "1.0.0d0";

        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedTaskNamespaceSchema"/> class.
        /// </summary>
        public UnifiedTaskNamespaceSchema()
            : base(Assembly.GetExecutingAssembly())
        {
            Version = ParsableNamespaceVersion.Parse();
        }

        /// <summary>
        /// Gets the feature set name. Intended to bind this schema to a tool.
        /// </summary>
        public override string FeatureSetName
        {
            // Binds this schema to a tool; the name must match the feature set that tool looks up.
            get { return "UnifiedTask"; }
        }

        /// <summary>
        /// Gets the namespace name.
        /// </summary>
        public override string NamespaceName
        {
            get { return ParsableNamespaceName; }
        }
    }
}
