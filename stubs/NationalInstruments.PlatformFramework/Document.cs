// Stands in for the host shell's NationalInstruments.Shell.Document: the document the shell binds to an envoy to
// edit it. It keeps its host, the edit site its editor is attached to, its key bindings, the editors open on it, the alerts it shows and its property changes;
// the shell calls its overridable steps: initialize to the envoy, create the edit controls, add command content,
// save, close (when the exported close handlers let it).
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    public class Document : INotifyPropertyChanged
    {
        public const string UnsupportedTargetDocumentAlertId = "UnsupportedTarget";

        private readonly HashSet<string> alerts = new HashSet<string>();

        // Held as objects so that documents load where WPF's PresentationCore and PresentationFramework do not (Mono).
        private object inputBindings;
        private object activeEditControl;

        public Document(Envoy envoy)
        {
            Envoy = envoy;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Envoy Envoy { get; private set; }

        public ICompositionHost Host { get; set; }

        /// <summary>The edit site the document's editor was last attached to.</summary>
        public DocumentEditSite EditSite { get; set; }

        public InputBindingCollection InputBindings => (InputBindingCollection)(inputBindings ??= new InputBindingCollection());

        /// <summary>The editors open on the document.</summary>
        public IList<IDocumentEditor> Editors { get; } = new List<IDocumentEditor>();

        public DocumentEditControl ActiveEditControl
        {
            get => (DocumentEditControl)activeEditControl;
            set => activeEditControl = value;
        }

        /// <summary>Activates the active edit control, if the document has one (none where WPF does not load).</summary>
        internal void ActivateEditControl()
        {
            if (activeEditControl != null)
            {
                ActivateWpfEditControl();
            }
        }

        private void ActivateWpfEditControl() => ActiveEditControl.Activate();

        public bool IsRunning { get; protected set; }

        public string DocumentName => Envoy?.Name.Last;

        public string StoragePath => Envoy?.GetFilePath();

        public virtual EditorSwitcherVisibility EditorSwitcherVisibility => EditorSwitcherVisibility.Dynamic;

        public virtual bool ShowToolBar => true;

        /// <summary>Whether the shell closed the document.</summary>
        public bool IsClosed { get; private set; }

        protected IDocumentManager DocumentManager => Host.GetSharedExportedValue<IDocumentManager>();

        public virtual void InitializeToEnvoy(Envoy envoy)
        {
            Envoy = envoy;
            Host ??= envoy.Host;
        }

        /// <summary>The document itself, or what it offers through <see cref="IQueryService"/>.</summary>
        public IEnumerable<T> QueryService<T>()
            where T : class => this is IQueryService queryService ? queryService.QueryService<T>() : (this as T).ToEnumerable().Where(t => t != null);

        public virtual void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
        }

        public virtual DocumentToolBarViewModel CreateToolBarViewModel() => new DocumentToolBarViewModel();

        public virtual bool CanDuplicateTab() => true;

        /// <summary>Saves the envoy's file.</summary>
        public virtual void Save() => Envoy.GetReferencedFileService().SaveAsync().Wait();

        /// <summary>The edit controls the shell shows for the document.</summary>
        public IEnumerable<IDocumentEditControlInfo> GetEditControls() => CreateDefaultEditControls();

        /// <summary>The document's menu and tool bar content.</summary>
        public void CreateCommandContent(ICommandPresentationContext context) => CreateCommandContentForDocument(context);

        /// <summary>
        /// Asks the close handlers of the exported providers first, lowest weight first; no user answers their prompts, so
        /// each runs its default handler on its envoys, and one answering false holds the document open.
        /// </summary>
        public bool Close(bool removeFromProject = false)
        {
            var handlers = Host.GetSharedExportedValues<IDocumentCloseHandlerProvider>().SelectMany(p => p.GetCloseHandlersAsync(this).Result).OrderBy(h => h.Weight);
            if (handlers.Any(h => h.EnvoysToHandle.Any(e => !h.DefaultCloseHandler(e).Result)))
            {
                return false;
            }
            FinalizeCloseInternal(removeFromProject);
            return true;
        }

        public bool HasAlert(string alertId) => alerts.Contains(alertId);

        public void RemoveAlert(string alertId) => alerts.Remove(alertId);

        protected virtual IEnumerable<IDocumentEditControlInfo> CreateDefaultEditControls() => Enumerable.Empty<IDocumentEditControlInfo>();

        protected virtual void CreateCommandContentForDocument(ICommandPresentationContext context)
        {
        }

        protected virtual void FinalizeCloseInternal(bool removeFromProject)
        {
            IsClosed = true;
        }

        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
