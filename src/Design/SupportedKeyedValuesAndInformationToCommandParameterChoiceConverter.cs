/*
 * Turns a sequence of keyed enum value information into a list of ChoiceCommandParameterChoice
 * items for a choice command. The list keeps the input order, drops hidden entries and inserts a
 * separator wherever the group changes between consecutive kept entries. Each choice takes the
 * entry's key as its value and copies the icon, display string and enabled flag. Converting back
 * is not supported.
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
    /// Provides a conversion from an enumeration of keyed enum value information to an enumeration of choice command
    /// parameter choices.
    /// </summary>
    internal sealed class
        SupportedKeyedValuesAndInformationToCommandParameterChoiceConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is null or not a sequence of this type yields null, not an empty list.
            var keyedEnumValueInformationChoices = value as IEnumerable<IKeyedEnumValueInformation>;
            if (keyedEnumValueInformationChoices == null)
                return null; //nothing to convert to a command parameter choice enumeration
            var convertedCommandParameterChoices = new List<ChoiceCommandParameterChoice>();
            if (keyedEnumValueInformationChoices.Any())
            {
                // Tracking starts from the first entry's group even if that entry is hidden, and
                // groups are compared with object.Equals. For example, groups A, A, B give a1, a2,
                // Separator, b1.
                var currentChoiceGroup = keyedEnumValueInformationChoices.First().Group;
                foreach (var keyedEnumValueInformation in keyedEnumValueInformationChoices)
                {
                    if (!keyedEnumValueInformation.Hidden)
                    {
                        if (!Equals(currentChoiceGroup, keyedEnumValueInformation.Group))
                        {
                            convertedCommandParameterChoices.Add(ChoiceCommandParameterChoice.Separator);
                            currentChoiceGroup = keyedEnumValueInformation.Group;
                        }

                        // The Icon is cast to PlatformImage, which throws if it holds a non-null
                        // object of another type.
                        convertedCommandParameterChoices.Add(new
                            ChoiceCommandParameterChoice(keyedEnumValueInformation.Key, (PlatformImage)keyedEnumValueInformation.Icon,
                            keyedEnumValueInformation.ValueAsString, keyedEnumValueInformation.Enabled));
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
