/*
 * Shows a document as an error page. ErrorDocumentViewInformation holds a header, a message,
 * action text and a command, and copies them into each ErrorDocumentViewModel it creates. On
 * Initialize, ErrorDocumentView binds that view model and uses it as its DataContext.
 */
using System.Windows.Input;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for ErrorDocumentView.xaml
    /// </summary>
    internal partial class ErrorDocumentView : DocumentEditControl
    {
        /// <summary>
        /// Passed as the unique id to the base of ErrorDocumentViewInformation, which pairs that
        /// information with this view.
        /// </summary>
        internal const string UniqueId = "NationalInstruments.InstrumentFramework.Document.Design.ErrorDocumentView";
        
        public ErrorDocumentView()
        {
            InitializeComponent();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // The view model is bound to the view before it becomes the DataContext.
            ViewModel.BindToView(this);
            DataContext = ViewModel;

            ShellUtilities.SuppressUnsupportedTargetWarning(Document);
        }
    }

    internal sealed class ErrorDocumentViewInformation : DocumentEditControlViewModelInfo<ErrorDocumentViewModel, ErrorDocumentView>
    {
        private readonly string _header;
        private readonly string _errorMessage;
        private readonly string _actionText;
        private readonly ICommand _actionCommand;

        public ErrorDocumentViewInformation(Shell.Document document, string header, string errorMessage, string actionText, ICommand actionCommand)
            : base(ErrorDocumentView.UniqueId, document, null, "Error Document".NotLocalized(), string.Empty, string.Empty, string.Empty)
        {
            _header = header;
            _errorMessage = errorMessage;
            _actionText = actionText;
            _actionCommand = actionCommand;
        }

        public override DocumentEditControlViewModel CreateEditorViewModel()
        {
            // The cast relies on the base creating the ErrorDocumentViewModel named in the generic
            // arguments. The four values are set only here, so a view model made any other way
            // keeps them null.
            var viewModel = (ErrorDocumentViewModel) base.CreateEditorViewModel();
            viewModel.Header = _header;
            viewModel.ErrorMessage = _errorMessage;
            viewModel.ActionText = _actionText;
            viewModel.ActionCommand = _actionCommand;
            return viewModel;
        }
    }

    internal sealed class ErrorDocumentViewModel : DocumentEditControlViewModel
    {
        public string Header { get; set; }
        public string ErrorMessage { get; set; }
        public string ActionText { get; set; }
        public ICommand ActionCommand { get; set; }
        /// <summary>
        /// A null command gives false, so the view model reports that there is no action to offer.
        /// </summary>
        public bool ShowCommand => ActionCommand != null;
    }
}
