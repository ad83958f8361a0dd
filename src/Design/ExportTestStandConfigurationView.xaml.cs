using System.Windows;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The dialog that asks how to export the hosted instruments to a TestStand configuration file.
    /// </summary>
    public partial class ExportTestStandConfigurationView : Window
    {
        public ExportTestStandConfigurationView(ExportTestStandConfigurationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnExport(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
