using System;
using System.Collections.Generic;
using System.Xml.Linq;

using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Persistence;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Applies JSON-level upgrades to the escaped Configuration attribute of each Task element in
    /// the derived class's namespace.
    /// </summary>
    internal abstract class BaseConfigurationJsonMutation : IXmlMutation
    {
        public abstract MutationAttributes Attributes { get; }

        public abstract DateTime DateAdded { get; }

        public abstract Version Version { get; }

        public abstract string Namespace { get; }

        /// <summary>
        /// Forward mutate a particular node.
        /// </summary>
        /// <param name="property">JSON property to mutate.</param>
        /// <returns>Whether or not the node was mutated.</returns>
        protected abstract bool MutateNodeForward(JProperty property);

        /// <inheritdoc/>
        public bool MutateBackward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // Only forward upgrades are supported; downgrading a saved configuration throws.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            // This mutation never adds namespaces or configuration entries.
            addedNamespaces = null;
            var mutated = false;
            // Only Task elements in this mutation's namespace are visited; tasks in other
            // namespaces are left untouched.
            var taskElements = rootElement.Descendants(XName.Get("Task", Namespace));

            // For each task, retrieve the Configuration attribute and perform necessary mutations.
            foreach (var element in taskElements)
            {
                var configurationAttribute = element.Attribute("Configuration");

                if (configurationAttribute != null)
                {
                    // First, convert the string to JSON as our serializer escapes the string.
                    var jsonConfigurationToken = BaseLexicon.ParseJson(DataValueSerializer.UnescapeStringFromXmlContent(configurationAttribute.Value));

                    // Next, walk the JSON and determine if we need to perform any mutations.
                    // The result is true if any task mutated, so one unchanged task does not hide
                    // changes to the others.
                    mutated |= jsonConfigurationToken.WalkNode(MutateNodeForward);

                    // Finally, write the string and escape again.
                    configurationAttribute.Value = DataValueSerializer.EscapeStringForXmlContent(jsonConfigurationToken.ToString());
                }
            }

            // The attribute is re-escaped and rewritten even when nothing changed.
            return mutated;
        }
    }
}
