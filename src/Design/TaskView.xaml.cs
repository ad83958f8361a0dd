/*
 * Hosts a task document's instrument view inside a document editor control. Initialize binds the
 * view model, builds the panels view at most once when the instrument view model supports panels,
 * initializes the document and registers itself for finalize callbacks. It does nothing while the
 * document is finalizing. FinalizeViewModel unhooks the click handler and the active-document
 * subscription added in CreatePanelsView. OnCleanup unregisters and finalizes the instrument view
 * model, then clears the panel and drops the view.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Design;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public partial class TaskView : DocumentEditControl, IFinalizeViewModelObserver
    {
        public const string UniqueId = "NI.InstrumentFramework.Document.Design.TaskView";

        public IInstrumentView InstrumentView { get; private set; }

        /// <summary>
        /// Casts the base view model on every access, so it throws InvalidCastException if the view
        /// model is not a TaskViewModel.
        /// </summary>
        private IInstrumentViewModel InstrumentViewModel => ((TaskViewModel)base.ViewModel).InstrumentViewModel;

        public TaskView()
        {
            InitializeComponent();

            MainPanel.Background = StockDiagramUIResources.RootDiagramBackgroundBrush;
            // Removed again in FinalizeViewModel.
            MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        /// <inheritdoc />
        public override void CreateCommandContentForDocument(ICommandPresentationContext context, NationalInstruments.Shell.Document document)
        {
            base.CreateCommandContentForDocument(context, document);
            // Toolbar commands come after the base content; the instrument view model adds its own
            // only if it implements ICommandContentFactory, otherwise the null-conditional call
            // skips it.
            TaskCommandUtility.AddDefaultToolBarCommands(context, this);
            (InstrumentViewModel as ICommandContentFactory)?.CreateCommandContent(context, document);
        }

        /// <inheritdoc />
        public void FinalizeViewModel()
        {
            MouseLeftButtonDown -= OnMouseLeftButtonDown;
            // Uses the same type test as the subscription path, so the handler is only removed for
            // view models that could have added it.
            if (InstrumentViewModel is IInstrumentPanelsInstrumentViewModel)
            {
                EditSite.ActiveDocumentChanged -= ActiveDocumentChangedForPanelsView;
            }
        }

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();

            var taskDocument = (TaskDocument)EditorInfo.Document;
            // While the document is finalizing, binding and view creation are skipped entirely.
            if (taskDocument.State == TaskDocumentState.Finalizing)
            {
                return;
            }

            ViewModel.BindToView(this);
            // The instrument view is built before the document itself is initialized.
            InitializeInstrumentView();
            taskDocument.Initialize();
            DataContext = this;

            // Registers this control so its FinalizeViewModel is called back when the instrument
            // view model finalizes.
            InstrumentViewModel.AddFinalizeObserver(this);

            if (InstrumentViewModel is IInstrumentPanelsInstrumentViewModel)
            {
                ShellUtilities.SuppressUnsupportedTargetWarning(Document);
            }
        }

        /// <inheritdoc />
        protected override void OnCleanup()
        {
            base.OnCleanup();

            ((TaskDocument)EditorInfo.Document).UnregisterInstrumentViewModel(InstrumentViewModel);
            // The view model is unregistered from the document before it is finalized.
            InstrumentViewModel.FinalizeViewModel();
            MainPanel.Children.Clear();
            InstrumentView = null;
        }

        // Give focus to the window when a click comes in from outside, so that the user does not have
        // to click twice in the designer to edit something on the Task View.
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Focus is taken only when the button state reports a press.
            if (mouseButtonEventArgs.ButtonState == MouseButtonState.Pressed)
            {
                Focus();
            }
        }

        private void InitializeInstrumentView()
        {
            // There is no need to recreate the view every time Initialize runs
            if (InstrumentView != null)
            {
                return;
            }
            if (InstrumentViewModel is IInstrumentPanelsInstrumentViewModel instrumentPanelsInstrumentViewModel)
            {
                // Uses the first pin map service the instrument offers; First throws
                // InvalidOperationException if there is none.
                InstrumentView = CreatePanelsView(InstrumentViewModel.Instrument.QueryService<IPinMapService>().First());
            }
        }

        private IInstrumentView CreatePanelsView(IPinMapService pinMapService)
        {
            var panelsInstrumentViewModel = (IInstrumentPanelsInstrumentViewModel)InstrumentViewModel;
            var view = new InstrumentPanelsContainerView(panelsInstrumentViewModel);
            var viewModel = new InstrumentPanelsContainerViewModel(panelsInstrumentViewModel, pinMapService);
            view.DataContext = viewModel;
            // Paired with the removal in FinalizeViewModel.
            EditSite.ActiveDocumentChanged += ActiveDocumentChangedForPanelsView;
            return view;
        }

        private void ActiveDocumentChangedForPanelsView (object sender, ActiveDocumentChangedEventArgs e)
        {
            // Forwards only changes that activate some other document, not this one.
            if (Document != e.ActiveDocument)
            {
                ((IInstrumentPanelsInstrumentViewModel)InstrumentViewModel).OnActiveDocumentChanged(sender, e);
            }
        }
    }
}
