/*
 * Code-behind for the data capture preferences view; the supplied view model becomes the data
 * context, which the preferences page later reads back.
 */
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    public partial class DataCapturePreferencesControl : UserControl
    {
        private readonly DataCapturePreferencesViewModel _viewModel;

        public DataCapturePreferencesControl(DataCapturePreferencesViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = viewModel;
        }
    }
}
