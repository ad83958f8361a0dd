/*
 * Renames old instrument category values in JSON configuration data as a breaking forward
 * mutation. MutateNodeForward acts only on a property named exactly "Category" whose string value
 * is a key of the rename table. It replaces that value with the mapped name and returns true; any
 * other property is left as it is and yields false. The Version, DateAdded and Namespace
 * properties report the pre-break version, the date and the namespace this mutation is tied to.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.DynamicProperties;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>
    /// Handles the change of the instrument category names from 17 to 16.
    /// </summary>
    [Obsolete]
    internal sealed class InstrumentCategoryJsonMutation : BaseConfigurationJsonMutation
    {
        /// <summary>
        /// The mutation is keyed to the pre-break version, the last one it applies to; files past
        /// that version are not touched by it.
        /// </summary>
        private static readonly Version _preBreakVersion = VersionExtensions.Parse("1.0.0d2");
        private static readonly Version _postBreakVersion = VersionExtensions.Parse("1.0.0d3");
        private static readonly DateTime _date = new DateTime(2016, 11, 29);

        /// <summary>
        /// Compared with string.Equals, so the match is ordinal and case-sensitive: a property
        /// named "category" is not renamed.
        /// </summary>
        private static readonly string _instrumentCategoryString = "Category";

        /// <summary>
        /// Maps each old category name to its new one; a value not listed here is kept unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> _instrumentCategoryRenames = new Dictionary<string, string>()
        {
            { "Frequency Counter", "Counter Input" },
            { "Sensor Measurement", "Analog Input" },
            { "Static AO", "Analog Output" }
        };

        /// <inheritdoc/>
        public override MutationAttributes Attributes
        {
            get
            {
                return MutationAttributes.Breaking;
            }
        }

        /// <inheritdoc/>
        public override Version Version
        {
            get
            {
                return _preBreakVersion;
            }
        }

        /// <inheritdoc/>
        public override DateTime DateAdded
        {
            get
            {
                return _date;
            }
        }

        /// <inheritdoc/>
        public override string Namespace
        {
            get
            {
                return "http://www/ni.com/SoftFrontPanel";
            }
        }

        /// <inheritdoc/>
        protected override bool MutateNodeForward(JProperty property)
        {
            if (!property.Name.Equals(_instrumentCategoryString))
            {
                return false;
            }

            var oldCategoryName = property.Value.ToObject<string>();

            var newCategoryName = string.Empty;
            if (!_instrumentCategoryRenames.TryGetValue(oldCategoryName, out newCategoryName))
            {
                return false;
            }

            // Example: a "Category" value of "Static AO" is replaced in place by "Analog Output".
            property.Value = newCategoryName;

            // True tells the caller that this property was changed.
            return true;
        }
    }
}
