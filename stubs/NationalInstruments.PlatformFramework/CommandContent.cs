// Stands in for the host shell's command content (NationalInstruments.Shell): routed commands that run through the
// command bindings of the element they reach (the debugging commands Run and Abort, the document's Delete), command
// instances (with their own id, label, image and a parameter set later, given the host and site they run with) and
// commands bound to a parameter, the tool bar control of a document's own commands and its groups, the areas content
// goes into (menus, the document tool bar, the configuration pane), separators and identifiers, the tool windows an edit
// site shows; (NationalInstruments.PlatformFramework.Design) the keys of the platform's styles and images.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Composition;

namespace NationalInstruments.Shell
{
    /// <summary>
    /// A command that runs through the command bindings of the element it is sent to (the focused one when none is
    /// named): the bindings are made for its WPF routed command.
    /// </summary>
    public class ShellRoutedCommand : ICommandEx
    {
        // Held as objects so that commands load where WPF's PresentationCore does not (Mono).
        private object largeImageSource;
        private object smallImageSource;
        private object routedCommand;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public string UniqueId { get; set; }

        public string LabelTitle { get; set; }

        public ImageSource LargeImageSource
        {
            get => (ImageSource)largeImageSource;
            set => largeImageSource = value;
        }

        public ImageSource SmallImageSource
        {
            get => (ImageSource)smallImageSource;
            set => smallImageSource = value;
        }

        /// <summary>The routed command that the elements' command bindings are made for.</summary>
        public RoutedCommand RoutedCommand => (RoutedCommand)(routedCommand ??= new RoutedCommand(UniqueId, typeof(ShellRoutedCommand)));

        public string MenuParent { get; set; }

        public ShellKeyGesture Shortcut { get; set; }

        public double Weight { get; set; }

        public bool CanExecute(object parameter) => CanExecute(parameter, Keyboard.FocusedElement);

        public void Execute(object parameter) => Execute(parameter, Keyboard.FocusedElement);

        public bool CanExecute(object parameter, IInputElement target) => RoutedCommand.CanExecute(parameter, target);

        public void Execute(object parameter, IInputElement target) => RoutedCommand.Execute(parameter, target);
    }

    public static class DebuggingCommands
    {
        public static readonly ShellRoutedCommand Run = new ShellRoutedCommand { UniqueId = "NI.Debugging:Run", LabelTitle = "Run", MenuParent = "Operate", Shortcut = new ShellKeyGesture(Key.R, PlatformModifierKeys.Control), Weight = 0.1 };

        public static readonly ShellRoutedCommand Abort = new ShellRoutedCommand { UniqueId = "NI.Debugging:Abort", LabelTitle = "Abort", MenuParent = "Operate", Shortcut = new ShellKeyGesture(Key.OemPeriod, PlatformModifierKeys.Control), Weight = 0.2 };
    }

    public static class DocumentCommands
    {
        public static readonly ShellRoutedCommand Delete = new ShellRoutedCommand { UniqueId = "NI.Document:Delete", LabelTitle = "Delete", MenuParent = MenuPathCommands.EditMenu };
    }

    /// <summary>A command placed in content with its own weight and menu.</summary>
    public class ShellCommandInstance : ICommandEx
    {
        public ShellCommandInstance(ICommandEx command)
        {
            Command = command;
        }

        /// <summary>A command that always runs with the parameter it was made with.</summary>
        public ShellCommandInstance(ICommandEx command, ICommandParameter parameter)
            : this(command)
        {
            CommandParameter = parameter;
        }

        public event EventHandler CanExecuteChanged
        {
            add => Command.CanExecuteChanged += value;
            remove => Command.CanExecuteChanged -= value;
        }

        public ICommandEx Command { get; }

        public ICommandParameter CommandParameter { get; private set; }

        public double Weight { get; set; }

        public string UniqueId { get; set; }

        public string LabelTitle { get; set; }

        public ImageSource SmallImageSource
        {
            get => (ImageSource)smallImageSource;
            set => smallImageSource = value;
        }

        // Held as an object so that commands load where WPF's PresentationCore does not (Mono).
        private object smallImageSource;

        /// <summary>The command runs with this parameter from now on.</summary>
        public void SetParameter(ICommandParameter parameter) => CommandParameter = parameter;

        public string MenuParent { get; set; }

        public bool CanExecute(object parameter) => Command.CanExecute(Bind(parameter));

        public void Execute(object parameter) => Command.Execute(Bind(parameter));

