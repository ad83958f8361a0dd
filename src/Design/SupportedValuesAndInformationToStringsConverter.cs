/*
 * Turns a sequence of enum value information into a list of key-value pairs for binding. Only
 * enabled entries are kept, in input order, and each pair uses the entry's ValueAsString as both
 * key and value. Unlike the command-parameter converters, it filters on Enabled rather than Hidden
 * and adds no group separators. Converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides a conversion from an enumeration of enum value information to an enumeration of name-value pairs.
    /// </summary>
    public sealed class
        SupportedValuesAndInformationToStringsConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is null or not a sequence of this type yields null.
            var enumValueInformationChoices = value as IEnumerable<IEnumValueInformation>;
            if (enumValueInformationChoices == null)
                return null; //nothing to convert to a string enumeration
            var convertedStrings = new List<KeyValuePair<string, string>>();
            foreach (var enumValueInformation in enumValueInformationChoices)
            {
                // Disabled entries are dropped rather than shown as disabled, so an input with no
                // enabled entries yields an empty list.
                if (enumValueInformation.Enabled)
                {
                    convertedStrings.Add(new KeyValuePair<string, string>(
                        enumValueInformation.ValueAsString,
                        enumValueInformation.ValueAsString));
                }
            }

            return convertedStrings;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
