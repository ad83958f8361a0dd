// Stands in for the host shell's commands (NationalInstruments.Shell): a command runs its delegate with the command
// parameter, the composition host and the edit site the parameter carries; the create-new command also keeps
// the document type it creates. Push-command content adds commands to the menus through a presentation context. The
// edit site names the active document (telling when it changes; the one the host exports is the one guessed), the
// items selected in it, its editor, its root visual and the tool windows it showed; a command may have a shortcut, a
// command parameter whether it shows, the visual it is shown by, the services it carries and the image the command
// shows. The edit site asks the active document and its editor for their command content again when told to (what it built is
// kept, and its tool bars are told), asks the selected items for the configuration pane's content when an edit control's
// selection changes, and activates the active document's editor.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.Shell
{
    public interface ICommandEx : ICommand
    {
    }

    public interface ICommandParameter
    {
        object Parameter { get; }

        ICompositionHost Host { get; }

        DocumentEditSite EditSite { get; }

        /// <summary>Whether the command shows; the command's can-execute handler may set it.</summary>
        bool Visible { get; set; }

        /// <summary>The visual the command is shown by, if any.</summary>
        object AssociatedVisual { get; }

        /// <summary>The services the parameter carries.</summary>
        System.Collections.Generic.IEnumerable<T> QueryService<T>();

        /// <summary>The image the command is shown with; the command's can-execute handler may set it.</summary>
        ImageSource SmallImageSource { get; set; }
    }

    /// <summary>Where a document is edited.</summary>
    public sealed class DocumentEditSite
    {
        private Document activeDocument;

        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

        /// <summary>The document being edited, the one the shell's commands act on.</summary>
        public Document ActiveDocument
        {
            get => activeDocument;
            set
            {
                activeDocument = value;
                ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs(value));
                value?.ActivateEditControl();
            }
        }

        public ICompositionHost Host { get; set; }

        /// <summary>The editor of the active document shown.</summary>
        public IDocumentEditControlInfo ActiveEditor { get; private set; }

        /// <summary>The tool windows shown, in order.</summary>
        public IList<string> ShownToolWindows { get; } = new List<string>();

        public void SwitchToEditor(IDocumentEditControlInfo editor) => ActiveEditor = editor;

        /// <summary>What the shell built when it last asked the active editor and document for their command content.</summary>
        public CommandContentManager CommandContentManager { get; } = new CommandContentManager();

        /// <summary>Raised when the site has built its command content again; the tool bars at the site follow it.</summary>
        public event EventHandler CommandContentRefreshed;

        /// <summary>What the configuration pane shows: the content the selected items' providers made.</summary>
        public IEnumerable<VisualLayoutCommandContent> ConfigurationPaneContent { get; private set; } = new List<VisualLayoutCommandContent>();

        /// <summary>Asks the active editor and its document, and the selected items, for their command content again.</summary>
        public void RefreshCommandContent(RefreshCommandOption option)
        {
            var builder = new CommandContentBuilder();
            ActiveDocument?.ActiveEditControl?.CreateCommandContentForDocument(builder, ActiveDocument);
            if (option == RefreshCommandOption.DocumentAndItems)
            {
                ActiveDocument?.CreateCommandContent(builder);
            }
            CommandContentManager.ActiveEditControlContext = builder;
            RefreshConfigurationPane();
            CommandContentRefreshed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The selection of an edit control at the site changed: the configuration pane shows what its items provide.</summary>
        public void OnSelectionGroupChanged(IEnumerable<NationalInstruments.Design.IViewModel> selection)
        {
            Selection = selection;
            RefreshConfigurationPane();
        }

        private void RefreshConfigurationPane()
        {
            var builder = new CommandContentBuilder { Selection = Selection ?? Enumerable.Empty<NationalInstruments.Design.IViewModel>() };
            using (builder.AddConfigurationPaneContent())
            {
                builder.Selection.OfType<IProvideCommandContent>().ToList().ForEach(provider => provider.CreateCommandContent(builder));
            }
            ConfigurationPaneContent = builder.Content;
        }

        public void ShowToolWindow(string toolWindowId, bool activate) => ShownToolWindows.Add(toolWindowId);

        /// <summary>The items selected in the document's editor.</summary>
        public System.Collections.Generic.IEnumerable<NationalInstruments.Design.IViewModel> Selection { get; set; }

        /// <summary>The editor of the edit site.</summary>
        public DocumentEditControl EditControl { get; set; }

        /// <summary>The root of the edit site's visuals: the application's main window unless set.</summary>
        public EditSiteRootVisual RootVisual
        {
            get => rootVisual ??= new EditSiteRootVisual(System.Windows.Application.Current?.MainWindow);
            set => rootVisual = value;
        }

        private EditSiteRootVisual rootVisual;

        /// <summary>The edit site the host exports, if any.</summary>
        public static DocumentEditSite GuessEditSite(ICompositionHost host) => host.GetSharedExportedValue<DocumentEditSite>();
    }

    public enum RefreshCommandOption
    {
        OnlyItems,
        DocumentAndItems
    }

    public sealed class CommandContentManager
    {
        /// <summary>The command content of the active editor.</summary>
        public ICommandContentManager ActiveEditControlContext { get; set; } = new CommandContentBuilder();
    }

    public enum EditDocumentInfo
    {
        UserRequested
    }

    public static class MenuPathCommands
    {
        public const string FileNewMenu = "File/New";

        public const string EditMenu = "Edit";

        public const string FileMenu = "File";

        public const string RootMenu = "";
    }

    public enum PlatformModifierKeys
    {
        None,
        Control
    }

    /// <summary>The keys that run a command.</summary>
    public sealed class ShellKeyGesture
    {
        public ShellKeyGesture(Key key, PlatformModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; }

        public PlatformModifierKeys Modifiers { get; }
    }

    public class ShellRelayCommand : ICommandEx
    {
        private readonly ExecuteHandler execute;
        private readonly CanExecuteHandler canExecute;

        // The images are held as objects so that commands load where WPF's PresentationCore does not (Mono).
        private object smallImageSource;
        private object largeImageSource;

        public ShellRelayCommand()
            : this((parameter, host, site) => { })
        {
        }

        public ShellRelayCommand(ExecuteHandler execute, CanExecuteHandler canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public delegate void ExecuteHandler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site);

        public delegate bool CanExecuteHandler(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site);

        /// <summary>Raised when the shell is asked to query its commands again (CommandExtensions.InvalidateRequerySuggested).</summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandExtensions.RequerySuggested += value;
            remove => CommandExtensions.RequerySuggested -= value;
        }

        public string LabelTitle { get; set; }

        public string UniqueId { get; set; }

        /// <summary>The menu the command is in.</summary>
        public string MenuParent { get; set; }

        /// <summary>Orders the command in its menu, lightest first.</summary>
        public double Weight { get; set; }

        public ShellKeyGesture Shortcut { get; set; }

        /// <summary>The kind of visual the command asks for (as "dropDown").</summary>
        public string UIType { get; set; }

        public ImageSource SmallImageSource
        {
            get => (ImageSource)smallImageSource;
            set => smallImageSource = value;
        }

        public ImageSource LargeImageSource
        {
            get => (ImageSource)largeImageSource;
            set => largeImageSource = value;
        }

        /// <summary>A null parameter (a key binding or a button without one) runs the handler with no parameter, host or site.</summary>
        public bool CanExecute(object parameter)
        {
            var commandParameter = (ICommandParameter)parameter;
            return canExecute?.Invoke(commandParameter, commandParameter?.Host, commandParameter?.EditSite) ?? true;
        }

        public void Execute(object parameter)
        {
            var commandParameter = (ICommandParameter)parameter;
            execute(commandParameter, commandParameter?.Host, commandParameter?.EditSite);
        }
    }

    /// <summary>The type of document a create-new command creates.</summary>
    public sealed class DocumentTypeInfo
    {
        public DocumentTypeInfo(BindingKeyword modelDefinitionType)
        {
            ModelDefinitionType = modelDefinitionType;
        }

        public BindingKeyword ModelDefinitionType { get; }
    }

    public class CreateNewShellCommand : ShellRelayCommand
    {
        public CreateNewShellCommand(Action<ICommandParameter, ICompositionHost, DocumentEditSite> execute, Func<ICommandParameter, ICompositionHost, DocumentEditSite, bool> canExecute, DocumentTypeInfo documentTypeInfo, ICompositionHost host)
            : base(new ExecuteHandler(execute), canExecute == null ? null : new CanExecuteHandler(canExecute))
        {
            DocumentTypeInfo = documentTypeInfo;
            Host = host;
        }

        public DocumentTypeInfo DocumentTypeInfo { get; }

        public ICompositionHost Host { get; }
    }

    public interface ICommandPresentationContext
    {
        void Add(ICommandEx command);

        /// <summary>Adds the command shown by the visual the factory makes.</summary>
        void Add(ICommandEx command, ICommandVisualFactory visualFactory);

        /// <summary>Opens a group of commands, closed when the result is disposed.</summary>
        IDisposable AddGroup(ICommandEx groupCommand);

        /// <summary>Opens a group of commands laid out by the factory, closed when the result is disposed.</summary>
        IDisposable AddGroup(ICommandEx groupCommand, ICommandVisualLayoutFactory layoutFactory);

        /// <summary>The items selected where the content is asked for.</summary>
        System.Collections.Generic.IEnumerable<NationalInstruments.Design.IViewModel> Selection { get; }

        /// <summary>Opens the configuration pane's section of the name given, closed when the result is disposed.</summary>
        IDisposable AddConfigurationPaneContent(string sectionName);
    }

    /// <summary>Content the shell asks for when it builds its menus.</summary>
    public abstract class PushCommandContent
    {
        public virtual void CreateApplicationContent(ICommandPresentationContext context)
        {
        }

        public virtual void CreateCommandContentForDocument(ICommandPresentationContext context, Document document)
        {
        }
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ExportPushCommandContentAttribute : ExportAttribute
    {
        public ExportPushCommandContentAttribute()
            : base(typeof(PushCommandContent))
        {
        }
    }
}
