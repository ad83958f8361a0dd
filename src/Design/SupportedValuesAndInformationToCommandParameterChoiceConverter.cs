/*
 * Turns a sequence of enum value information into a list of ChoiceCommandParameterChoice items for
 * a choice command. The list keeps the input order, skips hidden entries and adds a separator each
 * time the group changes between consecutive kept entries. Converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Provides a conversion from an enumeration of enum value information to an enumeration of choice command
    /// parameter choices.
    /// </summary>
    internal sealed class
        SupportedValuesAndInformationToCommandParameterChoiceConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is null or not a sequence of this type yields null, while an empty
            // sequence yields an empty list.
            var enumValueInformationChoices = value as IEnumerable<IEnumValueInformation>;
            if (enumValueInformationChoices == null)
                return null; //nothing to convert to a command parameter choice enumeration
            var convertedCommandParameterChoices = new List<ChoiceCommandParameterChoice>();
            if (enumValueInformationChoices.Any())
            {
                // The group is seeded from the first entry, hidden or not. For example, visible
                // groups X, Y, Y give x1, Separator, y1, y2.
                var currentChoiceGroup = enumValueInformationChoices.First().Group;
                foreach (var enumValueInformation in enumValueInformationChoices)
                {
                    if (!enumValueInformation.Hidden)
                    {
                        if (!Equals(currentChoiceGroup, enumValueInformation.Group))
                        {
                            convertedCommandParameterChoices.Add(ChoiceCommandParameterChoice.Separator);
                            currentChoiceGroup = enumValueInformation.Group;
                        }

                        // ValueAsString serves as both the choice's value and its label. Entries
                        // with equal strings therefore produce choices that cannot be told apart.
                        convertedCommandParameterChoices.Add(new
                            ChoiceCommandParameterChoice(enumValueInformation.ValueAsString, (PlatformImage)enumValueInformation.Icon,
                            enumValueInformation.ValueAsString, enumValueInformation.Enabled));
                    }
                }
            }

            return convertedCommandParameterChoices;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
