using System.ComponentModel;
using System.Windows;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// Interaction logic for AddRemoteHardwareConnectionView.xaml: a modeless window under the button that opened it,
    /// shown and hidden as its view model's IsShowing says; closing it only hides it, so the picker can show it again.
    /// </summary>
    public partial class AddRemoteHardwareConnectionView
    {
        private readonly AddRemoteHardwareConnectionViewModel _viewModel;
        private readonly FrameworkElement _placementTarget;

        public AddRemoteHardwareConnectionView(AddRemoteHardwareConnectionViewModel viewModel, FrameworkElement placementTarget)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _placementTarget = placementTarget;
            DataContext = viewModel;
            viewModel.PropertyChanged += ViewModelPropertyChanged;
        }

        /// <summary>
        /// Shows the window, owned by <paramref name="owner"/>, below the button it belongs to.
        /// </summary>
        public void ShowModeless(Window owner)
        {
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.Manual;
            var position = _placementTarget.PointToScreen(new Point(0, _placementTarget.ActualHeight));
            Left = position.X;
            Top = position.Y;
            Show();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            _viewModel.IsShowing = false;
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AddRemoteHardwareConnectionViewModel.IsShowing) && !_viewModel.IsShowing)
            {
                Hide();
            }
        }
    }
}