        /// <summary>The instance's own parameter, if it has one, takes the host and edit site the command is run with.</summary>
        private object Bind(object parameter)
        {
            if (CommandParameter is BaseCommandParameter own && parameter is ICommandParameter given)
            {
                own.Host ??= given.Host;
                own.EditSite ??= given.EditSite;
            }
            return CommandParameter ?? parameter;
        }
    }

    /// <summary>A document's own tool bar: shows the groups its view model is given; its left and right groups.</summary>
    public class ShellToolBar : System.Windows.Controls.ItemsControl
    {
        public static readonly ICommandEx LeftGroupCommand = new ShellRelayCommand { UniqueId = "NI.ShellToolBar:LeftGroup" };

        public static readonly ICommandEx RightGroupCommand = new ShellRelayCommand { UniqueId = "NI.ShellToolBar:RightGroup" };
    }

    public static class ShellCommands
    {
        public static readonly ICommandEx MenuContentCommand = new ShellRelayCommand { UniqueId = "NI.Shell:Menu" };

        public static IDisposable AddMenuContent(ICommandPresentationContext context) => context.AddGroup(MenuContentCommand);
    }

    public static class CommandHelpers
    {
        public static readonly ICommandEx SeparatorItem = new ShellRelayCommand { UniqueId = CommandAndHelpIdentifier.SeparatorCommand };
    }

    public static class CommandAndHelpIdentifier
    {
        public const string SeparatorCommand = "NI.Shell:Separator";

        public const string DataViewerEmptyMode = "NI.DataViewer:EmptyMode";
    }

    public static class StandardToolWindowIDs
    {
        public const string ProjectExplorerWindowID = "NI.ProjectExplorer";
    }

    public static class CommandContentExtensions
    {
        public static readonly ICommandEx DocumentToolBarCommand = new ShellRelayCommand { UniqueId = "NI.Shell:DocumentToolBar" };

        public static readonly ICommandEx ConfigurationPaneCommand = new ShellRelayCommand { UniqueId = "NI.Shell:ConfigurationPane" };

        public static IDisposable AddDocumentToolBarContent(this ICommandPresentationContext context) => context.AddGroup(DocumentToolBarCommand);

        public static IDisposable AddConfigurationPaneContent(this ICommandPresentationContext context) => context.AddGroup(ConfigurationPaneCommand);

        /// <summary>The command sent to the edit control: it runs through the control's command bindings.</summary>
        public static ICommandEx RouteThroughDesigner(this ShellRoutedCommand command, IInputElement target) => new RoutedToTarget(command, target);

        /// <summary>The command run with the parameter given.</summary>
        public static ICommandEx SetParameter(this ShellRelayCommand command, object parameter) => new WithParameter(command, parameter);

        private sealed class RoutedToTarget : ICommandEx
        {
            private readonly ShellRoutedCommand command;
            private readonly IInputElement target;

            public RoutedToTarget(ShellRoutedCommand command, IInputElement target)
            {
                this.command = command;
                this.target = target;
            }

            public event EventHandler CanExecuteChanged
            {
                add => command.CanExecuteChanged += value;
                remove => command.CanExecuteChanged -= value;
            }

            public bool CanExecute(object parameter) => command.CanExecute(parameter, target);

            public void Execute(object parameter) => command.Execute(parameter, target);
        }

        private sealed class WithParameter : ICommandEx
        {
            private readonly ShellRelayCommand command;
            private readonly object parameter;

            public WithParameter(ShellRelayCommand command, object parameter)
            {
                this.command = command;
                this.parameter = parameter;
            }

            public event EventHandler CanExecuteChanged
            {
                add => command.CanExecuteChanged += value;
                remove => command.CanExecuteChanged -= value;
            }

            public bool CanExecute(object commandParameter) => command.CanExecute(Bind(commandParameter));

            public void Execute(object commandParameter) => command.Execute(Bind(commandParameter));

            private ICommandParameter Bind(object commandParameter)
            {
                var given = (ICommandParameter)commandParameter;
                return new CheckableCommandParameter { Parameter = parameter, Host = given.Host, EditSite = given.EditSite, AssociatedVisual = given.AssociatedVisual };
            }
        }
    }
}

namespace NationalInstruments.PlatformFramework.Design
{
    public static class PlatformFrameworkResourceKey
    {
        public const string DropDownForToolBarStyle = "DropDownForToolBarStyle";
    }
}
