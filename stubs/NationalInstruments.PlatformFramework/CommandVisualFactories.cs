// Stands in for the host's shell controls (NationalInstruments.Controls.Shell): the factories that make the visual of
// a command in a tool bar or pane (buttons, combo boxes, static text, text boxes, separators) or lay out a group's
// (drop-down buttons, one for tool bars) with the settings they are given, and the designs they take.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Shell;

namespace NationalInstruments.Controls.Shell
{
    /// <summary>Makes the visual that shows a command; it keeps the settings it is given.</summary>
    public abstract class CommandVisualFactory : ICommandVisualFactory
    {
        public bool CreateLabel { get; set; }

        public bool ShowToolTip { get; set; }

        public abstract FrameworkElement CreateVisual(ICommandEx command);

        /// <summary>The command's label, if it has one.</summary>
        protected static string LabelOf(ICommandEx command) => command switch
        {
            ShellCommandInstance instance => instance.LabelTitle ?? LabelOf(instance.Command),
            ShellRelayCommand relayCommand => relayCommand.LabelTitle,
            ShellRoutedCommand routedCommand => routedCommand.LabelTitle,
            _ => null
        };

        protected T WithToolTip<T>(T visual, ICommandEx command)
            where T : FrameworkElement
        {
            if (ShowToolTip)
            {
                visual.ToolTip = LabelOf(command);
            }
            return visual;
        }
    }

    public class ShellToolBarButtonVisualFactory : CommandVisualFactory
    {
        /// <summary>A tool bar button that shows its image unmasked.</summary>
        public static readonly ShellToolBarButtonVisualFactory NoMask = new ShellToolBarButtonVisualFactory();

        /// <summary>Whether the button shows its label text rather than its image.</summary>
        public bool ShowText { get; set; }

        /// <summary>Whether the button shows its label beside its image.</summary>
        public bool ShowContentLabel { get; set; }

        public override FrameworkElement CreateVisual(ICommandEx command) =>
            WithToolTip(new Button { Command = command, Content = ShowText || ShowContentLabel ? LabelOf(command) : (object)(command as ShellRelayCommand)?.SmallImageSource }, command);
    }

    public class ChoiceComboBoxFactory : CommandVisualFactory
    {
        public string ColorTable { get; set; }

        public string ControlDesign { get; set; }

        public VerticalAlignment LabelVerticalAlignment { get; set; }

        public override FrameworkElement CreateVisual(ICommandEx command)
        {
            var comboBox = WithToolTip(new ComboBox(), command);
            if (!CreateLabel)
            {
                return comboBox;
            }
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new Label { Content = LabelOf(command), VerticalAlignment = LabelVerticalAlignment });
            panel.Children.Add(comboBox);
            return panel;
        }
    }

    public class StaticTextFactory : CommandVisualFactory
    {
        public static readonly StaticTextFactory ForConfigurationPane = new StaticTextFactory();

        public override FrameworkElement CreateVisual(ICommandEx command) => WithToolTip(new TextBlock { Text = LabelOf(command) }, command);
    }

    public class TextBoxFactory : CommandVisualFactory
    {
        public double Width { get; set; }

        public bool IsReadOnly { get; set; }

        public int MaxLength { get; set; }

        public System.Windows.Data.UpdateSourceTrigger UpdateSourceTrigger { get; set; }

        public override FrameworkElement CreateVisual(ICommandEx command) => WithToolTip(new TextBox { Text = LabelOf(command), Width = Width, IsReadOnly = IsReadOnly, MaxLength = MaxLength }, command);
    }

    public class SeparatorFactory : CommandVisualFactory
    {
        public static readonly SeparatorFactory ForToolBar = new SeparatorFactory();

        public override FrameworkElement CreateVisual(ICommandEx command) => new Separator();
    }

    /// <summary>Lays a group's commands out in the drop-down of a button.</summary>
    public class DropDownButtonLayoutFactory : ICommandVisualLayoutFactory
    {
        /// <summary>A drop-down button in a tool bar, labelled with its group's command.</summary>
        public static readonly DropDownButtonLayoutFactory ForToolBar = new DropDownButtonLayoutFactory { ShowContentLabel = true };

        public bool CreateLabel { get; set; }

        public bool ShowToolTip { get; set; }

        public bool ShowContentLabel { get; set; }

        public Thickness Margin { get; set; }

        public SMThickness Padding { get; set; }

        public Style Style { get; set; }

        public FrameworkElement CreateLayout(ICommandEx groupCommand, IEnumerable<FrameworkElement> children)
        {
            var button = new MenuItem { Header = ShowContentLabel ? (groupCommand as ShellRelayCommand)?.LabelTitle : null, Margin = Margin };
            foreach (var child in children)
            {
                button.Items.Add(child);
            }
            var menu = new Menu { Style = Style };
            menu.Items.Add(button);
            return menu;
        }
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
