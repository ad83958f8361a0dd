/*
 * Puts the pin/site-aware preferences on a user preferences page. The page builds the control over
 * the view model it is given. It then hands commit and reset to that same view model, which
 * reports ApplyComplete or NoChanges.
 */
using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for PinSiteAwarePreferencesControl.xaml
    /// </summary>
    public partial class PinSiteAwarePreferencesControl : UserControl
    {
        public PinSiteAwarePreferencesControl(PinSiteAwarePreferencesViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }

    /// <summary>
    /// The user preferences page for the pin/site-aware preferences.
    /// </summary>
    public sealed class PinSiteAwarePreferencesPage : UserPreferencesPage
    {
        private readonly PinSiteAwarePreferencesViewModel _viewModel;

        public PinSiteAwarePreferencesPage(PinSiteAwarePreferencesViewModel viewModel)
        {
            _viewModel = viewModel;
            // The control and the page share one view model, so the values edited in the control
            // are the ones CommitChanges stores.
            Visual = new PinSiteAwarePreferencesControl(viewModel);
        }

        public override PlatformVisual Visual { get; }

        public override UserPreferencesChangeResults CommitChanges() => _viewModel.CommitChanges();

        public override UserPreferencesChangeResults NotifyResetDefaultValues() => _viewModel.ResetToDefaults();
    }
}
