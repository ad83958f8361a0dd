using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Helpers that walk the JSON stored in task documents.
    /// </summary>
    internal static class JsonTokenExtensions
    {
        /// <summary>
        /// Calls <paramref name="visit"/> on every property below <paramref name="node"/>, each before its own value
        /// is walked, so a property's replaced value is the one walked further.
        /// </summary>
        /// <returns>Whether any call returned true.</returns>
        public static bool WalkNode(this JToken node, Func<JProperty, bool> visit)
        {
            var visited = false;
            foreach (var child in node.Children().ToList())
            {
                if (child is JProperty property)
                {
                    visited |= visit(property);
                    visited |= property.Value.WalkNode(visit);
                }
                else
                {
                    visited |= child.WalkNode(visit);
                }
            }
            return visited;
        }

        /// <summary>
        /// Whether the object has a property with the given name.
        /// </summary>
        public static bool IsPropertyPresent(this JObject container, string key)
        {
            return container.Property(key) != null;
        }
    }
}
