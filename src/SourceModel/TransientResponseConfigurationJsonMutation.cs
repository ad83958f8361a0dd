/*
 * Migrates task JSON so that each channel's flat "Transient Response" value is nested under a new
 * "Transient Response Configuration" object as its "Transient Response Mode". Only the "Channels"
 * property is inspected, and the result tells the caller whether any channel was rewritten.
 */
using Newtonsoft.Json.Linq;
using NationalInstruments.DynamicProperties;
using System;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// JSON mutation for making the transient response configuration easier to serialize and deserialize.
    /// </summary>
    internal sealed class TransientResponseConfigurationJsonMutation : BaseConfigurationJsonMutation
    {
        private static readonly DateTime _date = new DateTime(2019, 1, 7);
        private static readonly Version _preBreakVersion = "18.5.0f0".Parse();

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
            // Stays false unless at least one channel is rewritten, so a document with no
            // old-style channels reports no change.
            bool mutationApplied = false;
            switch (property.Name)
            {
                case "Channels":
                    JEnumerable<JToken> channels = property.Value.Children();
                    foreach (JToken channel in channels)
                    {
                        if (channel["Transient Response"] != null)
                        {
                            // The parent of the value is the "Transient Response" property itself;
                            // it is captured before the new key is added and removed afterwards,
                            // which drops the old key.
                            JContainer parent = channel["Transient Response"].Parent;
                            JToken transientResponse = channel["Transient Response"];
                            // Because the token still has a parent, Json.NET copies it into the
                            // new object, so removing the old property below leaves the copy
                            // intact.
                            JObject transientResponseConfiguration = new JObject
                            {
                                ["Transient Response Mode"] = transientResponse
                            };
                            // Example: {"Transient Response": "X"} becomes {"Transient Response
                            // Configuration": {"Transient Response Mode": "X"}}.
                            channel["Transient Response Configuration"] = transientResponseConfiguration;
                            parent.Remove();
                            mutationApplied = true;
                        }
                    }
                    break;
            }

            return mutationApplied;
        }
    }
}
