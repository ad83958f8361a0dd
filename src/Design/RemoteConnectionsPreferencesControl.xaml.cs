using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for RemoteConnectionsPreferencesControl.xaml
    /// </summary>
    public partial class RemoteConnectionsPreferencesControl : UserControl
    {
        public RemoteConnectionsPreferencesControl(RemoteConnectionsPreferencesViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }

    /// <summary>
    /// The user preferences page for the stored remote connections.
    /// </summary>
    public sealed class RemoteConnectionsPreferencesPage : UserPreferencesPage
    {
        private readonly RemoteConnectionsPreferencesViewModel _viewModel;

        public RemoteConnectionsPreferencesPage(RemoteConnectionsPreferencesViewModel viewModel)
        {
            _viewModel = viewModel;
            Visual = new RemoteConnectionsPreferencesControl(viewModel);
        }

        public override PlatformVisual Visual { get; }

        public override UserPreferencesChangeResults CommitChanges() => _viewModel.CommitChanges();

        /// <summary>
        /// Stored connections have no defaults to return to.
        /// </summary>
        public override UserPreferencesChangeResults NotifyResetDefaultValues() => UserPreferencesChangeResults.NoChanges;
    }
}
