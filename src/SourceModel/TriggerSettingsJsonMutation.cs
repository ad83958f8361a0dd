/*
 * Migrates the task's "Trigger Settings" JSON from flat start-trigger fields to a nested "Start
 * Trigger Settings" object whose keys drop the "Start" prefix. It returns true only for that
 * property, telling the caller the node was changed.
 */
using Newtonsoft.Json.Linq;
using NationalInstruments.DynamicProperties;
using System;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// JSON mutation for making the trigger settings easier to serialize and deserialize.
    /// </summary>
    internal sealed class TriggerSettingsJsonMutation : BaseConfigurationJsonMutation
    {
        private static readonly DateTime _date = new DateTime(2017, 1, 31);
        private static readonly Version _preBreakVersion = "1.0.0d0".Parse();

        /// <inheritdoc />
        public override MutationAttributes Attributes
        {
            get { return MutationAttributes.ChangesValues; }
        }

        /// <inheritdoc />
        public override DateTime DateAdded
        {
            get { return _date; }
        }

        /// <inheritdoc />
        public override Version Version
        {
            get { return _preBreakVersion; }
        }

        /// <inheritdoc />
        public override string Namespace
        {
            get { return TaskNamespaceSchema.ParsableNamespaceName; }
        }

        /// <inheritdoc />
        protected override bool MutateNodeForward(JProperty property)
        {
            switch (property.Name)
            {
                case "Trigger Settings":
                    var wrapper = new JObject();

                    // Only type, source and edge are carried over; any other field of the old
                    // object is lost when the value is replaced below.
                    var triggerSettings = new JObject
                    {
                        ["Trigger Type"] = property.Value["Start Trigger Type"],
                        ["Trigger Source"] = property.Value["Start Trigger Source"]
                    };

                    var triggerActiveConfiguration = new JObject();
                    var oldTriggerConfig = property.Value["Start Trigger Active Configuration"];
                    triggerActiveConfiguration["Trigger Edge"] = oldTriggerConfig["Start Trigger Edge"];

                    triggerSettings["Trigger Active Configuration"] = triggerActiveConfiguration;

                    wrapper["Start Trigger Settings"] = triggerSettings;

                    // Example: {"Start Trigger Type":T, "Start Trigger Source":S, "Start Trigger
                    // Active Configuration":{"Start Trigger Edge":E}} becomes {"Start Trigger
                    // Settings":{"Trigger Type":T, "Trigger Source":S, "Trigger Active
                    // Configuration":{"Trigger Edge":E}}}.
                    property.Value = wrapper;
                    return true;
            }

            // Any other property is left untouched.
            return false;
        }
    }
}
