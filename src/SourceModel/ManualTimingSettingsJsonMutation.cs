/*
 * Restructures a "Timing" JSON object as a breaking forward mutation. Its "Use Manual Sample Rate"
 * and "Use Manual Record Length" properties move into a new nested "Manual Timing Settings"
 * object, and the method returns true; any other property is left untouched and returns false.
 */
using System;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    internal sealed class ManualTimingSettingsJsonMutation : BaseConfigurationJsonMutation
    {
        private static readonly DateTime _date = new DateTime(2018, 11, 21);

        private static readonly Version _preBreakVersion = NationalInstruments.DynamicProperties.VersionExtensions.Parse("18.1.0f0");

        /// <inheritdoc/>
        public override DynamicProperties.MutationAttributes Attributes
        {
            get
            {
                return NationalInstruments.DynamicProperties.MutationAttributes.Breaking;
            }
        }

        /// <inheritdoc/>
        public override DateTime DateAdded => _date;

        /// <inheritdoc/>
        public override Version Version => _preBreakVersion;

        /// <inheritdoc/>
        public override string Namespace => "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel";

        /// <inheritdoc/>
        protected override bool MutateNodeForward(JProperty property)
        {
            if (property.Name == "Timing")
            {
                // The two flags are copied into the new object before the removals below, since
                // removing them first would leave nothing to copy.
                JObject timingSettingsContainer = new JObject();
                timingSettingsContainer["Use Manual Sample Rate"] = property.Value["Use Manual Sample Rate"];
                timingSettingsContainer["Use Manual Record Length"] = property.Value["Use Manual Record Length"];
                property.Value["Manual Timing Settings"] = timingSettingsContainer;
                // Indexing returns the value token, so .Parent is its JProperty, and Remove
                // deletes that whole property from the Timing object.
                property.Value["Use Manual Sample Rate"].Parent.Remove();
                property.Value["Use Manual Record Length"].Parent.Remove();

                return true;
            }

            return false;
        }
    }
}
