using System;
using System.Windows;
using NationalInstruments.Core;
using Verifier = NationalInstruments.Verifier;

using NationalInstruments.FeatureToggles;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Helper for unified device manager diagnostic view/ViewModel.
    /// </summary>
    [BindsToKeyword(BindsToKeywords.StudioWindow)]
    [ExportPushCommandContent]
    public sealed class UnifiedDeviceManagerDiagnosticViewHelper : PushCommandContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnifiedDeviceManagerDiagnosticViewHelper"/> class.
        /// </summary>
        public UnifiedDeviceManagerDiagnosticViewHelper()
        {
            // Only the first instance clears the shared static View; later instances created by
            // composition must not drop an open window.
            if (ConstructionDetector.IsValueCreated)
            {
                return;
            }

            Reset();
        }

        #region Helpers

        /// <summary>
        /// Valid only while View is set, because it casts View's DataContext, which
        /// CreateDiagnosticView always sets to this view model.
        /// </summary>
        private static UnifiedDeviceManagerDiagnosticViewModel ViewModel
        {
            get { return (UnifiedDeviceManagerDiagnosticViewModel)View.DataContext; }
        }

        private static BaseWindow View { get; set; }
        #endregion
        #region Command Implementations

        /// <summary>
        /// Executes when the "Can Show Diagnostic" command is invoked.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="host">The host.</param>
        /// <param name="site">The site.</param>
        /// <returns>
        /// True if the diagnostic feature toggle is turned on.
        /// </returns>
        public static bool CanShowDiagnostic(ICommandParameter parameter, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // Assumes the command parameter wraps a BaseCommandParameter whose value is a
            // FeatureToggleItem; any other shape throws here.
            var featureToggleItem = (FeatureToggleItem)((BaseCommandParameter)parameter.Parameter).Parameter;
            return featureToggleItem.IsToggled;
        }

        /// <summary>
        /// Executes when the "Create Diagnostic" command is invoked.
        /// if the  view has not been created then we create it. If it has, we just show it.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="host">The host.</param>
        /// <param name="site">The site.</param>
        public static void ShowDiagnosticExecuted(ICommandParameter parameter, Composition.ICompositionHost host, DocumentEditSite site)
        {
            // At most one diagnostic window exists; later invocations bring the existing one
            // forward.
            if (View == null)
            {
                View = CreateDiagnosticView(host, site);
            }

            ShowDiagnosticView();
        }
        #endregion

        #region Construction Detection

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public static void Reset()
        {
            // Touching Value marks the detector as created, which the constructor checks to skip
            // later resets.
            Verifier.VerifyArgumentIsNotNull(ConstructionDetector.Value, nameof(ConstructionDetector));

            // Clearing View after a close makes the next command build a new window, since a
            // closed WPF window cannot be shown again.
            View = null;
        }
        #endregion

        /// <inheritdoc />
        public override void CreateApplicationContent(ICommandPresentationContext context)
        {
            // The diagnostic window's command is offered only when the shell was started with its
            // diagnostics; its parameter carries the feature toggle item that CanShowDiagnostic reads.
            if (StartupInfo.IncludeDiagnostics)
            {
                var featureToggleItem = new FeatureToggleItem(Resources.Strings.UnifiedDeviceManagerDiagnosticView, true);
                context.Add(new ShellCommandInstance(ShowDiagnosticCommand, new BaseCommandParameter { Parameter = new BaseCommandParameter { Parameter = featureToggleItem } }));
            }
        }

        private static readonly ICommandEx ShowDiagnosticCommand = new ShellRelayCommand(ShowDiagnosticExecuted, CanShowDiagnostic)
        {
            UniqueId = "NI.InstrumentFramework.UnifiedDeviceManagerDiagnostic",
            LabelTitle = Resources.Strings.UnifiedDeviceManagerDiagnosticView,
        };

        #region Helper Methods
        private static BaseWindow CreateDiagnosticView(Composition.ICompositionHost host, DocumentEditSite site)
        {
            var viewModel = new UnifiedDeviceManagerDiagnosticViewModel(host);

            var view = new UnifiedDeviceManagerDiagnosticView
            {
                DataContext = viewModel,
                Owner = site.RootVisual.Window
            };

            // Observation starts on Loaded and stops on Closed, so the device manager holds the
            // view model only while the window is open.
            view.Loaded += OnViewLoaded;
            view.Closed += OnViewClosed;

            return view;
        }

        private static void ShowDiagnosticView()
        {
            var view = View;

            if (!view.IsVisible)
            {
                view.Show();
            }

            // Show alone leaves a minimized window minimized, so it is restored before focusing.
            if (view.WindowState == WindowState.Minimized)
            {
                view.WindowState = WindowState.Normal;
            }

            view.Focus();
        }

        private static void OnViewLoaded(object sender, EventArgs e)
        {
            ViewModel.InitializeViewModel();
        }

        private static void OnViewClosed(object sender, EventArgs e)
        {
            // The observer must be removed before Reset clears View, because ViewModel reads it
            // through View.
            ViewModel.FinalizeViewModel();
            Reset();
        }

        private static readonly Lazy<object> ConstructionDetector = new Lazy<object>();
        #endregion
    }
}
