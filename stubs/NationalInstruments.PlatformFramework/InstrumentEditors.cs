// Stands in for the host's instrument editors (NationalInstruments.InstrumentFramework.Plugins): the information that
// makes the edit control of an instrument document (NationalInstruments.Shell: its view model shows an instrument's,
// which the document keeps, and offers itself and its context help as services),
// the view model of instruments shown as panels (site filter, menus, active document, height), the instrument view
// and the panels container; (NationalInstruments.InstrumentFramework.Controls.Menu) the menu providers;
// (NationalInstruments.Shell) command content factories, chained and weighted services, the document types the shell
// knows, the document type of source files; (NationalInstruments.SourceModel.Design) the diagram's stock brushes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.Composition;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Plugins
{
    /// <summary>A document that keeps the instrument view models made for its editors.</summary>
    public interface IInstrumentViewModelHost
    {
        void RegisterInstrumentViewModel(IInstrumentViewModel instrumentViewModel);

        void UnregisterInstrumentViewModel(IInstrumentViewModel instrumentViewModel);
    }

    /// <summary>Makes the edit control of an instrument document for its instrument and presentation.</summary>
    public class BaseDocumentEditControlViewModelInfo<TViewModel, TView> : DocumentEditControlViewModelInfo<TViewModel, TView>
        where TViewModel : BaseDocumentEditControlViewModel, new()
        where TView : DocumentEditControl, new()
    {
        public BaseDocumentEditControlViewModelInfo(string uniqueId, Document document, string name, IInstrument instrument, PanelPresentation panelPresentation)
            : base(uniqueId, document, null, name, string.Empty, string.Empty, string.Empty)
        {
            Instrument = instrument;
            PanelPresentation = panelPresentation;
        }

        public IInstrument Instrument { get; }

        public PanelPresentation PanelPresentation { get; }

        /// <summary>The view model, showing the instrument's view model that the instrument offers; the document keeps it.</summary>
        public override DocumentEditControlViewModel CreateEditorViewModel()
        {
            var viewModel = (BaseDocumentEditControlViewModel)base.CreateEditorViewModel();
            viewModel.InstrumentViewModel = Instrument.QueryService<IInstrumentViewModel>().FirstOrDefault();
            if (viewModel.InstrumentViewModel != null)
            {
                (Document as IInstrumentViewModelHost)?.RegisterInstrumentViewModel(viewModel.InstrumentViewModel);
            }
            return viewModel;
        }
    }

    /// <summary>The container of an instrument's panels.</summary>
    public class InstrumentPanelsContainerView : ContentControl, NationalInstruments.InstrumentFramework.IInstrumentView
    {
        public InstrumentPanelsContainerView(IInstrumentViewModel instrumentViewModel)
        {
            InstrumentViewModel = instrumentViewModel;
        }

        public IInstrumentViewModel InstrumentViewModel { get; }
    }

    public class InstrumentPanelsContainerViewModel
    {
        public InstrumentPanelsContainerViewModel(IInstrumentViewModel instrumentViewModel, IPinMapService pinMapService)
        {
            InstrumentViewModel = instrumentViewModel;
            PinMapService = pinMapService;
        }

        public IInstrumentViewModel InstrumentViewModel { get; }

        public IPinMapService PinMapService { get; }
    }
}

namespace NationalInstruments.InstrumentFramework.Controls.Menu
{
    /// <summary>Gives entries to an instrument's menu.</summary>
    public interface IMenuDataProvider
    {
    }

    /// <summary>Gives entries to an instrument's context menu.</summary>
    public interface IContextMenuDataProvider
    {
    }

    /// <summary>The providers an instrument's menu takes its entries from.</summary>
    public class MenuProvider
    {
        public IList<IMenuDataProvider> Providers { get; } = new List<IMenuDataProvider>();

        public void AddMenuDataProvider(IMenuDataProvider provider) => Providers.Add(provider);

        public void RemoveMenuDataProvider(IMenuDataProvider provider) => Providers.Remove(provider);
    }

    public class ContextMenuProvider
    {
        public IList<IContextMenuDataProvider> Providers { get; } = new List<IContextMenuDataProvider>();

        public void AddContextMenuDataProvider(IContextMenuDataProvider provider) => Providers.Add(provider);

        public void RemoveContextMenuDataProvider(IContextMenuDataProvider provider) => Providers.Remove(provider);
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>The view model of an instrument document's edit control: it shows an instrument view model.</summary>
    public class BaseDocumentEditControlViewModel : DocumentEditControlViewModel
    {
        private readonly List<object> services = new List<object>();

        public IInstrumentViewModel InstrumentViewModel { get; set; }

        /// <summary>Whether the context help services of the editor were made.</summary>
        protected bool ContextHelpServicesCreated { get; private set; }

        /// <summary>The view model itself when it is one, then the services made for it.</summary>
        public virtual NationalInstruments.Core.QueryResult<T> QueryService<T>() => new NationalInstruments.Core.QueryResult<T>((this is T self ? new[] { self } : Enumerable.Empty<T>()).Concat(services.OfType<T>()));

        /// <summary>Makes the editor's context help: the help of its edit control's identifier.</summary>
        protected void CreateContextHelpServices()
        {
            services.Add(new NationalInstruments.ContextualHelp.DefaultContextHelpInfoService(EditorInfo?.UniqueId, null, true));
            ContextHelpServicesCreated = true;
        }
    }


    /// <summary>Makes the command content of a view model for a document.</summary>
    public interface ICommandContentFactory
    {
        void CreateCommandContent(ICommandPresentationContext context, Document document);

        void CreateMenuItemCommandContent(ICommandPresentationContext context, Document document);
    }

    public interface IProvideCommandContent
    {
        string EditingContext { get; }

        void CreateCommandContent(ICommandPresentationContext context);
    }

    /// <summary>A service asked in turn with others of its kind, until one handles the request.</summary>
    public interface IChainedService
    {
        bool GetHandled<T>();
    }

    public interface IWeightedService
    {
        double GetWeight<T>();
    }

    /// <summary>The document types the shell knows, by the definition type of their envoys.</summary>
    public interface IDocumentTypeManager
    {
        /// <summary>The document type of the envoy's definition type; null when the shell has none.</summary>
        IDocumentType GetDocumentTypeInfo(Envoy envoy);
    }

    /// <summary>The document type of a source file: it creates the document that edits the file's envoy.</summary>
    public abstract class SourceFileDocumentType : IDocumentType
    {
        [System.ComponentModel.Composition.Import]
        public ICompositionHost Host { get; set; }

        public abstract Document CreateDocument(Envoy envoy);
    }
}

namespace NationalInstruments.SourceModel.Design
{
    public static class StockDiagramUIResources
    {
        public static Brush RootDiagramBackgroundBrush => Brushes.White;
    }
}
