// Stands in for the host framework's choice command parameters (NationalInstruments.Core): one choice of a list (its
// value, icon, label and whether it can be chosen) or the separator between groups of choices; and the check of whether
// a text block's text is clipped.
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.Core
{
    public sealed class ChoiceCommandParameterChoice
    {
        public ChoiceCommandParameterChoice(object value, PlatformImage icon, string label, bool enabled)
        {
            Value = value;
            Icon = icon;
            Label = label;
            Enabled = enabled;
        }

        private ChoiceCommandParameterChoice()
        {
            IsSeparator = true;
        }

        public static ChoiceCommandParameterChoice Separator { get; } = new ChoiceCommandParameterChoice();

        public object Value { get; }

        public PlatformImage Icon { get; }

        public string Label { get; }

        public bool Enabled { get; }

        public bool IsSeparator { get; }

        public override string ToString() => Label;
    }

    public static class TextBlockProperties
    {
        /// <summary>Whether the text needs more width than the text block has.</summary>
        public static bool IsTextClipped(TextBlock textBlock)
        {
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return textBlock.DesiredSize.Width > textBlock.ActualWidth;
        }
    }
}
