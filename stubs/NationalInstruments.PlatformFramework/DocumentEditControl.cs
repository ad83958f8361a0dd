// Stands in for the host shell's document edit controls (NationalInstruments.Shell): the information the shell makes an
// edit control from (its view model and view types), the edit control and its view model, the editors open on a
// document and the editors another document hosts (the first edit control of the hosted document), the document's tool bar view model, edit-site events, close
// handlers; an edit control attached to a site is its document's active one and is activated with it, and tells the site of
// the selection changes raised in it; the view
// model's view, edit control and host; (NationalInstruments.Design) the header that shows a document's notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    public enum EditorSwitcherVisibility
    {
        Dynamic,
        Static
    }

    public class DocumentToolBarViewModel
    {
        public bool ShowTargetSelector { get; set; }
    }

    /// <summary>What the shell makes an edit control of a document from.</summary>
    public interface IDocumentEditControlInfo
    {
        string UniqueId { get; }

        string Name { get; }

        Document Document { get; }

        DocumentEditControlViewModel CreateEditorViewModel();

        /// <summary>The edit control of the information's view type, with the view model given, attached to the site.</summary>
        DocumentEditControl CreateEditControl(DocumentEditControlViewModel viewModel, DocumentEditSite editSite);
    }

    public class DocumentEditControlViewModel : BaseViewModel, NationalInstruments.Design.IViewModel
    {
        public Document Document { get; set; }

        public IDocumentEditControlInfo EditorInfo { get; set; }

        /// <summary>The view this view model is bound to (a <see cref="DocumentEditControl"/>).</summary>
        public NationalInstruments.Design.PlatformView View { get; private set; }

        /// <summary>The edit control the view model is bound to.</summary>
        public DocumentEditControl EditControl => View?.Visual as DocumentEditControl;

        public NationalInstruments.Composition.ICompositionHost Host => Document?.Host;

        public void BindToView(object view) => View = new NationalInstruments.Design.PlatformView((System.Windows.DependencyObject)view);

        public virtual void Initialize()
        {
        }
    }

    public class DocumentEditControlViewModelInfo<TViewModel, TView> : IDocumentEditControlInfo
        where TViewModel : DocumentEditControlViewModel, new()
        where TView : DocumentEditControl, new()
    {
        public DocumentEditControlViewModelInfo(string uniqueId, Document document, object image, string name, string toolTip, string helpId, string group)
        {
            UniqueId = uniqueId;
            Document = document;
            Name = name;
        }

        public string UniqueId { get; }

        public string Name { get; }

        public Document Document { get; }

        public virtual DocumentEditControlViewModel CreateEditorViewModel() => new TViewModel { Document = Document, EditorInfo = this };

        public DocumentEditControl CreateEditControl(DocumentEditControlViewModel viewModel, DocumentEditSite editSite)
        {
            var view = new TView();
            view.Attach(this, viewModel, editSite);
            return view;
        }
    }

    /// <summary>An editor open on a document.</summary>
    public interface IDocumentEditor
    {
        string Status { get; set; }

        DocumentEditControlViewModel ViewModel { get; }
    }

    /// <summary>An editor of a document hosted in another document's editor.</summary>
    public interface IHostedDocumentEditor : IDocumentEditor, IDisposable
    {
        Document Document { get; }

        DocumentEditControl EditControl { get; }

        PlatformVisual Editor { get; }

        void Close();
    }

    /// <summary>
    /// The editor of a document's first edit control, hosted at an edit site: its view model is made at once, its control
    /// when first asked for; it is among the document's editors until closed.
    /// </summary>
    public sealed class HostedDocumentEditor : IHostedDocumentEditor
    {
        private readonly IDocumentEditControlInfo info;
        private readonly DocumentEditSite editSite;

        // Held as an object so that the editor loads where WPF's PresentationFramework does not (Mono).
        private object editControl;

        public HostedDocumentEditor(Document document, DocumentEditSite editSite)
        {
            Document = document;
            this.editSite = editSite;
            info = document.GetEditControls().FirstOrDefault();
            ViewModel = info?.CreateEditorViewModel();
            document.Editors.Add(this);
        }

        public Document Document { get; }

        public string Status { get; set; }

        public DocumentEditControlViewModel ViewModel { get; }

        public DocumentEditControl EditControl => (DocumentEditControl)(editControl ??= info?.CreateEditControl(ViewModel, editSite));

        public PlatformVisual Editor => EditControl;

        public bool IsClosed { get; private set; }

        public void Close()
        {
            (editControl as DocumentEditControl)?.Cleanup();
            Document.Editors.Remove(this);
            IsClosed = true;
        }

        public void Dispose()
        {
        }
    }

    public class ActiveDocumentChangedEventArgs : EventArgs
    {
        public ActiveDocumentChangedEventArgs(Document activeDocument)
        {
            ActiveDocument = activeDocument;
        }

        public Document ActiveDocument { get; }
    }

    public class DocumentEditControl : UserControl
    {
        public DocumentEditControlViewModel ViewModel { get; private set; }

        public IDocumentEditControlInfo EditorInfo { get; private set; }

        public Document Document => EditorInfo?.Document;

        public DocumentEditSite EditSite { get; private set; }

        public virtual void CreateCommandContentForDocument(ICommandPresentationContext context, Document document)
        {
        }

        /// <summary>The shell activates the control as its document becomes the active one.</summary>
        public virtual void Activate()
        {
        }

        /// <summary>The edit control of the document active at the host's edit site; null when none.</summary>
        public static DocumentEditControl GetActiveDocumentEditControl(NationalInstruments.Composition.ICompositionHost host) =>
            DocumentEditSite.GuessEditSite(host)?.ActiveDocument?.ActiveEditControl;

        /// <summary>The shell attaches the control to its information, view model and site, then initializes it.</summary>
        public void Attach(IDocumentEditControlInfo editorInfo, DocumentEditControlViewModel viewModel, DocumentEditSite editSite)
        {
            EditorInfo = editorInfo;
            ViewModel = viewModel;
            EditSite = editSite;
            // The selection changes raised in the control reach its site (once, where controls are nested).
            AddHandler(NationalInstruments.Design.SelectionGroupChangedEventArgs.SelectionGroupChangedEvent, new System.Windows.RoutedEventHandler((sender, e) =>
            {
                EditSite?.OnSelectionGroupChanged(((NationalInstruments.Design.SelectionGroupChangedEventArgs)e).ChangedSelectionGroup);
                e.Handled = true;
            }));
            if (editorInfo.Document != null)
            {
                editorInfo.Document.EditSite = editSite;
                editorInfo.Document.ActiveEditControl = this;
            }
            Initialize();
        }

        /// <summary>The shell cleans the control up as the editor closes.</summary>
        public void Cleanup() => OnCleanup();

        protected virtual void Initialize()
        {
        }

        protected virtual void OnCleanup()
        {
        }
    }

    /// <summary>Gives the shell the handlers that may hold a document's close.</summary>
    public interface IDocumentCloseHandlerProvider
    {
        Task<IEnumerable<ICloseHandler>> GetCloseHandlersAsync(Document document);
    }

    public interface ICloseHandler
    {
        ClosePromptContent PromptContent { get; }

        IEnumerable<Envoy> EnvoysToHandle { get; }

        double Weight { get; }

        Func<Envoy, Task<bool>> DefaultCloseHandler { get; }
    }

    /// <summary>What the shell asks before closing: a caption, a message and the options to answer with.</summary>
    public sealed class ClosePromptContent
    {
        public ClosePromptContent(string caption, string message, IEnumerable<PromptResolutionOption> options)
        {
            Caption = caption;
            Message = message;
            Options = options;
        }

        public string Caption { get; }

        public string Message { get; }

        public IEnumerable<PromptResolutionOption> Options { get; }
    }

    public sealed class PromptResolutionOption
    {
        public PromptResolutionOption(string label, Func<Envoy, Task<bool>> handler)
        {
            Label = label;
            Handler = handler;
        }

        public string Label { get; }

        public Func<Envoy, Task<bool>> Handler { get; }
    }
}

namespace NationalInstruments.Design
{
    /// <summary>The header of a document's editor.</summary>
    public class DocumentHeaderControl : ContentControl
    {
    }
}
