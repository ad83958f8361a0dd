// Stands in for the host shell's command content and toolbars (NationalInstruments.Shell): the builder that gathers the
// commands a presentation context is given into groups (a tree of command content), under root builders that turn their
// groups into toolbar content, and the toolbar view model that shows the groups of the toolbar content of its type in
// the tool bar it is given, as the edit site it is given builds them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace NationalInstruments.Shell
{
    /// <summary>Makes the visual that shows a command.</summary>
    public interface ICommandVisualFactory
    {
        FrameworkElement CreateVisual(ICommandEx command);
    }

    /// <summary>Lays out the visuals of a group's commands.</summary>
    public interface ICommandVisualLayoutFactory
    {
        FrameworkElement CreateLayout(ICommandEx groupCommand, IEnumerable<FrameworkElement> children);
    }

    /// <summary>A command with how it is shown and, for a group, the content in it.</summary>
    public sealed class VisualLayoutCommandContent
    {
        public VisualLayoutCommandContent(ICommandEx command, object factory)
        {
            Command = command;
            Factory = factory;
        }

        public ICommandEx Command { get; }

        /// <summary>The visual factory of a command or the layout factory of a group; null for the default.</summary>
        public object Factory { get; }

        public IList<VisualLayoutCommandContent> Children { get; } = new List<VisualLayoutCommandContent>();
    }

    /// <summary>The groups of commands a toolbar shows, left and right.</summary>
    public class ShellToolBarContent
    {
        public ShellToolBarContent(IEnumerable<VisualLayoutCommandContent> leftAndRightGroups)
        {
            Groups = leftAndRightGroups.ToList();
        }

        public IReadOnlyList<VisualLayoutCommandContent> Groups { get; }
    }

    /// <summary>Turns the groups gathered under it into content of the root it builds.</summary>
    public interface IRootCommandContentBuilder
    {
        object Build(IEnumerable<VisualLayoutCommandContent> groups);
    }

    public class ShellToolBarContentBuilder : IRootCommandContentBuilder
    {
        public object Build(IEnumerable<VisualLayoutCommandContent> groups) => CreateShellToolBarContent(groups);

        protected virtual ShellToolBarContent CreateShellToolBarContent(IEnumerable<VisualLayoutCommandContent> leftAndRightGroups) =>
            new ShellToolBarContent(leftAndRightGroups);
    }

    /// <summary>What the shell built from the command content it asked for.</summary>
    public interface ICommandContentManager
    {
        IEnumerable<object> RootContents { get; }
    }

    /// <summary>
    /// Gathers the commands it is given, each into the group open at the time; the groups gathered under a root builder
    /// become the root's content when the root is closed.
    /// </summary>
    public class CommandContentBuilder : ICommandPresentationContext, ICommandContentManager
    {
        private readonly List<object> rootContents = new List<object>();
        private readonly Stack<IList<VisualLayoutCommandContent>> open = new Stack<IList<VisualLayoutCommandContent>>();

        public CommandContentBuilder()
        {
            open.Push(Content);
        }

        public IEnumerable<object> RootContents => rootContents;

        /// <summary>The commands and groups gathered outside any root builder.</summary>
        public IList<VisualLayoutCommandContent> Content { get; } = new List<VisualLayoutCommandContent>();

        public IDisposable AddRootContentBuilder(IRootCommandContentBuilder builder)
        {
            var groups = new List<VisualLayoutCommandContent>();
            open.Push(groups);
            return new Closing(() =>
            {
                open.Pop();
                rootContents.Add(builder.Build(groups));
            });
        }

        public void Add(ICommandEx command) => Add(command, null);

        public void Add(ICommandEx command, ICommandVisualFactory visualFactory) => open.Peek().Add(new VisualLayoutCommandContent(command, visualFactory));

        public IDisposable AddGroup(ICommandEx groupCommand) => AddGroup(groupCommand, null);

        public IEnumerable<NationalInstruments.Design.IViewModel> Selection { get; set; } = Enumerable.Empty<NationalInstruments.Design.IViewModel>();

        public IDisposable AddConfigurationPaneContent(string sectionName) => AddGroup(new ShellRelayCommand { LabelTitle = sectionName });

        public IDisposable AddGroup(ICommandEx groupCommand, ICommandVisualLayoutFactory layoutFactory)
        {
            var group = new VisualLayoutCommandContent(groupCommand, layoutFactory);
            open.Peek().Add(group);
            open.Push(group.Children);
            return new Closing(() => open.Pop());
        }

        private sealed class Closing : IDisposable
        {
            private Action close;

            public Closing(Action close)
            {
                this.close = close;
            }

            public void Dispose()
            {
                close?.Invoke();
                close = null;
            }
        }
    }

    /// <summary>Shows the groups of the toolbar content of its type that the shell built.</summary>
    public class ShellToolBarViewModel<TContent>
        where TContent : ShellToolBarContent
    {
        public ObservableCollection<VisualLayoutCommandContent> Items { get; } = new ObservableCollection<VisualLayoutCommandContent>();

        /// <summary>The edit site whose command content the tool bar shows.</summary>
        public DocumentEditSite EditSite { get; private set; }

        /// <summary>The tool bar shows this view model's groups, which follow the edit site's command content from now on.</summary>
        public void Initialize(DocumentEditSite editSite, ShellToolBar toolBar)
        {
            EditSite = editSite;
            toolBar.ItemsSource = Items;
            editSite.CommandContentRefreshed += (sender, e) => OnEditControlContentChanged(editSite.CommandContentManager.ActiveEditControlContext, false);
            OnEditControlContentChanged(editSite.CommandContentManager.ActiveEditControlContext, false);
        }

        /// <summary>Shows the content the shell built anew.</summary>
        public void UpdateCommands(ICommandContentManager commandContentManager) => OnEditControlContentChanged(commandContentManager, true);

        protected virtual void OnEditControlContentChanged(ICommandContentManager commandContentManager, bool forceRefreshCommands)
        {
            Items.Clear();
            foreach (var group in commandContentManager.RootContents.OfType<TContent>().SelectMany(content => content.Groups))
            {
                Items.Add(group);
            }
        }
    }
}
