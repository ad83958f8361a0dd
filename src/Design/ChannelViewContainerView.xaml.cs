using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for ChannelViewContainerView.xaml
    /// </summary>
    public partial class ChannelViewContainerView : DocumentEditControl, IFinalizeViewModelObserver
    {
        private ChannelViewContainerViewModel ChannelViewContainerViewModel => (ChannelViewContainerViewModel)base.ViewModel;
        private IInstrumentViewModel InstrumentViewModel => ChannelViewContainerViewModel.InstrumentViewModel;

        /// <summary>
        /// The UniqueId used for serialization and activation
        /// </summary>
        public const string UniqueId = "NI.InstrumentFramework.ChannelViewContainerView";

        /// <summary>
        /// Constructor
        /// </summary>
        public ChannelViewContainerView()
        {
            InitializeComponent();
            MouseLeftButtonDown += OnMouseLeftButtonDown;
        }
        
        /// <summary>
        /// Creates the command content for the document
        /// </summary>
        /// <param name="context"></param>
        /// <param name="document"></param>
        public override void CreateCommandContentForDocument(ICommandPresentationContext context, Shell.Document document)
        {
            base.CreateCommandContentForDocument(context, document);
            // An instrument view model that supplies its own command content replaces the default
            // toolbar commands entirely; both are never added.
            var contentFactory = InstrumentViewModel as ICommandContentFactory;
            if (contentFactory != null)
            {
                contentFactory.CreateCommandContent(context, document);
            }
            else
            {
                // fall back on default behavior
                TaskCommandUtility.AddDefaultToolBarCommands(context, this);
            }

            // The channel views' own tool bar.
            ChannelViewContainerViewModel.CreateCommandContent(context, this);
        }

        /// <summary>
        /// Activates the document
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            // The base activation runs first so the view model activates inside an already active
            // document.
            ChannelViewContainerViewModel.Activate();
        }

        /// <summary>
        /// Listens to framework applying template event to alter root visual before the resolution and layout passes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // initialize toolbar
            ChannelViewContainerViewModel.InitializeToolbar(EditSite, PART_IOListToolBar);
        }

        /// <summary>
        /// Notifies the observer that the view model instance is going to be finalized and / or unloaded.
        /// </summary>
        public void FinalizeViewModel()
        {
            // Mirrors the subscription in the constructor so the view stops taking focus once its
            // view model is being finalized or unloaded.
            MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        /// <summary>
        /// Called in EditorView constructor for derived classes to initialize the object.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // The cast assumes the edit site always hosts a TaskDocument; any other document type
            // throws here.
            var document = (Document.SourceModel.TaskDocument)EditorInfo.Document;
            // A document already being finalized gets no bindings, data context or finalize
            // observer, so nothing is registered that would later need undoing.
            if (document.State == NationalInstruments.InstrumentFramework.Document.SourceModel.TaskDocumentState.Finalizing)
            {
                return;
            }

            ViewModel.BindToView(this);
            ChannelViewContainerViewModel.Logger = document.Logger;
            ChannelViewContainerViewModel.Initialize();

            // I/O List handles some of the commands in the toolbar so bindings need to be added.
            document.AddCommandBindings(this);

            // initialize document edit control
            document.Initialize();

            DataContext = ViewModel;

            // Registered last, so FinalizeViewModel only runs for a view that completed setup and
            // detaches the mouse handler attached in the constructor.
            InstrumentViewModel.AddFinalizeObserver(this);
        }
        #region private methods

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // When the mouse above "Task Signals", the document is not active, so the wired project context menu will popup instead of Channel View context menu.
            // To make Channel View a correct context, set focus to the editor control. 
            if (mouseButtonEventArgs.ButtonState == MouseButtonState.Pressed)
            {
                // Taking focus makes this editor the active context, so a right click shows the
                // channel view menu rather than the project menu.
                Focus();
            }
        }

        #endregion
    }
}
