// Stands in for the host shell's configuration pane (NationalInstruments.Shell, .Design, .PropertyBinding.Design): the
// view models selected in an editor with their views (the same when they show the same visual; routed events raised on
// them), commands that act on that selection, a command parameter that
// carries services, the pane's default and documentation groups with their layouts and margins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Composition;
using NationalInstruments.Design;

namespace NationalInstruments.Design
{
    /// <summary>What an editor shows for a selected item; empty when it shows nothing.</summary>
    public sealed class PlatformView
    {
        public PlatformView(DependencyObject visual)
        {
            Visual = visual;
        }

        public DependencyObject Visual { get; }

        public bool IsEmpty => Visual == null;

        /// <summary>Views are the same when they show the same visual (none for a null view).</summary>
        public static bool operator ==(PlatformView left, PlatformView right) => left?.Visual == right?.Visual;

        public static bool operator !=(PlatformView left, PlatformView right) => !(left == right);

        public override bool Equals(object obj) => obj is PlatformView other && this == other;

        public override int GetHashCode() => Visual?.GetHashCode() ?? 0;

        public static implicit operator PlatformView(NationalInstruments.Core.PlatformVisual visual) => new PlatformView(visual.Visual);

        public static explicit operator FrameworkElement(PlatformView view) => (FrameworkElement)view?.Visual;

        /// <summary>Raises the routed event on the visual.</summary>
        public void RaiseEvent(RoutedEventArgs e) => ((UIElement)Visual).RaiseEvent(e);
    }

    /// <summary>An item of an editor that can be selected.</summary>
    public interface IViewModel
    {
        PlatformView View { get; }
    }

    public static class UIPosition
    {
        public static Point GetCurrentMousePosition(PlatformView view) => Mouse.GetPosition((IInputElement)view.Visual);
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>A shell command whose delegates also get the edit site's selection.</summary>
    public class ShellSelectionRelayCommand : ShellRelayCommand
    {
        public ShellSelectionRelayCommand(
            Action<ICommandParameter, IEnumerable<IViewModel>, ICompositionHost, DocumentEditSite> execute,
            Func<ICommandParameter, IEnumerable<IViewModel>, ICompositionHost, DocumentEditSite, bool> canExecute)
            : base(
                (parameter, host, site) => execute(parameter, Selection(site), host, site),
                (parameter, host, site) => canExecute(parameter, Selection(site), host, site))
        {
        }

        /// <summary>The kind of visual the command is shown as ("button").</summary>
        public string UIType { get; set; }

        public bool SupportsMultipleSelection { get; set; }

        private static IEnumerable<IViewModel> Selection(DocumentEditSite site) => site?.Selection ?? Enumerable.Empty<IViewModel>();
    }

    /// <summary>A command parameter that carries the services attached to it.</summary>
    public class BaseCommandParameter : ICommandParameter
    {
        private readonly List<object> services = new List<object>();

        public object Parameter { get; set; }

        public ICompositionHost Host { get; set; }

        public DocumentEditSite EditSite { get; set; }

        public bool Visible { get; set; } = true;

        public object AssociatedVisual { get; set; }

        public void AttachService(object service) => services.Add(service);

        // Held as an object so that parameters load where WPF's PresentationCore does not (Mono).
        private object smallImageSource;

        public System.Windows.Media.ImageSource SmallImageSource
        {
            get => (System.Windows.Media.ImageSource)smallImageSource;
            set => smallImageSource = value;
        }

        public IEnumerable<T> QueryService<T>() => services.OfType<T>();
    }

    public static class ConfigurationPaneCommands
    {
        public static ShellRelayCommand DefaultGroupCommand { get; } = new ShellRelayCommand { UniqueId = "ConfigurationPane:DefaultGroup" };

        public static ShellRelayCommand DocumentationGroupCommand { get; } = new ShellRelayCommand { UniqueId = "ConfigurationPane:Documentation", LabelTitle = "Documentation" };
    }

    public static class ConfigurationPaneExtensions
    {
        public static Thickness HeaderChildrenMargin { get; } = new Thickness(8, 0, 0, 4);

        public static Thickness StandardMargin { get; } = new Thickness(0, 2, 0, 2);
    }

    /// <summary>Lays a group's visuals side by side, wrapping.</summary>
    public sealed class WrapPanelLayoutFactory : ICommandVisualLayoutFactory
    {
        public static WrapPanelLayoutFactory ForConfigurationPane { get; } = new WrapPanelLayoutFactory();

        public FrameworkElement CreateLayout(ICommandEx groupCommand, IEnumerable<FrameworkElement> children)
        {
            var panel = new WrapPanel();
            children.ToList().ForEach(child => panel.Children.Add(child));
            return panel;
        }
    }

}

namespace NationalInstruments.PropertyBinding.Design
{
    using NationalInstruments.Shell;

    /// <summary>Lays a group out as its header above its children, each with the margins given.</summary>
    public sealed class CategoryLayoutFactory : ICommandVisualLayoutFactory
    {
        public CategoryLayoutFactory(ICommandPresentationContext context)
        {
        }

        public Thickness Margin { get; set; }

        public Thickness MarginForChildren { get; set; }

        public FrameworkElement CreateLayout(ICommandEx groupCommand, IEnumerable<FrameworkElement> children)
        {
            var panel = new StackPanel { Margin = Margin };
            panel.Children.Add(new TextBlock { Text = (groupCommand as ShellRelayCommand)?.LabelTitle });
            foreach (var child in children)
            {
                child.Margin = MarginForChildren;
                panel.Children.Add(child);
            }
            return panel;
        }
    }
}
