using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.SourceModel.Persistence;
using System.ComponentModel.Composition;
using System.Reflection;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// This class provides metadata about the namespace of PinMapDefinition 
    /// types used to serialize and deserialize Source Model definitions.
    /// </summary>
    [ParsableNamespaceSchema(PinMapNamespaceSchema.ParsableNamespaceName, PinMapNamespaceSchema.CurrentVersionAsString)]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class PinMapNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// This property specifies the XML namespace for this parsable namespace schema.
        /// </summary>
        public const string ParsableNamespaceName = "http://www.ni.com/InstrumentFramework/PinMap";

        /// Specifies the current serialization version for the parsable structure by declaring it as a string constant.
        public const string CurrentVersionAsString = "21.3.0d0";

        /// <summary>
        /// Version and OldestCompatibleVersion are the same value, so files written under any other
        /// namespace version are not treated as compatible.
        /// </summary>
        public PinMapNamespaceSchema()
            : base(Assembly.GetExecutingAssembly())
        {
            // The version must be set to the current version of Instrument Studio each time this namespace
            // changes between public releases.
            Version = CurrentVersionAsString.Parse();
            OldestCompatibleVersion = Version;
        }

        public override string FeatureSetName
        {
            get { return Strings.PinMapFeatureSet; }
        }

        public override string NamespaceName
        {
            get { return PinMapNamespaceSchema.ParsableNamespaceName; }
        }
    }
}
