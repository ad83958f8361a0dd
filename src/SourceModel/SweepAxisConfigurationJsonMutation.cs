/*
 * Upgrades saved sweep graph settings in soft front panel JSON by renaming axes whose "Axis
 * Identifier" is exactly "Voltage" or "Current" to "Voltage (V)" or "Current (A)". Only a property
 * named "Sweep Graph Configuration" is inspected. Each of its children is one axis, and both its
 * identifier and its "Label" are set to the new name. Returns true when any axis changed.
 */
using System;
using Newtonsoft.Json.Linq;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary> Renames the voltage and current sweep axes to include their units. </summary>
    internal sealed class SweepAxisConfigurationJsonMutation : BaseConfigurationJsonMutation
    {
        public override MutationAttributes Attributes =>
            MutationAttributes.PromoteForward;

        public override DateTime DateAdded =>
            _date;

        public override Version Version =>
            _preBreakVersion;

        public override string Namespace =>
            "http://www.ni.com/InstrumentFramework/Document/SourceModel/SoftFrontPanel";

        protected override bool MutateNodeForward(JProperty property)
        {
            var nameOfSweepGraphConfiguration = StringExtensions.NotLocalized("Sweep Graph Configuration");
            var nameOfAxisId = StringExtensions.NotLocalized("Axis Identifier");
            var nameOfAxisLabel = StringExtensions.NotLocalized("Label");
            var nameOfVoltage = StringExtensions.NotLocalized("Voltage");
            var nameOfCurrent = StringExtensions.NotLocalized("Current");
            var newVoltageLabel = StringExtensions.NotLocalized("Voltage (V)");
            var newCurrentLabel = StringExtensions.NotLocalized("Current (A)");

            var modified = false;

            if (property.Name == nameOfSweepGraphConfiguration)
            {
                var children = property.Value.Children();
                foreach (var child in children)
                {
                    // The identifier is read once, before the renames below, so both comparisons
                    // test the original value. An axis that already reads "Voltage (V)" matches
                    // neither name, so a second pass reports no change.
                    var currentAxisId = child[nameOfAxisId];
                    if (currentAxisId.ToString() == nameOfVoltage)
                    {
                        child[nameOfAxisId] = newVoltageLabel;
                        // The label is replaced whatever it held before. For example, a custom
                        // label on the "Voltage" axis becomes "Voltage (V)".
                        child[nameOfAxisLabel] = newVoltageLabel;
                        modified = true;
                    }

                    if (currentAxisId.ToString() == nameOfCurrent)
                    {
                        child[nameOfAxisId] = newCurrentLabel;
                        child[nameOfAxisLabel] = newCurrentLabel;
                        modified = true;
                    }
                }
            }

            return modified;
        }

        private static readonly DateTime _date = new DateTime(2019, 7, 30);
        private static readonly Version _preBreakVersion = VersionExtensions.Parse("18.5.0f0");
    }
}
