// Stands in for the host's instrument converters library (NationalInstruments.InstrumentFramework.Converters):
// replacing stored values throughout a saved document.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.InstrumentFramework.Converters
{
    public static class MutationUtility
    {
        /// <summary>Replaces each key by its value in every attribute value and text of the document.</summary>
        public static bool ReplaceAllValueOccurences(ref XElement rootElement, IDictionary<string, string> replacements)
        {
            var replaced = false;
            string Replace(string value)
            {
                var result = replacements.Aggregate(value, (current, pair) => current.Replace(pair.Key, pair.Value));
                replaced |= result != value;
                return result;
            }
            foreach (var attribute in rootElement.DescendantsAndSelf().Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                attribute.Value = Replace(attribute.Value);
            }
            foreach (var text in rootElement.DescendantNodes().OfType<XText>())
            {
                text.Value = Replace(text.Value);
            }
            return replaced;
        }
    }
}
