// Stands in for the host's instrument converters (NationalInstruments.InstrumentFramework.Converters): a combo box
// filled from choices (a separator choice becomes a separator line), and the SI prefixes that may be typed as their
// symbols; (NationalInstruments.Shell) the label of a choice item.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Converters
{
    public static class ComboBoxExtensions
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterAttached(
            "ItemsSource", typeof(IEnumerable<ChoiceCommandParameterChoice>), typeof(ComboBoxExtensions), new PropertyMetadata(null, OnItemsSourceChanged));

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (ComboBox)d;
            comboBox.Items.Clear();
            comboBox.DisplayMemberPath = nameof(ChoiceCommandParameterChoice.Label);
            foreach (var choice in (IEnumerable<ChoiceCommandParameterChoice>)e.NewValue ?? Enumerable.Empty<ChoiceCommandParameterChoice>())
            {
                comboBox.Items.Add(choice.IsSeparator ? new Separator() : (object)choice);
            }
        }
    }

    /// <summary>The SI prefixes given as the symbols typed for them.</summary>
    public sealed class SupportedEntryPrefixesToPrefixStringsConverter : IValueConverter
    {
        private static readonly IDictionary<SIPrefix, string> Symbols = new Dictionary<SIPrefix, string>
        {
            { SIPrefix.Pico, "p" }, { SIPrefix.Nano, "n" }, { SIPrefix.Micro, "u" }, { SIPrefix.Milli, "m" },
            { SIPrefix.None, string.Empty }, { SIPrefix.Kilo, "k" }, { SIPrefix.Mega, "M" }, { SIPrefix.Giga, "G" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value as IEnumerable<SIPrefix>)?.Select(prefix => Symbols[prefix]).ToList();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>The label an item is listed with.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public sealed class ItemLabelAttribute : Attribute
    {
        public ItemLabelAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; }
    }
}
