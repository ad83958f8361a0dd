/*
 * Forward-only mutation of soft front panel task configuration JSON. The base class finds each
 * Task element in this namespace, unescapes and parses its Configuration attribute, and walks each
 * node through MutateNodeForward. Here the "Axis Identifier" entries under the two graph
 * configuration properties get a channel-specific prefix.
 */
using Newtonsoft.Json.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using System;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class AxisIdentifierPrefixJsonMutation : BaseConfigurationJsonMutation
    {
        private static readonly DateTime _date = new DateTime(2022, 3, 14);
        private static readonly Version _preBreakVersion = VersionExtensions.Parse("21.3.0d0");

        /// <summary>
        /// Only forward mutation is declared; the base class throws on backward mutation.
        /// </summary>
        public override MutationAttributes Attributes => MutationAttributes.ForwardMutation;

        public override DateTime DateAdded => _date;

        public override Version Version => _preBreakVersion;

        public override string Namespace => "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel";

        protected override bool MutateNodeForward(JProperty property)
        {
            if (property.Name == "Source And Sample Graph Configuration")
            {
                return AddPrefixToChildAxisIdentifier(property, "SourceAndSampleChannel");
            }
            else if (property.Name == "Sweep Graph Configuration")
            {
                return AddPrefixToChildAxisIdentifier(property, "SweepChannel");
            }

            // Any other property is left unchanged and reports no mutation.
            return false;
        }

        private bool AddPrefixToChildAxisIdentifier(JProperty property, string prefix)
        {
            return AddPrefixToChildItem(property, "Axis Identifier", prefix);
        }

        private bool AddPrefixToChildItem(JProperty property, string key, string prefix)
        {
            var mutated = false;

            // Each child of the property value is treated as an object; a child with "Axis
            // Identifier" "0" under "Sweep Graph Configuration" becomes "SweepChannel0". A missing
            // key yields just the prefix, and an empty value returns false.
            foreach (var propertyValue in property.Value.Children())
            {
                propertyValue[key] = prefix + propertyValue[key]?.ToString();
                mutated = true;
            }

            return mutated;
        }
    }
}
