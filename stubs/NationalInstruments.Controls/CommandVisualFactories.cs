// Stands in for the host's shell controls (NationalInstruments.Controls.Shell): the factories that make the visual of
// a command in a tool bar or pane (buttons, combo boxes, static text, text boxes, separators, drop-down buttons) with
// the settings they are given, and the designs they take.
using System.Windows;

namespace NationalInstruments.Controls.Shell
{
    /// <summary>Makes the visual that shows a command; it keeps the settings it is given.</summary>
    public class CommandVisualFactory
    {
        public bool CreateLabel { get; set; }

        public bool ShowToolTip { get; set; }
    }

    public class ShellToolBarButtonVisualFactory : CommandVisualFactory
    {
        /// <summary>A tool bar button that shows its image unmasked.</summary>
        public static readonly ShellToolBarButtonVisualFactory NoMask = new ShellToolBarButtonVisualFactory();

        /// <summary>Whether the button shows its label text rather than its image.</summary>
        public bool ShowText { get; set; }
    }

    public class ChoiceComboBoxFactory : CommandVisualFactory
    {
        public string ColorTable { get; set; }

        public string ControlDesign { get; set; }

        public VerticalAlignment LabelVerticalAlignment { get; set; }
    }

    public class StaticTextFactory : CommandVisualFactory
    {
        public static readonly StaticTextFactory ForConfigurationPane = new StaticTextFactory();
    }

    public class TextBoxFactory : CommandVisualFactory
    {
        public double Width { get; set; }

        public bool IsReadOnly { get; set; }
    }

    public class SeparatorFactory : CommandVisualFactory
    {
        public static readonly SeparatorFactory ForToolBar = new SeparatorFactory();
    }

    public class DropDownButtonLayoutFactory : CommandVisualFactory
    {
        public bool ShowContentLabel { get; set; }

        public Thickness Margin { get; set; }

        public SMThickness Padding { get; set; }

        public Style Style { get; set; }
    }

    /// <summary>A thickness given left, top, right and bottom.</summary>
    public readonly struct SMThickness
    {
        public SMThickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }
    }

    public static class ControlDesignConstants
    {
        public const string DefaultRightRailColorTable = "RightRail";

        public const string ShellTransparentComboBoxControlDesign = "ShellTransparentComboBox";
    }
}
