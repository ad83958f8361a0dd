namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// The window that lists the devices the unified device manager discovered.
    /// </summary>
    public partial class UnifiedDeviceManagerDiagnosticView
    {
        public UnifiedDeviceManagerDiagnosticView()
        {
            InitializeComponent();
        }
    }
}
